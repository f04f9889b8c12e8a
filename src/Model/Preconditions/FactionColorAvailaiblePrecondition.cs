/*
 * Declares a serializable precondition with no data, tagged FactionColorAvailaible in its
 * constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class FactionColorAvailaiblePrecondition : PreconditionBase
    {
        public FactionColorAvailaiblePrecondition()
        {
            Type = PreconditionType.FactionColorAvailaible;
        }
    }
}
