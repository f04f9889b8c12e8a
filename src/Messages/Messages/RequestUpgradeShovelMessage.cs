/*
 * Carries a player's request to upgrade their shovel, identified only by the player's Guid. Each
 * constructor stamps MessageType with the namespace-qualified class name. GameId and MessageID
 * keep Guid.Empty unless the sender fills them.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestUpgradeShovelMessage : garvoVoMessageBase
    {
        public RequestUpgradeShovelMessage()
        {
            // MessageType is set here as well, so an instance created without arguments still
            // carries its full type name.
            MessageType = typeof(RequestUpgradeShovelMessage).ToString();
        }

        public RequestUpgradeShovelMessage(Guid playerId)
        {
            MessageType = typeof(RequestUpgradeShovelMessage).ToString();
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
