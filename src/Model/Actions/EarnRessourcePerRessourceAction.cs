/*
 * Defines a serializable action tagged EarnRessourcePerRessource that holds a map of resource
 * amounts, a resource type, a required amount and an IncomeSource.
 */
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnRessourcePerRessourceAction : TXMActionBase
    {
        public EarnRessourcePerRessourceAction ()
        {
            Type = ActionType.EarnRessourcePerRessource;
        }

        public Dictionary<RessourceType, int> RessourceDict { get; set; }

        public RessourceType RessourceType { get; set; }

        public IncomeSource IncomeSource { get; set; }

        public int ReqAmount { get; set; }

        /// <summary>
        /// Copies the scalar properties directly and builds RessourceDict anew from the source's
        /// entries, so edits to one map do not reach the other. A null RessourceDict makes the
        /// dictionary constructor throw ArgumentNullException, and a wrong input type fails the
        /// cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            EarnRessourcePerRessourceAction source = (EarnRessourcePerRessourceAction)action;
            return new EarnRessourcePerRessourceAction
            {
                RessourceType = source.RessourceType,
                ReqAmount = source.ReqAmount,
                RessourceDict = new Dictionary<RessourceType, int>(source.RessourceDict),
                IncomeSource = source.IncomeSource,
            };
        }
    }
}
