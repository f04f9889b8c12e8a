/*
 * Declares a serializable precondition with no data, tagged ShovelLeftToUpgrade in its
 * constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class ShovelLeftToUpgradePrecondition : PreconditionBase
    {
        public ShovelLeftToUpgradePrecondition()
        {
            Type = PreconditionType.ShovelLeftToUpgrade;
        }
    }
}
