// Stand-in for the garvoVo platform library (messages, signals, AI marker): only the members TXM uses.
using System;

namespace garvoVo.BaseLogic.AI
{
    public interface IBaseAi { }
}

namespace garvoVo.Logic.Base.garvoVoMessaging
{
    [Serializable]
    public abstract class garvoVoMessageBase
    {
        public abstract string MessageType { get; set; }
        public abstract Guid GameId { get; set; }
        public abstract Guid MessageID { get; set; }
    }

    /// <summary>Base of the platform's own notifications to the clients of a game.</summary>
    [Serializable]
    public abstract class NotifyPlayerMessage : garvoVoMessageBase
    {
        protected NotifyPlayerMessage(Guid playerId)
        {
            MessageType = GetType().ToString();
            PlayerId = playerId;
        }

        public Guid PlayerId { get; set; }
        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }
    }

    [Serializable]
    public class NotifyEndTurnMessage : NotifyPlayerMessage
    {
        public NotifyEndTurnMessage(Guid playerId) : base(playerId) { }
    }

    [Serializable]
    public class NotifyAiTakeOverMessage : NotifyPlayerMessage
    {
        public NotifyAiTakeOverMessage(Guid playerId) : base(playerId) { }
    }

    [Serializable]
    public class NotifySurrenderActionStreamMessage : NotifyPlayerMessage
    {
        public NotifySurrenderActionStreamMessage(Guid playerId) : base(playerId) { }
    }
}

namespace garvoVo.BaseLogic.garvoVoMessaging.Signals
{
    [Serializable]
    public abstract class garvoVoBaseSignal<T> where T : garvoVoBaseSignal<T>
    {
        public Guid GameId { get; set; }
    }
}
