/*
 * Action holding a single NewCost integer. CopyAction reaches Copy by Type and Copy casts its
 * argument, so the argument must really be a ChangeCityCostAction; the shared base fields are
 * filled in after Copy returns.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class ChangeCityCostAction : TXMActionBase
    {
        public ChangeCityCostAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.ChangeCityCost;
        }

        public int NewCost { get; set; }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            var ca = (ChangeCityCostAction)action;

            return new ChangeCityCostAction() { NewCost = ca.NewCost };
        }
    }
}
