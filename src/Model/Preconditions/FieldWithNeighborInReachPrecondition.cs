/*
 * Declares a serializable precondition with no data, tagged FieldWithNeighborInReach in its
 * constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class FieldWithNeighborInReachPrecondition : PreconditionBase
    {
        public FieldWithNeighborInReachPrecondition()
        {
            this.Type = PreconditionType.FieldWithNeighborInReach;
        }
    }
}
