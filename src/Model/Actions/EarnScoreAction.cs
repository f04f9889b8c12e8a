/*
 * Action carrying an Amount and an IncomeSource. Copy moves both onto a new instance, and
 * CopyAction fills in the base fields afterwards.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class EarnScoreAction : TXMActionBase
    {
        public EarnScoreAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.EarnScore;
        }

        public int Amount { get; set; }

        public IncomeSource IncomeSource { get; set; }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            var ea = (EarnScoreAction)action;

            return new EarnScoreAction() { Amount = ea.Amount, IncomeSource = ea.IncomeSource };
        }
    }
}
