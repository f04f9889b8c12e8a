using System;
using garvoVo.BaseLogic.BaseModel;
using garvoVo.Logic.TXM.EmbeddedMaps;

namespace garvoVo.Logic.TXM.Model
{
    [Serializable]
    public class TXMAdditionalGameData: IAdditionalGameData
    {
        public bool FireAndIceExpansion { get; set; }
        public FactionSelectionMode SelectionMode { get; set; }
        /// <summary>
        /// Can be empty if the game mode is random or default. If its random, the server decides.
        /// If its default, the server will use 4 player random
        /// </summary>
        public string MapName { get; set; }
        public MapDescriptor MapDescriptor { get; set; }
        public int RandomSeed { get; set; }
        /// <summary>
        /// Game option. Cant be set, required for replay server
        /// </summary>
        public bool KeepPassOrder { get; set; }
        /// <summary>
        /// Game option. Cant be set, required for replay server
        /// </summary>
        public bool UseMapScores { get; set; }
        /// <summary>
        /// These two members satisfy IAdditionalGameData. TurnTimeInMinutes also has a setter here,
        /// though the interface only reads it.
        /// </summary>
        public CustomGameTimeoutMode CustomGameTimeoutMode { get; set; }
        public int TurnTimeInMinutes { get; set; }
    }
}
