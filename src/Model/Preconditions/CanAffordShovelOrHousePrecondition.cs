/*
 * Declares a serializable precondition tagged CanAffordShovelOrHouse that also carries an integer
 * Amount.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class CanAffordShovelOrHousePrecondition : PreconditionBase
    {
        public CanAffordShovelOrHousePrecondition()
        {
            this.Type = PreconditionType.CanAffordShovelOrHouse;
        }

        public int Amount { get; set; }
    }
}
