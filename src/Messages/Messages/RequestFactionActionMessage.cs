/*
 * Carries a player's request for a faction action, given as a player Guid and an integer action
 * index. MessageType is set to the full class name in both constructors. GameId and MessageID
 * start as Guid.Empty.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestFactionActionMessage : garvoVoMessageBase
    {
        public RequestFactionActionMessage()
        {
            // typeof(...).ToString() yields the namespace-qualified name, for example
            // garvoVo.Logic.TXM.Messages.Messages.RequestFactionActionMessage, not just the short
            // class name.
            MessageType = typeof(RequestFactionActionMessage).ToString();
        }

        public RequestFactionActionMessage(Guid playerId, int actionIndex)
        {
            MessageType = typeof(RequestFactionActionMessage).ToString();
            PlayerId = playerId;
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
