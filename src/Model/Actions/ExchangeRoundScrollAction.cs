/*
 * Defines a serializable action tagged ExchangeRoundScroll with no data; Copy ignores its argument
 * and returns a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class ExchangeRoundScrollAction : TXMActionBase
    {
        public ExchangeRoundScrollAction ()
        {
            Type = ActionType.ExchangeRoundScroll;
        }


        public static TXMActionBase Copy (TXMActionBase action)
        {
            return new ExchangeRoundScrollAction
            {
            };
        }

    }

}
