/*
 * Declares a serializable precondition tagged FactionType that names the faction type it checks
 * for.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class FactionTypePrecondition : PreconditionBase
    {
        public FactionTypePrecondition()
        {
            this.Type = PreconditionType.FactionType;
        }

        public FactionType FactionType { get; set; }
    }
}
