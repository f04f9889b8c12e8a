/*
 * Declares a serializable precondition tagged CurrentPhase that names the required game phase.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class CurrentPhasePrecondition : PreconditionBase
    {
        public CurrentPhasePrecondition()
        {
            Type = PreconditionType.CurrentPhase;
        }

        public GamePhases Phase { get; set; }
    }
}
