using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Manager;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using System;
using System.Linq;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    public class AiTests
    {
        private const int MaxSteps = 5000;

        /// <summary>
        /// Runs a game of AI seats the way the platform does (JOBS.md 2.1) until it ends.
        /// runAi plays the seat whose turn it is, as GameLogicController.RunServerAI would.
        /// </summary>
        private static Game PlayOnServer(Game game, GameLogicController gl, Func<Game, ItxmAI> createAi, Action<ServerMessageManager, ItxmAI> runAi)
        {
            var mm = (ServerMessageManager)gl.CreateServerMessageManager(game, game.PlayerGuidsSorted.ToList());
            ItxmAI ai = createAi(game);
            mm.AI = ai;
            gl.StartGame(game, mm);
            for (int step = 0; !game.MetaGameInfos.GameEnded; step++)
            {
                Assert.True(step < MaxSteps, "the game does not end");
                if (game.RoundDescription.WaitingForEndTurn)
                {
                    gl.ServerEndTurn(game, game.GetCurrentPlayer(), mm);
                }
                else
                {
                    runAi(mm, ai);
                }
            }
            return game;
        }

        private static void AssertScored(Game game)
        {
            Assert.True(game.MetaGameInfos.GameEnded);
            Assert.Equal(5, game.RoundIndex);
            Assert.All(game.Players.Values, p => Assert.True(p.ScoreDetail.TotalScore > 0));
            Assert.Equal(game.Players.Count, game.MetaGameInfos.PlayerIdRankDictionary.Count);
        }

        [Fact]
        public void UctAiPlaysAFireAndIceGameToItsEnd()
        {
            var gl = new GameLogicController();
            var game = TestGame.Create(gl, seats: 3, ai: true, seed: 9, fireAndIce: true);

            PlayOnServer(game, gl, g => new TXMUctAI(false, g, 1, false, 0, FactionType.None), (mm, ai) => gl.RunServerAI(game, mm, ai));

            AssertScored(game);
        }
    }
}
