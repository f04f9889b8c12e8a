/*
 * Defines a serializable action tagged PlaceHouseFreely whose constructor also sets
 * FollowUpTriggerType to PlaceHouse.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class PlaceHouseFreelyAction : TXMActionBase
    {
        public PlaceHouseFreelyAction()
        {
            Type = ActionType.PlaceHouseFreely;
            FollowUpTriggerType = ActionType.PlaceHouse;
        }

        /// <summary>
        /// Copy sets nothing itself; the new instance gets PlaceHouse as its follow-up through the
        /// constructor.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            return new PlaceHouseFreelyAction
            {
            };
        }
    }
}
