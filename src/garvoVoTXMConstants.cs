/*
 * Holds string constants shared by the TXM game logic.
 */
namespace garvoVo.Logic.TXM
{
    public class garvoVoTXMConstants
    {
        public const string Expansion1 = "txmexp1";
    }
}
