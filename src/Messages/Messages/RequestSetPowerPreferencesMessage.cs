/*
 * Carries a player's power settings: a Maxpower integer, Acolytes, Cultists and ManualPower flags,
 * and four element block flags. Both constructors set MessageType to the namespace-qualified class
 * name. The full constructor copies each argument into its property without any validation. GameId
 * and MessageID stay Guid.Empty until assigned.
 */
using garvoVo.Logic.Base.garvoVoMessaging;
using System;

namespace garvoVo.Logic.TXM.Messages.Messages
{
    [Serializable]
    public class RequestSetPowerPreferencesMessage : garvoVoMessageBase
    {
        public RequestSetPowerPreferencesMessage()
        {
            MessageType = typeof(RequestSetPowerPreferencesMessage).ToString();
        }

        /// <summary>
        /// The arguments are positional and the last four run air, fire, earth, water. Passing them
        /// in another order sets the wrong element flag, because the body assigns by parameter name
        /// and not by position.
        /// </summary>
        public RequestSetPowerPreferencesMessage(Guid playerId, int maxpower, bool acolytes, bool cultists, bool manualpower, bool blockair, bool blockfire, bool blockearth, bool blockwater)
        {
            MessageType = typeof(RequestSetPowerPreferencesMessage).ToString();
            PlayerId = playerId;
            Maxpower = maxpower;
            Acolytes = acolytes;
            Cultists = cultists;
            ManualPower = manualpower;
            BlockAir = blockair;
            BlockEarth = blockearth;
            BlockFire = blockfire;
            BlockWater = blockwater;
        }

        public Guid PlayerId { get; set; }

        /// <summary>
        /// Maxpower is stored as given, so zero and negative values are accepted here.
        /// </summary>
        public int Maxpower { get; set; }

        public bool Acolytes { get; set; }

        public bool Cultists { get; set; }

        public bool ManualPower { get; set; }

        public bool BlockAir { get; set; }

        public bool BlockFire { get; set; }

        public bool BlockEarth { get; set; }

        public bool BlockWater { get; set; }

        #region garvoVoMessageBase

        public override sealed string MessageType { get; set; }
        public override sealed Guid GameId { get; set; }
        public override sealed Guid MessageID { get; set; }

        #endregion
    }
}
