/*
 * Action with no data of its own. Copy yields a blank instance, and CopyAction fills its shared
 * fields and follow-ups.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class PlaceBridgeAction : TXMActionBase
    {
        public PlaceBridgeAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.PlaceBridge;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new PlaceBridgeAction();
        }
    }
}
