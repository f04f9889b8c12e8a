/*
 * Action that declares no extra fields. Copy returns a new instance, and all base state such as
 * preconditions and payment is copied later by CopyAction.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class SpendPriestForCultAction : TXMActionBase
    {
        public SpendPriestForCultAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.SpendPriestForCult;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new SpendPriestForCultAction();
        }
    }
}
