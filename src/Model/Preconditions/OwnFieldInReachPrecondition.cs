/*
 * Declares a serializable precondition with no data, tagged OwnFieldInReach in its constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class OwnFieldInReachPrecondition : PreconditionBase
    {
        public OwnFieldInReachPrecondition()
        {
            Type = PreconditionType.OwnFieldInReach;
        }
    }
}
