/*
 * Carries a player's request to perform a block power action, named by the player's Guid and an
 * integer action index. Both constructors write the namespace-qualified class name into
 * MessageType. GameId and MessageID stay Guid.Empty until the sender assigns them.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestBlockPowerActionMessage : garvoVoMessageBase
    {
        /// <summary>
        /// The parameterless constructor also sets MessageType, so an instance built without
        /// arguments still reports its type name.
        /// </summary>
        public RequestBlockPowerActionMessage()
        {
            MessageType = typeof(RequestBlockPowerActionMessage).ToString();
        }

        public RequestBlockPowerActionMessage(Guid playerId, int actionIndex)
        {
            MessageType = typeof(RequestBlockPowerActionMessage).ToString();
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
