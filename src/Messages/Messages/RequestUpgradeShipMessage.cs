/*
 * Holds a player's request to upgrade their ship, carrying only the player's Guid. Both
 * constructors set MessageType to the full type name, and GameId and MessageID remain Guid.Empty
 * until the caller sets them.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestUpgradeShipMessage : garvoVoMessageBase
    {
        public RequestUpgradeShipMessage()
        {
            MessageType = typeof(RequestUpgradeShipMessage).ToString();
        }

        public RequestUpgradeShipMessage(Guid playerId)
        {
            MessageType = typeof(RequestUpgradeShipMessage).ToString();
            PlayerId = playerId;
        }

        public Guid PlayerId { get; set; }

        #region garvoVoMessageBase

        /// <summary>
        /// Sealing these overrides keeps the constructor's MessageType write bound to this class's
        /// auto-property.
        /// </summary>
        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }

        #endregion
    }
}
