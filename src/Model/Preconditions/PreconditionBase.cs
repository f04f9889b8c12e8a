/*
 * Abstract serializable base for all preconditions that holds the type tag and two flags,
 * Unblocked and Inverted.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public abstract class PreconditionBase
    {
        public PreconditionType Type { get; set; }

        public bool Unblocked { get; set; }

        public bool Inverted { get; set; }
    }
}
