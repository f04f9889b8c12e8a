/*
 * Declares a serializable precondition with no data, tagged OwnFieldLeft in its constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class OwnFieldLeftPrecondition : PreconditionBase
    {
        public OwnFieldLeftPrecondition()
        {
            Type = PreconditionType.OwnFieldLeft;
        }
    }
}
