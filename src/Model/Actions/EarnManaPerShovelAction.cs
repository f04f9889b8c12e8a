/*
 * Defines a serializable action tagged EarnManaPerShovel that carries an integer Amount.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnManaPerShovelAction : TXMActionBase
    {
        public EarnManaPerShovelAction ()
        {
            Type = ActionType.EarnManaPerShovel;
        }

        public int Amount { get; set; }

        /// <summary>
        /// Only Amount is carried over to the new instance; an action of any other type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            EarnManaPerShovelAction source = (EarnManaPerShovelAction)action;
            return new EarnManaPerShovelAction
            {
                Amount = source.Amount,
            };
        }
    }
}
