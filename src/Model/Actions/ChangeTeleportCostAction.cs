/*
 * Defines a serializable action tagged ChangeTeleportCost that carries a map from resource type to
 * new cost.
 */
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class ChangeTeleportCostAction : TXMActionBase
    {
        public ChangeTeleportCostAction()
        {
            Type = ActionType.ChangeTeleportCost;
        }

        public Dictionary<RessourceType, int> NewCosts { get; set; }

        /// <summary>
        /// Builds a new dictionary from the source's entries, so editing one action's costs leaves
        /// the other alone; a null NewCosts makes the dictionary constructor throw
        /// ArgumentNullException.
        /// </summary>
        public static TXMActionBase Copy(TXMActionBase action)
        {
            ChangeTeleportCostAction source = (ChangeTeleportCostAction)action;
            return new ChangeTeleportCostAction
            {
                NewCosts = new Dictionary<RessourceType, int>(source.NewCosts),
            };
        }
    }
}
