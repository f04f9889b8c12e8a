/*
 * Defines a serializable action tagged AddPlacementSpecialAbility with no data; Copy never reads
 * its argument and just builds a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class AddPlacementSpecialAbilityAction : TXMActionBase
    {
        public AddPlacementSpecialAbilityAction ()
        {
            Type = ActionType.AddPlacementSpecialAbility;
        }

        public static TXMActionBase Copy (TXMActionBase action)
        {
            return new AddPlacementSpecialAbilityAction
            {
            };
        }


    }
}
