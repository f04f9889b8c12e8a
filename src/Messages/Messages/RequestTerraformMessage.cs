/*
 * Carries a player's terraform request, with only the player's Guid as payload. Each constructor
 * records the full type name in MessageType. GameId and MessageID stay Guid.Empty until the sender
 * assigns them.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestTerraformMessage : garvoVoMessageBase
    {
        /// <summary>
        /// The argument-free constructor still sets MessageType, so the type name is present even
        /// when PlayerId is filled in later.
        /// </summary>
        public RequestTerraformMessage()
        {
            MessageType = typeof(RequestTerraformMessage).ToString();
        }

        public RequestTerraformMessage(Guid playerId)
        {
            MessageType = typeof(RequestTerraformMessage).ToString();
            PlayerId = playerId;
        }

        public Guid PlayerId { get; set; }

        #region garvoVoMessageBase

        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }

        #endregion
    }
}
