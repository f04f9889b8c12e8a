/*
 * Defines a serializable action tagged ChoseMiracle with no data; Copy ignores its argument and
 * returns a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class ChoseMiracleAction : TXMActionBase
    {
        public ChoseMiracleAction ()
        {
            Type = ActionType.ChoseMiracle;
        }

        public static TXMActionBase Copy (TXMActionBase action)
        {
            return new ChoseMiracleAction
            {
            };
        }
    }
}
