/*
 * Action describing an upgrade from FromBuilding to ToBuilding, with a NoNeighborCoinCost. Copy
 * copies those three values into a new instance. Shared base fields such as PaymentDict,
 * preconditions and follow-ups are set by CopyAction afterwards.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class UpgradeBuildingAction : TXMActionBase
    {
        public UpgradeBuildingAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.UpgradeBuilding;
        }

        public BuildingType FromBuilding { get; set; }

        public BuildingType ToBuilding { get; set; }

        public int          NoNeighborCoinCost { get; set; }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            var ub = (UpgradeBuildingAction)action;

            return new UpgradeBuildingAction() { FromBuilding = ub.FromBuilding, ToBuilding = ub.ToBuilding, NoNeighborCoinCost = ub.NoNeighborCoinCost };
        }
    }
}
