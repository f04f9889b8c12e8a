/*
 * Declares a serializable precondition tagged ColorFromOtherPlayerTotalCost that holds two
 * resource-to-amount maps, TotalCost and NotOwnedCost; the constructor does not create them, so
 * both start null.
 */
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class ColorFromOtherPlayerTotalCostPrecondition : PreconditionBase
    {
        public Dictionary<RessourceType, int> TotalCost { get; set; }

        public Dictionary<RessourceType, int> NotOwnedCost { get; set; }

        public ColorFromOtherPlayerTotalCostPrecondition ()
        {
            this.Type = PreconditionType.ColorFromOtherPlayerTotalCost;
        }
    }
}
