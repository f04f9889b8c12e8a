/*
 * Defines a serializable action tagged DoubleAction with no data; Copy ignores its argument and
 * returns a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class DoubleActionAction : TXMActionBase
    {
        public DoubleActionAction()
        {
            Type = ActionType.DoubleAction;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new DoubleActionAction
            {
            };
        }
    }
}
