/*
 * Action with no members beyond the base. Copy creates a new instance, and CopyAction sets the
 * base fields on it.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class SyphonAction : TXMActionBase
    {
        public SyphonAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.Syphon;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new SyphonAction();
        }
    }
}
