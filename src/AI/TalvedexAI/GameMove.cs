/*
 * Serializable record holding a state as ulong words, a move list and a float score array.
 */
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.AI.TalvedexAI
{
    [Serializable]
    public struct GameMove
    {
        public ulong[] State { get; set; }
        public List<int> Moves { get; set; }
        public float[] Scores { get; set; }
    }
}
