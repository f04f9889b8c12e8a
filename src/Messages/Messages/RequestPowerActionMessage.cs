/*
 * Carries a player's request for a power action, chosen by an integer index together with the
 * player's Guid. Both constructors write the full type name into MessageType. GameId and MessageID
 * are left at Guid.Empty.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestPowerActionMessage : garvoVoMessageBase
    {
        public RequestPowerActionMessage()
        {
            MessageType = typeof(RequestPowerActionMessage).ToString();
        }

        public RequestPowerActionMessage(Guid playerId, int actionIndex)
        {
            MessageType = typeof(RequestPowerActionMessage).ToString();
            PlayerId = playerId;
            // The index is kept exactly as passed, with no bounds check on either side of zero.
            ActionIndex = actionIndex;
        }

        public Guid PlayerId { get; set; }

        public int ActionIndex { get; set; }

        #region garvoVoMessageBase

        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }

        #endregion
    }
}
