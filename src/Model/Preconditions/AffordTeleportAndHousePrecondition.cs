/*
 * Declares a serializable precondition with no data, tagged AffordTeleportAndHouse in its
 * constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class AffordTeleportAndHousePrecondition : PreconditionBase
    {
        public AffordTeleportAndHousePrecondition()
        {
            Type = PreconditionType.AffordTeleportAndHouse;
        }
    }
}
