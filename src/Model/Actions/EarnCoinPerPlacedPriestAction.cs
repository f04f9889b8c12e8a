/*
 * Defines a serializable action tagged EarnCoinPerPlacedPriest with an integer Amount and an
 * IncomeSource.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnCoinPerPlacedPriestAction : TXMActionBase
    {
        public EarnCoinPerPlacedPriestAction ()
        {
            Type = ActionType.EarnCoinPerPlacedPriest;
        }

        public int Amount { get; set; }

        public IncomeSource IncomeSource { get; set; }

        /// <summary>
        /// Returns the concrete EarnCoinPerPlacedPriestAction type instead of TXMActionBase and
        /// copies both Amount and IncomeSource; a wrong input type fails the cast.
        /// </summary>
        public static EarnCoinPerPlacedPriestAction Copy (TXMActionBase action)
        {
            EarnCoinPerPlacedPriestAction source = (EarnCoinPerPlacedPriestAction)action;
            return new EarnCoinPerPlacedPriestAction
            {
                Amount = source.Amount,
                IncomeSource = source.IncomeSource,
            };
        }
    }
}
