/*
 * Declares a serializable precondition tagged EmptyFieldInreach that carries two flags, EndOfRound
 * and FreeShovel.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class EmptyFieldInreachPrecondition : PreconditionBase
    {
        public EmptyFieldInreachPrecondition()
        {
            Type = PreconditionType.EmptyFieldInreach;
        }

        public bool EndOfRound { get; set; }

        public bool FreeShovel { get; set; }
    }
}
