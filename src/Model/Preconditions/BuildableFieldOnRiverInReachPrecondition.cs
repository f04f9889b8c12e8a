/*
 * Declares a serializable precondition with no data, tagged BuildableFieldOnRiverInReach in its
 * constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class BuildableFieldOnRiverInReachPrecondition : PreconditionBase
    {
        public BuildableFieldOnRiverInReachPrecondition()
        {
            this.Type = PreconditionType.BuildableFieldOnRiverInReach;
        }
    }
}
