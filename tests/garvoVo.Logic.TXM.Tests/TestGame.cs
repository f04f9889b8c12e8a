/*
 * Creates test games by handing seats and map, seed, expansion and faction-selection options to
 * the example host's game creation.
 */
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Tests
{
    /// <summary>
    /// Creates a game the way the platform does, through the example host.
    /// </summary>
    public static class TestGame
    {
        public const int NewestVersion = Program.NewestVersion;

        public static Game Create(GameLogicController gl, string mapName = "Map1", int seats = 2, bool ai = false, int seed = 1,
            bool fireAndIce = false, FactionSelectionMode selectionMode = FactionSelectionMode.Random)
        {
            // The seat count and AI flag reach the host only through Program.Seats; every other
            // option goes in the additional game data.
            return Program.CreateGame(gl, Program.Seats(seats, ai), new TXMAdditionalGameData
            {
                MapName = mapName,
                RandomSeed = seed,
                FireAndIceExpansion = fireAndIce,
                SelectionMode = selectionMode
            });
        }
    }
}
