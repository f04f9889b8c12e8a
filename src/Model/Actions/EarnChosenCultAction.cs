/*
 * Defines a serializable action tagged EarnChosenCult that carries an integer Amount.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnChosenCultAction : TXMActionBase
    {
        public EarnChosenCultAction()
        {
            Type = ActionType.EarnChosenCult;
        }

        public int Amount { get; set; }

        /// <summary>
        /// Only Amount is carried over to the new instance; an action of any other type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy(TXMActionBase action)
        {
            EarnChosenCultAction source = (EarnChosenCultAction)action;
            return new EarnChosenCultAction
            {
                Amount = source.Amount,
            };
        }
    }
}
