/*
 * Action declaring no fields of its own. Copy just builds a new instance, and CopyAction then
 * copies the base state onto it.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class UpgradeShovelAction : TXMActionBase
    {
        public UpgradeShovelAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.UpgradeShovel;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new UpgradeShovelAction();
        }
    }
}
