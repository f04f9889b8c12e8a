/*
 * Declares a serializable precondition with no data, tagged OwnFieldInTeleportRange in its
 * constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class OwnFieldInTeleportRangePrecondition : PreconditionBase
    {
        public OwnFieldInTeleportRangePrecondition()
        {
            Type = PreconditionType.OwnFieldInTeleportRange;
        }
    }
}
