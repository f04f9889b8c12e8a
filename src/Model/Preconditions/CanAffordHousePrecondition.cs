/*
 * Declares a serializable precondition with no data, tagged CanAffordHouse in its constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class CanAffordHousePrecondition : PreconditionBase
    {
        public CanAffordHousePrecondition()
        {
            Type = PreconditionType.CanAffordHouse;
        }
    }
}
