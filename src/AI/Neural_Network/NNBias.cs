/*
 * Constant cell: its output starts at 1.0, and refresh and errorUpdate do nothing.
 */
namespace garvoVo.Logic.TXM.AI.Neural_Network
{
    public class NNBias : NNCell
    {
        public NNBias() {
            output = 1.0f;
        }
        public override void refresh() { }
        public override void errorUpdate() { }
    }
}
