/*
 * Declares a serializable precondition with no data, tagged CanBuildBridge in its constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class CanBuildBridgePrecondition : PreconditionBase
    {
        public CanBuildBridgePrecondition()
        {
            Type = PreconditionType.CanBuildBridge;
        }
    }
}
