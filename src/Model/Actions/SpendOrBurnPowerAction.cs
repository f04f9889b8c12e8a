/*
 * Defines a serializable action tagged SpendOrBurnPower that carries an integer Amount.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class SpendOrBurnPowerAction : TXMActionBase
    {
        public SpendOrBurnPowerAction()
        {
            Type = ActionType.SpendOrBurnPower;
        }

        public int Amount { get; set; }

        /// <summary>
        /// Only Amount is carried over to the new instance; an action of any other type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy(TXMActionBase action)
        {
            var source = (SpendOrBurnPowerAction)action;
            return new SpendOrBurnPowerAction
            {
                Amount = source.Amount,
            };
        }
    }
}
