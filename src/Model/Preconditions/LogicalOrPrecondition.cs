/*
 * Declares a serializable precondition tagged LogicalOr that holds two nested preconditions, both
 * null until they are assigned.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class LogicalOrPrecondition : PreconditionBase
    {
        public PreconditionBase Precondition1 { get; set; }

        public PreconditionBase Precondition2 { get; set; }

        public LogicalOrPrecondition()
        {
            this.Type = PreconditionType.LogicalOr;
        }
    }
}
