/*
 * Declares a serializable precondition tagged DontHaveSpecialAbility that names the special
 * ability it checks for.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class DontHaveSpecialAbilityPrecondition : PreconditionBase
    {
        public DontHaveSpecialAbilityPrecondition()
        {
            this.Type = PreconditionType.DontHaveSpecialAbility;
        }

        public SpecialAbility SpecialAbility { get; set; }
    }
}
