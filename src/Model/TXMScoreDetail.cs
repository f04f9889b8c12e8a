/*
 * Serializable score breakdown holding per-cult scores and area, FI-area, resource and total
 * scores. Clear zeroes every part except TotalScore, which keeps its value.
 */
using System;
using System.Collections.Generic;
using garvoVo.BaseLogic.BaseModel;

namespace garvoVo.Logic.TXM.Model
{
    [Serializable]
    public class TXMScoreDetail : IScoreDetail
    {
        public TXMScoreDetail()
        {
        }

        public Dictionary<RessourceType, int> CultScores { get; set; }

        public int FIAreaScore { get; set; }

        public int AreaScore { get; set; }
        public int RessourceScore { get; set; }

        public int TotalScore { get; set; }

        public void Clear()
        {
            ClearCult();
            AreaScore = 0;
            RessourceScore = 0;
            FIAreaScore = 0;
        }

        /// <summary>
        /// CultScores must be non-null; the indexer adds any of the four cult keys that are missing
        /// and leaves other keys as they are.
        /// </summary>
        public void ClearCult()
        {
            CultScores[RessourceType.CultAir] = 0;
            CultScores[RessourceType.CultEarth] = 0;
            CultScores[RessourceType.CultFire] = 0;
            CultScores[RessourceType.CultWater] = 0;
        }
    }
}
