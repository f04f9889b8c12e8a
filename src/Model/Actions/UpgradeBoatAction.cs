/*
 * Action with no data beyond the base class. Copy returns a new instance, and CopyAction then
 * fills in the shared fields.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class UpgradeBoatAction : TXMActionBase
    {
        public UpgradeBoatAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.UpgradeBoat;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new UpgradeBoatAction();
        }
    }
}
