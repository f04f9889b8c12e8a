/*
 * Holds a player's request to spend a priest; the player's Guid is the only payload. Both
 * constructors store the namespace-qualified type name in MessageType. GameId and MessageID keep
 * their Guid.Empty default unless set afterwards.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestSpendPriestMessage : garvoVoMessageBase
    {
        public RequestSpendPriestMessage()
        {
            MessageType = typeof(RequestSpendPriestMessage).ToString();
        }

        public RequestSpendPriestMessage(Guid playerId)
        {
            MessageType = typeof(RequestSpendPriestMessage).ToString();
            PlayerId = playerId;
        }

        public Guid PlayerId { get; set; }

        #region garvoVoMessageBase

        /// <summary>
        /// These sealed overrides cannot be replaced further, so the value the constructor writes
        /// to MessageType stays in this backing property.
        /// </summary>
        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }

        #endregion
    }
}
