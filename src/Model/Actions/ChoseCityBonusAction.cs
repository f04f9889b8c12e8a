/*
 * Defines a serializable action tagged ChoseCityBonus that records the chosen city by integer id.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class ChoseCityBonusAction : TXMActionBase
    {
        public ChoseCityBonusAction ()
        {
            Type = ActionType.ChoseCityBonus;
        }

        public int CityId { get; set; }

        /// <summary>
        /// Only CityId is carried over; passing an action of another type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            ChoseCityBonusAction source = (ChoseCityBonusAction)action;
            return new ChoseCityBonusAction
            {
                CityId = source.CityId,
            };
        }
    }
}
