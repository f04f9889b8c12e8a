/*
 * Action with no fields beyond the base. Copy returns a new empty instance that CopyAction
 * completes with the base state.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class PassAction : TXMActionBase
    {
        public PassAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.Pass;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new PassAction();
        }
    }
}
