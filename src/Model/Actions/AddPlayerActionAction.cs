/*
 * Defines a serializable action tagged AddPlayerAction that wraps one nested action.
 */
using System;


namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class AddPlayerActionAction : TXMActionBase
    {
        public AddPlayerActionAction ()
        {
            Type = ActionType.AddPlayerAction;
        }

        public TXMActionBase NewAction { get; set; }

        /// <summary>
        /// The cast throws InvalidCastException for other action types, and the nested action is
        /// cloned through CopyAction rather than shared.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            AddPlayerActionAction source = (AddPlayerActionAction)action;
            return new AddPlayerActionAction
            {
                NewAction = CopyAction(source.NewAction),
            };
        }
    }
}
