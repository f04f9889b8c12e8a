using garvoVo.BaseLogic.BaseModel;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace garvoVo.Logic.TXM.Tests
{
    /// <summary>
    /// Creates a game the way the platform does: validate the options, create the game, finalize the options.
    /// </summary>
    public static class TestGame
    {
        public const int NewestVersion = 55;

        public static Game Create(GameLogicController gl, string mapName = "Map1", int seats = 2, bool ai = false, int seed = 1,
            bool fireAndIce = false, FactionSelectionMode selectionMode = FactionSelectionMode.Random)
        {
            var data = new TXMAdditionalGameData
            {
                MapName = mapName,
                RandomSeed = seed,
                FireAndIceExpansion = fireAndIce,
                SelectionMode = selectionMode,
                CustomGameTimeoutMode = CustomGameTimeoutMode.JustAI
            };
            data = (TXMAdditionalGameData)gl.ValidateAndPopulateAdditionalDataForCustomGame(Guid.NewGuid(), data, new List<string>());
            var game = gl.CreateNewGame(new CustomGameDescription
            {
                GameId = Guid.NewGuid(),
                GameType = GameType.Custom,
                TurnTimeInMinutes = 5,
                CustomGameTimeoutMode = CustomGameTimeoutMode.JustAI,
                AdditionalGameData = data,
                SortedPlayerNamePairs = Enumerable.Range(0, seats)
                    .Select(i => new PlayerIdNamePic { Id = Guid.NewGuid(), Name = "P" + i, ImageUrl = "pic", isAI = ai }).ToList()
            });
            gl.FinalizeAdditionalDataForCustomGame(game, data);
            game.NetworkGameInfos = new NetworkGameInfos { Version = NewestVersion, AdditionalGameData = data };
            return game;
        }
    }
}
