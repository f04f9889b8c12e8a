/*
 * Holds a player's request to pass, with the player's Guid as its only payload. Both constructors
 * set MessageType to the full type name, and GameId and MessageID remain Guid.Empty unless
 * assigned later.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestPassMessage : garvoVoMessageBase
    {
        public RequestPassMessage()
        {
            MessageType = typeof(RequestPassMessage).ToString();
        }

        public RequestPassMessage(Guid playerId)
        {
            MessageType = typeof(RequestPassMessage).ToString();
            PlayerId = playerId;
        }

        /// <summary>
        /// No check is made here, so Guid.Empty is accepted as a player id.
        /// </summary>
        public Guid PlayerId { get; set; }

        #region garvoVoMessageBase

        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }

        #endregion
    }
}
