/*
 * Declares a serializable precondition tagged MinScore that carries an integer Amount.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class MinScorePrecondition : PreconditionBase
    {
        public int Amount { get; set; }

        public MinScorePrecondition()
        {
            Type = PreconditionType.MinScore;
        }
    }
}
