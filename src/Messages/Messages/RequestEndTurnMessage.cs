/*
 * Holds a player's request to end the turn; the player's Guid is its only payload. Each
 * constructor stamps MessageType with the full type name, and GameId and MessageID remain
 * Guid.Empty unless set afterwards.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestEndTurnMessage : garvoVoMessageBase
    {
        public RequestEndTurnMessage()
        {
            MessageType = typeof(RequestEndTurnMessage).ToString();
        }

        public RequestEndTurnMessage(Guid playerId)
        {
            MessageType = typeof(RequestEndTurnMessage).ToString();
            PlayerId = playerId;
        }

        public Guid PlayerId { get; set; }

        #region garvoVoMessageBase

        /// <summary>
        /// Because these overrides are sealed, a subclass cannot redefine them, so the
        /// constructor's write to MessageType always lands in this auto-property.
        /// </summary>
        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }

        #endregion
    }
}
