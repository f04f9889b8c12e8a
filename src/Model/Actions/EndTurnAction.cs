/*
 * Defines a serializable action tagged EndTurn with two flags, CheckChangedPlayer and
 * CheckActionHappened.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EndTurnAction : TXMActionBase
    {
        public bool CheckChangedPlayer { get; set; }

        public bool CheckActionHappened { get; set; }

        public EndTurnAction ()
        {
            Type = ActionType.EndTurn;
        }

        /// <summary>
        /// Both flags are copied as they stand; the cast throws InvalidCastException when given
        /// another action type.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            EndTurnAction source = (EndTurnAction)action;
            return new EndTurnAction
            {
                CheckChangedPlayer = source.CheckChangedPlayer,
                CheckActionHappened = source.CheckActionHappened,
            };
        }
    }
}
