/*
 * Carries a player's request to place a priest, identified only by the player's Guid. Each
 * constructor records the namespace-qualified class name in MessageType, and GameId and MessageID
 * stay Guid.Empty until the sender fills them.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestPlacePriestMessage : garvoVoMessageBase
    {
        public RequestPlacePriestMessage()
        {
            MessageType = typeof(RequestPlacePriestMessage).ToString();
        }

        public RequestPlacePriestMessage(Guid playerId)
        {
            MessageType = typeof(RequestPlacePriestMessage).ToString();
            PlayerId = playerId;
        }

        public Guid PlayerId { get; set; }

        #region garvoVoMessageBase

        /// <summary>
        /// The sealed overrides fix these members at this class, so the constructor assignment to
        /// MessageType always reaches this property.
        /// </summary>
        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }

        #endregion
    }
}
