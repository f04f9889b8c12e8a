/*
 * Defines a serializable action tagged RiverwalkerPlaceHouse that has no data of its own.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class RiverwalkerPlaceHouseAction : TXMActionBase
    {
        public RiverwalkerPlaceHouseAction()
        {
            Type = ActionType.RiverwalkerPlaceHouse;
        }

        /// <summary>
        /// Copies FollowUpTriggerType from the base type without casting, so any action can be
        /// passed here, and its follow-up is carried over.
        /// </summary>
        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new RiverwalkerPlaceHouseAction
            {
                FollowUpTriggerType = action.FollowUpTriggerType,
            };
        }
    }
}
