/*
 * Accumulates a player's match results, rating and per-faction play counts. Combine merges two
 * records into a new one: counters are summed, the highest rating is the larger of the two, and
 * the current rating comes from the second argument, so the argument order decides which current
 * rating survives.
 */
using System;
using garvoVo.BaseLogic.BaseModel;

namespace garvoVo.Logic.TXM.Model
{
    [Serializable]
    public class Statistics : IGameStatistics
    {
        /// <summary>
        /// Summed in Combine, as is every counter except the two rating values.
        /// </summary>
        public Int32 PlayedMatches { get; set; }

        public Int32 WonMatches { get; set; }

        public Int32 LostMatches { get; set; }

        /// <summary>
        /// Friendly matches are counted apart from regular ones and merged the same way.
        /// </summary>
        public Int32 PlayedFriendlyMatches { get; set; }

        public Int32 WonFriendlyMatches { get; set; }

        public Int32 LostFriendlyMatches { get; set; }

        /// <summary>
        /// Combine keeps the larger value, e.g. 1500 and 1450 give 1500.
        /// </summary>
        public Int32 HighestELOScore { get; set; }

        /// <summary>
        /// Combine takes this from the second argument alone, e.g. first 1400 and second 1450 give
        /// 1450, and first 1450 and second 1400 give 1400.
        /// </summary>
        public Int32 CurrentELOScore { get; set; }

        /// <summary>
        /// One counter per faction; a counter added to this class must also be added to Combine, or
        /// the combined record will carry it as zero.
        /// </summary>
        public Int32 TimesPlayedAuren { get; set; }

        public Int32 TimesPlayedWitches { get; set; }

        public Int32 TimesPlayedAlchemists { get; set; }

        public Int32 TimesPlayedDarklings { get; set; }

        public Int32 TimesPlayedHalflings { get; set; }

        public Int32 TimesPlayedCultists { get; set; }

        public Int32 TimesPlayedEngineers { get; set; }

        public Int32 TimesPlayedDwarves { get; set; }

        public Int32 TimesPlayedMermaids { get; set; }

        public Int32 TimesPlayedSwarmlings { get; set; }

        public Int32 TimesPlayedChaosMagicians { get; set; }

        public Int32 TimesPlayedGiants { get; set; }

        public Int32 TimesPlayedFakirs { get; set; }

        public Int32 TimesPlayedNomads { get; set; }

        public Int32 TimesPlayedIceMaidens { get; set; }

        public Int32 TimesPlayedYetis { get; set; }

        public Int32 TimesPlayedDragonlords { get; set; }

        public Int32 TimesPlayedAcolytes { get; set; }

        public Int32 TimesPlayedRiverwalkers { get; set; }

        public Int32 TimesPlayedShapeshifters { get; set; }

        /// <summary>
        /// Summed like the faction counters.
        /// </summary>
        public Int32 CitiesBuilt { get; set; }

        /// <summary>
        /// Works only on its two arguments and ignores the instance it is called on. Both must be
        /// Statistics objects: another IGameStatistics type makes the cast throw
        /// InvalidCastException, and a null argument throws NullReferenceException when the
        /// initializer reads its members.
        /// </summary>
        public IGameStatistics Combine(IGameStatistics first, IGameStatistics second)
        {
            Statistics firstStats = (Statistics)first;
            Statistics secondStats = (Statistics)second;

            // E.g. first with 10 played, 6 won, best 1500 and current 1400, and second with 2
            // played, 1 won, best 1450 and current 1450, give 12 played, 7 won, best 1500 and
            // current 1450.
            return new Statistics
            {
                CurrentELOScore = secondStats.CurrentELOScore,
                HighestELOScore = firstStats.HighestELOScore > secondStats.HighestELOScore
                    ? firstStats.HighestELOScore
                    : secondStats.HighestELOScore,
                LostMatches = firstStats.LostMatches + secondStats.LostMatches,
                PlayedMatches = firstStats.PlayedMatches + secondStats.PlayedMatches,
                WonMatches = firstStats.WonMatches + secondStats.WonMatches,
                PlayedFriendlyMatches =
                    firstStats.PlayedFriendlyMatches + secondStats.PlayedFriendlyMatches,
                WonFriendlyMatches = firstStats.WonFriendlyMatches + secondStats.WonFriendlyMatches,
                LostFriendlyMatches = firstStats.LostFriendlyMatches + secondStats.LostFriendlyMatches,
                TimesPlayedAuren = firstStats.TimesPlayedAuren + secondStats.TimesPlayedAuren,
                TimesPlayedWitches = firstStats.TimesPlayedWitches + secondStats.TimesPlayedWitches,
                TimesPlayedAlchemists = firstStats.TimesPlayedAlchemists + secondStats.TimesPlayedAlchemists,
                TimesPlayedDarklings = firstStats.TimesPlayedDarklings + secondStats.TimesPlayedDarklings,
                TimesPlayedHalflings = firstStats.TimesPlayedHalflings + secondStats.TimesPlayedHalflings,
                TimesPlayedCultists = firstStats.TimesPlayedCultists + secondStats.TimesPlayedCultists,
                TimesPlayedEngineers = firstStats.TimesPlayedEngineers + secondStats.TimesPlayedEngineers,
                TimesPlayedDwarves = firstStats.TimesPlayedDwarves + secondStats.TimesPlayedDwarves,
                TimesPlayedMermaids = firstStats.TimesPlayedMermaids + secondStats.TimesPlayedMermaids,
                TimesPlayedSwarmlings = firstStats.TimesPlayedSwarmlings + secondStats.TimesPlayedSwarmlings,
                TimesPlayedChaosMagicians = firstStats.TimesPlayedChaosMagicians + secondStats.TimesPlayedChaosMagicians,
                TimesPlayedGiants = firstStats.TimesPlayedGiants + secondStats.TimesPlayedGiants,
                TimesPlayedFakirs = firstStats.TimesPlayedFakirs + secondStats.TimesPlayedFakirs,
                TimesPlayedNomads = firstStats.TimesPlayedNomads + secondStats.TimesPlayedNomads,
                TimesPlayedIceMaidens = firstStats.TimesPlayedIceMaidens + secondStats.TimesPlayedIceMaidens,
                TimesPlayedYetis = firstStats.TimesPlayedYetis + secondStats.TimesPlayedYetis,
                TimesPlayedDragonlords = firstStats.TimesPlayedDragonlords + secondStats.TimesPlayedDragonlords,
                TimesPlayedAcolytes = firstStats.TimesPlayedAcolytes + secondStats.TimesPlayedAcolytes,
                TimesPlayedRiverwalkers = firstStats.TimesPlayedRiverwalkers + secondStats.TimesPlayedRiverwalkers,
                TimesPlayedShapeshifters = firstStats.TimesPlayedShapeshifters + secondStats.TimesPlayedShapeshifters,
                CitiesBuilt = firstStats.CitiesBuilt + secondStats.CitiesBuilt,
            };
        }
    }
}
