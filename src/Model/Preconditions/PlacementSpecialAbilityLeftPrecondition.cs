/*
 * Declares a serializable precondition tagged PlacementSpecialAbilityLeft that carries a required
 * Amount and a GivePriestOnFail flag.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class PlacementSpecialAbilityLeftPrecondition : PreconditionBase
    {
        public PlacementSpecialAbilityLeftPrecondition()
        {
            Type = PreconditionType.PlacementSpecialAbilityLeft;
        }

        public int Amount { get; set; } //required amount of available placement special abilities

        public bool GivePriestOnFail { get; set; }
    }
}
