/*
 * Declares a serializable precondition with no data, tagged MermaidCityConnection in its
 * constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class MermaidCityConnectionPrecondition : PreconditionBase
    {
        public MermaidCityConnectionPrecondition()
        {
            this.Type = PreconditionType.MermaidCityConnection;
        }
    }
}
