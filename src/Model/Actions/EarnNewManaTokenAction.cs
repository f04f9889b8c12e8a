/*
 * Defines a serializable action tagged EarnNewManaToken that carries an integer Amount.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnNewManaTokenAction : TXMActionBase
    {
        public EarnNewManaTokenAction ()
        {
            Type = ActionType.EarnNewManaToken;
        }

        public int Amount { get; set; }

        /// <summary>
        /// Only Amount is carried over to the new instance; an action of any other type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            EarnNewManaTokenAction source = (EarnNewManaTokenAction)action;
            return new EarnNewManaTokenAction
            {
                Amount = source.Amount,
            };
        }
    }
}
