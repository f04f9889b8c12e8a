/*
 * Carries a player's request to upgrade a building, pairing the player's Guid with a BuildingType
 * value from the Model namespace. Both constructors write the namespace-qualified class name into
 * MessageType. GameId and MessageID are left at Guid.Empty.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using garvoVo.Logic.TXM.Model;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestUpgradeBuildingMessage : garvoVoMessageBase
    {
        public RequestUpgradeBuildingMessage()
        {
            MessageType = typeof(RequestUpgradeBuildingMessage).ToString();
        }

        public RequestUpgradeBuildingMessage(Guid playerId, BuildingType buildingType)
        {
            MessageType = typeof(RequestUpgradeBuildingMessage).ToString();
            PlayerId = playerId;
            BuildingType = buildingType;
            
        }

        public Guid PlayerId { get; set; }

        /// <summary>
        /// The value is taken as passed, and nothing here checks that it is a defined member of
        /// BuildingType.
        /// </summary>
        public BuildingType BuildingType { get; set; }

        #region garvoVoMessageBase

        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }

        #endregion
    }
}
