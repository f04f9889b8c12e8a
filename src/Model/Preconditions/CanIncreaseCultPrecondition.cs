/*
 * Declares a serializable precondition with no data, tagged CanIncreaseCult in its constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class CanIncreaseCultPrecondition : PreconditionBase
    {
        public CanIncreaseCultPrecondition()
        {
            Type = PreconditionType.CanIncreaseCult;
        }
    }
}
