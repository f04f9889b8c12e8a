/*
 * Defines a serializable action tagged PayChosenCult that carries an integer Amount.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class PayChosenCultAction: TXMActionBase
    {
        public PayChosenCultAction()
        {
            Type = ActionType.PayChosenCult;
        }

        public int Amount { get; set; }

        /// <summary>
        /// Only Amount is carried over to the new instance; an action of any other type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy(TXMActionBase action)
        {
            PayChosenCultAction source = (PayChosenCultAction)action;
            return new PayChosenCultAction
            {
                Amount = source.Amount,
            };
        }
    }
}
