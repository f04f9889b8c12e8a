/*
 * Defines a serializable action tagged PlayerTurn that carries a player Guid in Id.
 */
using System;


namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class PlayerTurnAction : TXMActionBase
    {

        public Guid Id { get; set; }

        public PlayerTurnAction ()
        {
            Type = ActionType.PlayerTurn;
        }

        /// <summary>
        /// Guid is a value type, so the copy has its own Id; the cast rejects other action types.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            PlayerTurnAction source = (PlayerTurnAction)action;
            return new PlayerTurnAction
            {
                Id = source.Id,
            };
        }
    }
}
