/*
 * Declares a serializable precondition with no data, tagged BoatUpdateLeft in its constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class BoatUpdateLeftPrecondition : PreconditionBase
    {
        public BoatUpdateLeftPrecondition()
        {
            Type = PreconditionType.BoatUpdateLeft;
        }
    }
}
