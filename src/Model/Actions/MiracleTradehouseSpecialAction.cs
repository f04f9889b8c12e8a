/*
 * Action that adds no data to the base class. Copy only creates a new instance, and
 * TXMActionBase.CopyAction then copies every shared field onto it.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class MiracleTradehouseSpecialAction : TXMActionBase
    {
        public MiracleTradehouseSpecialAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.MiracleTradehouseSpecial;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new MiracleTradehouseSpecialAction();
        }
    }
}
