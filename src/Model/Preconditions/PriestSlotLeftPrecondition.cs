/*
 * Declares a serializable precondition with no data, tagged PriestSlotLeft in its constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class PriestSlotLeftPrecondition : PreconditionBase
    {
        public PriestSlotLeftPrecondition()
        {
            Type = PreconditionType.PriestSlotLeft;
        }
    }
}
