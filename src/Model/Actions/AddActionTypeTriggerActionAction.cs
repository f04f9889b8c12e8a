/*
 * Defines a serializable action tagged AddActionTypeTriggerAction that holds a nested action and
 * an ActionType, with a static Copy that clones both.
 */
using System;


namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class AddActionTypeTriggerActionAction : TXMActionBase
    {
        public AddActionTypeTriggerActionAction ()
        {
            Type = ActionType.AddActionTypeTriggerAction;
        }

        public TXMActionBase NewAction { get; set; }

        public ActionType ActionType { get; set; }

        /// <summary>
        /// Casts its argument, so any other action type throws InvalidCastException; the nested
        /// action goes through CopyAction instead of being shared.
        /// </summary>
        public static AddActionTypeTriggerActionAction Copy (TXMActionBase action)
        {
            AddActionTypeTriggerActionAction source = (AddActionTypeTriggerActionAction)action;
            return new AddActionTypeTriggerActionAction()
            {
                NewAction = CopyAction(source.NewAction),
                ActionType = source.ActionType,
            };
        }

    }
}
