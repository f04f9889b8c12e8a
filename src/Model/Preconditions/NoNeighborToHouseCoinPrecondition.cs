/*
 * Declares a serializable precondition that carries TotalCoinCost and whose constructor tags it
 * PreconditionType.NoNeighborToHouse.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class NoNeighborToHouseCoinPrecondition : PreconditionBase
    {
        public NoNeighborToHouseCoinPrecondition()
        {
            Type = PreconditionType.NoNeighborToHouse;
        }

        public int TotalCoinCost { get; set; }
    }
}
