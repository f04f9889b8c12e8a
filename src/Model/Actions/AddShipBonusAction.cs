/*
 * Defines a serializable action tagged AddShipBonus that carries an integer Amount.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class AddShipBonusAction : TXMActionBase
    {
        public AddShipBonusAction ()
        {
            Type = ActionType.AddShipBonus;
        }

        public int Amount { get; set; }

        /// <summary>
        /// Returns the concrete AddShipBonusAction type instead of TXMActionBase; the cast rejects
        /// any other action type.
        /// </summary>
        public static AddShipBonusAction Copy (TXMActionBase action)
        {
            AddShipBonusAction source = (AddShipBonusAction)action;
            return new AddShipBonusAction
            {
                Amount = source.Amount,
            };
        }
    }
}
