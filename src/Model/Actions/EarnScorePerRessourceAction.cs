/*
 * Defines a serializable action tagged EarnScorePerRessource that holds a resource type, an
 * integer Amount and an IncomeSource.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnScorePerRessourceAction : TXMActionBase
    {
        public EarnScorePerRessourceAction ()
        {
            Type = ActionType.EarnScorePerRessource;
        }

        public RessourceType RessourceType { get; set; }

        public int Amount { get; set; }

        public IncomeSource IncomeSource { get; set; }

        /// <summary>
        /// All three properties are value-copied into the new instance; the cast throws
        /// InvalidCastException when given another action type.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            EarnScorePerRessourceAction source = (EarnScorePerRessourceAction)action;
            return new EarnScorePerRessourceAction
            {
                RessourceType = source.RessourceType,
                Amount = source.Amount,
                IncomeSource = source.IncomeSource,
            };
        }
    }
}
