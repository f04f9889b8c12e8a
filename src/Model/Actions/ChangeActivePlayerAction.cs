/*
 * Defines a serializable action tagged ChangeActivePlayer that names the next player by Guid.
 */
using System;


namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class ChangeActivePlayerAction : TXMActionBase
    {
        public ChangeActivePlayerAction ()
        {
            Type = ActionType.ChangeActivePlayer;
        }

        public Guid NewPlayerId { get; set; }

        /// <summary>
        /// Guid is a value type, so the copy gets its own NewPlayerId; a wrong action type fails
        /// the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            ChangeActivePlayerAction source = (ChangeActivePlayerAction)action;
            return new ChangeActivePlayerAction
            {
                NewPlayerId = source.NewPlayerId,
            };
        }
    }
}
