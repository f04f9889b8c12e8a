/*
 * Defines a serializable action tagged SetVulcanColor with no data; Copy ignores its argument and
 * returns a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class SetVulcanColorAction : TXMActionBase
    {
        public SetVulcanColorAction()
        {
            Type = ActionType.SetVulcanColor;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new SetVulcanColorAction
            {
            };
        }
    }
}
