/*
 * Defines a serializable action tagged EarnScorePerShipLevel that carries an integer Amount.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnScorePerShipLevelAction : TXMActionBase
    {
        public EarnScorePerShipLevelAction ()
        {
            Type = ActionType.EarnScorePerShipLevel;
        }

        public int Amount { get; set; }

        /// <summary>
        /// Only Amount is carried over to the new instance; an action of any other type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            EarnScorePerShipLevelAction source = (EarnScorePerShipLevelAction)action;
            return new EarnScorePerShipLevelAction
            {
                Amount = source.Amount,
            };
        }
    }

}
