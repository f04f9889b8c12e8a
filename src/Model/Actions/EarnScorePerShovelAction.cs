/*
 * Defines a serializable action tagged EarnScorePerShovel with an integer Amount and an
 * IncomeSource.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnScorePerShovelAction : TXMActionBase
    {
        public EarnScorePerShovelAction ()
        {
            Type = ActionType.EarnScorePerShovel;
        }

        public int Amount { get; set; }

        public IncomeSource IncomeSource { get; set; }

        /// <summary>
        /// Both Amount and IncomeSource are copied to the new instance; an action of another type
        /// throws InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            EarnScorePerShovelAction source = (EarnScorePerShovelAction)action;
            return new EarnScorePerShovelAction
            {
                Amount = source.Amount,
                IncomeSource = source.IncomeSource,
            };
        }
    }
}
