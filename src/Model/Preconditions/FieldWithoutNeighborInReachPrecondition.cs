/*
 * Declares a serializable precondition with no data, tagged FieldWithoutNeighborInReach in its
 * constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class FieldWithoutNeighborInReachPrecondition : PreconditionBase
    {
        public FieldWithoutNeighborInReachPrecondition()
        {
            this.Type = PreconditionType.FieldWithoutNeighborInReach;
        }
    }
}
