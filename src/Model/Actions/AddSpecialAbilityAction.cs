/*
 * Defines a serializable action tagged AddSpecialAbility that carries the ability to grant in
 * NewAbility.
 */
using System;


namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class AddSpecialAbilityAction : TXMActionBase
    {
        public AddSpecialAbilityAction ()
        {
            Type = ActionType.AddSpecialAbility;
        }

        public SpecialAbility NewAbility { get; set; }

        /// <summary>
        /// NewAbility is assigned as it stands, so the copy holds the same value or reference as
        /// the source; a wrong action type fails the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            AddSpecialAbilityAction source = (AddSpecialAbilityAction)action;
            return new AddSpecialAbilityAction
            {
                NewAbility = source.NewAbility,
            };
        }
    }
}
