/*
 * Defines a serializable action tagged Optional that wraps one nested action together with a
 * localization string and an integer value.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class OptionalAction : TXMActionBase
    {
        public OptionalAction() { Type = ActionType.Optional; }

        public string LocaString { get; set; }

        public int LocaValue { get; set; }

        public TXMActionBase Action { get; set; }

        /// <summary>
        /// The nested action is cloned through CopyAction, while LocaString can be shared because
        /// strings are immutable; a wrong input type fails the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            OptionalAction source = (OptionalAction)action;
            return new OptionalAction
            {
                Action = CopyAction(source.Action),
                LocaString = source.LocaString,
                LocaValue = source.LocaValue,
            };
        }
    }
}
