/*
 * Declares a serializable precondition with no data, tagged AvailableMiracle in its constructor.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class AvailableMiraclePrecondition : PreconditionBase
    {
        public AvailableMiraclePrecondition()
        {
            Type = PreconditionType.AvailableMiracle;
        }
    }
}
