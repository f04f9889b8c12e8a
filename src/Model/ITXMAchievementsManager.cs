/*
 * Contract for unlocking five named achievements, each for a user identified by a Guid and
 * returning nothing.
 */
using System;

namespace garvoVo.Logic.TXM.Model
{
    public interface ITXMAchievementsManager
    {
        void UnlockNoob(Guid userid);
        void UnlockDavidGoliath(Guid userid);
        void UnlockMulticulturalism(Guid userid);
        void UnlockFoundingFathers(Guid userid);
        void UnlockPowermonger(Guid userid);
    }

}
