/*
 * Defines a serializable action tagged CleanupRoundAction that names, by its own ActionType
 * property, which action type it refers to.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class CleanupRoundActionAction : TXMActionBase
    {
        public CleanupRoundActionAction()
        {
            Type = ActionType.CleanupRoundAction;
        }

        public ActionType ActionType { get; set; }

        /// <summary>
        /// Only the ActionType property is copied; the base Type is set again by the constructor,
        /// and a wrong input type fails the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            CleanupRoundActionAction source = (CleanupRoundActionAction)action;
            return new CleanupRoundActionAction
            {
                ActionType = source.ActionType,
            };
        }
    }
}
