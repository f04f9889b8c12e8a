/*
 * Declares a serializable precondition with no data, tagged FreeDirectNeighborField in its
 * constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class FreeDirectNeighborFieldPrecondition : PreconditionBase
    {
        public FreeDirectNeighborFieldPrecondition()
        {
            Type = PreconditionType.FreeDirectNeighborField;
        }
    }
}
