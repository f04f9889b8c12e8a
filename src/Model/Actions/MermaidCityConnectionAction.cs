/*
 * Defines a serializable action tagged MermaidCityConnection with no data; Copy ignores its
 * argument and returns a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class MermaidCityConnectionAction : TXMActionBase
    {
        public MermaidCityConnectionAction()
        {
            Type = ActionType.MermaidCityConnection;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new MermaidCityConnectionAction
            {
            };
        }
    }
}
