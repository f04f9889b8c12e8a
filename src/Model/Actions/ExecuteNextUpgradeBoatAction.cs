/*
 * Action with no fields of its own. Copy returns a fresh instance and leaves the marker,
 * preconditions, payment and flags for CopyAction to set.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class ExecuteNextUpgradeBoatAction : TXMActionBase
    {
        public ExecuteNextUpgradeBoatAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.NextUpgradeBoat;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new ExecuteNextUpgradeBoatAction();
        }
    }
}
