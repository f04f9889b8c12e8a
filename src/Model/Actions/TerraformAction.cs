/*
 * Action with a FreeAmount count and an EndOfRound flag. Copy transfers both onto a new instance,
 * and CopyAction copies the base fields afterwards.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class TerraformAction : TXMActionBase
    {
        public TerraformAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.Terraform;
        }

        public int  FreeAmount { get; set; }

        public bool EndOfRound { get; set; }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            var ta = (TerraformAction)action;

            return new TerraformAction() { FreeAmount = ta.FreeAmount, EndOfRound = ta.EndOfRound };
        }
    }
}
