/*
 * Defines a serializable action tagged ChoseFaction with no data; Copy ignores its argument and
 * returns a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class ChoseFactionAction : TXMActionBase
    {
        public ChoseFactionAction ()
        {
            Type = ActionType.ChoseFaction;
        }

        public static TXMActionBase Copy (TXMActionBase action)
        {
            return new ChoseFactionAction
            {
            };
        }

    }
}
