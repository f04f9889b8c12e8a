using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.AI.Neural_Network;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Manager;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    /// <summary>
    /// Games of AI seats run the way the platform runs them (JOBS.md 2.1).
    /// </summary>
    public static class AiGames
    {
        /// <summary>
        /// Caps the loop so a game that never ends fails the test instead of hanging. Each step is
        /// one end turn or one AI call.
        /// </summary>
        private const int MaxSteps = 5000;

        public static Game PlayOnServer(Game game, GameLogicController gl, ItxmAI ai, Action<ServerMessageManager> runAi)
        {
            // Play needs the concrete server manager, so the created manager is cast. It is made
            // for the seats in sorted order.
            var mm = (ServerMessageManager)gl.CreateServerMessageManager(game, game.PlayerGuidsSorted.ToList());
            mm.AI = ai;
            gl.StartGame(game, mm);
            return Play(game, gl, mm, runAi);
        }

        /// <summary>The platform's loop over a started game: ends the turns the game waits for, else lets the AI play.</summary>
        public static Game Play(Game game, GameLogicController gl, ServerMessageManager mm, Action<ServerMessageManager> runAi)
        {
            // The only normal exit is the end of the game. The assert in the body stops the test
            // after MaxSteps steps.
            for (int step = 0; !game.MetaGameInfos.GameEnded; step++)
            {
                Assert.True(step < MaxSteps, "the game does not end");
                // While the game waits only for the turn to be closed, it is ended here for the
                // current player. The AI is asked only when a decision is open.
                if (game.RoundDescription.WaitingForEndTurn)
                {
                    gl.ServerEndTurn(game, game.GetCurrentPlayer(), mm);
                }
                else
                {
                    runAi(mm);
                }
            }
            return game;
        }

        /// <summary>
        /// Calls the AI the way GameLogicController.RunServerAI calls a TXMUctAI (it casts to that class).
        /// </summary>
        public static void RunLikeServer(Game game, ITXMMessageManager mm, ItxmAI ai)
        {
            Player player = game.Players[game.GetCurrentPlayer()];
            TXMActionBase pending = game.RoundDescription.ActionToComplete;
            // The set-up phases have their own AI calls. Each returns at once, so the pending
            // action is not looked at and the AI is not called twice in one step.
            switch (game.GamePhase)
            {
                case GamePhases.FirstBuildingPlacement:
                    ai.PlaceHouseFreely(game, player, mm);
                    return;
                case GamePhases.FirstScrollSelection:
                    ai.ExchangeScroll(game, player, mm);
                    return;
                case GamePhases.FactionSelection:
                    ai.ChooseFaction(game, player, mm);
                    return;
            }
            // The pending action decides which answer is asked for. Both terraform kinds go to
            // ChooseTerraformField with their EndOfRound flag, and any other action, or none,
            // gives a normal turn.
            if (pending is OptionalAction optional)
            {
                ai.Optional(optional.LocaString, optional.LocaValue, game, player, mm);
            }
            else if (pending is EarnChosenCultAction cult)
            {
                ai.EarnChosenCult(game, player, mm, cult.Amount);
            }
            else if (pending is TerraformAction terraform)
            {
                ai.ChooseTerraformField(game, player, mm, terraform.EndOfRound);
            }
            else if (pending is TerraformToColorAction toColor)
            {
                ai.ChooseTerraformField(game, player, mm, toColor.EndOfRound);
            }
            else if (pending is SetVulcanColorAction)
            {
                ai.ChooseVulcanColor(game, player, mm);
            }
            else
            {
                ai.PlayerTurn(game, player, mm);
            }
        }

        /// <summary>
        /// Starts a game on the AI's own AIMessageManager (what StartGame does for Random selection) and runs the
        /// queued turns; with it the AI answers every choice and continues its turn after an exchange itself.
        /// </summary>
        public static AIMessageManager StartOnOwnManager(Game game, TXMRandomAI ai)
        {
            // The manager belongs to the AI, so each call overwrites the game and AI it holds.
            AIMessageManager mm = ai.AiMessageManager;
            mm.Game = game;
            mm.Ai = ai;
            // Nothing runs here. The turns are queued, and callers run them with
            // RunNextQueuedCommand.
            GameLogicController.SetRandomFactions(game, mm);
            return mm;
        }

        public static void AssertScored(Game game)
        {
            Assert.True(game.MetaGameInfos.GameEnded);
            // A scored game stands at round index 5, every player has a score above zero, and
            // every player has a rank.
            Assert.Equal(5, game.RoundIndex);
            Assert.All(game.Players.Values, p => Assert.True(p.ScoreDetail.TotalScore > 0));
            Assert.Equal(game.Players.Count, game.MetaGameInfos.PlayerIdRankDictionary.Count);
        }
    }

    public class AiTests
    {
        [Fact]
        public void UctAiPlaysAFireAndIceGameToItsEnd()
        {
            var gl = new GameLogicController();
            var game = TestGame.Create(gl, seats: 3, ai: true, seed: 9, fireAndIce: true);
            var ai = new TXMUctAI(false, game, 1, false, 0, FactionType.None);

            AiGames.PlayOnServer(game, gl, ai, mm => gl.RunServerAI(game, mm, ai));

            AiGames.AssertScored(game);
            // With seed 9 and three seats one seat gets the Acolytes, so a Fire and Ice faction is
            // played.
            Assert.Contains(game.Players.Values, p => p.Faction == FactionType.Acolytes);
        }

        /// <summary>
        /// Every seat is played by the server AI: the Riverwalkers gain no priest beyond their supply (seed 7), and a
        /// spade power action is offered only when a field can still take its spades once the power is paid (seed 2).
        /// </summary>
        [Theory]
        [InlineData(7, FieldColor.Fields, new[] { FactionType.Riverwalkers, FactionType.Witches, FactionType.Mermaids })]
        [InlineData(2, FieldColor.None, new[] { FactionType.Fakirs, FactionType.Witches, FactionType.Darklings, FactionType.Engineers })]
        public void UctAiPlaysEverySeatOfAFireAndIceGameToItsEnd(int seed, FieldColor colorToColorless, FactionType[] factions)
        {
            // Linear selection lets ChooseFactions hand the listed factions to the seats in turn.
            var d = new SignalDriver(TestGame.Create(new GameLogicController(), "LoonLakes", factions.Length, seed: seed, fireAndIce: true, selectionMode: FactionSelectionMode.Linear));
            d.ChooseFactions(factions);
            // Pins the colour the seed turns colourless, so the game each row names is the one
            // played.
            Assert.Equal(colorToColorless, d.Game.ColorToColorless);
            var ai = new TXMUctAI(false, d.Game, 3, false, 0, FactionType.None);
            d.Mm.AI = ai;
            // Every seat is marked as AI, so RunServerAI plays all of them.
            d.Game.Players.Values.ToList().ForEach(p => p.IsAI = true);

            AiGames.Play(d.Game, d.Gl, d.Mm, mm => d.Gl.RunServerAI(d.Game, mm, ai));

            AiGames.AssertScored(d.Game);
            // A seat that gained more priests than its supply would show a negative count here.
            Assert.All(d.Game.Players.Values, p => Assert.True(p.Ressources[(int)RessourceType.PriestsLeft] >= 0));
        }

        /// <summary>
        /// On the server manager TXMRandomAI would take two turns after an exchange (the manager hands the turn back to
        /// the AI, and the AI calls itself again), so it runs on its own AIMessageManager. At the end it is told so.
        /// </summary>
        [Fact]
        public void RandomAiPlaysAGameToItsEndOnItsOwnManager()
        {
            var gl = new GameLogicController();
            var game = TestGame.Create(gl, seats: 4, ai: true, seed: 15, fireAndIce: true);
            var ai = new TXMRandomAI(game);

            AIMessageManager mm = AiGames.StartOnOwnManager(game, ai);
            // The loop also stops when nothing is queued. Step 5000 fails the test as an endless
            // game.
            for (int step = 0; !game.MetaGameInfos.GameEnded && mm.QueuedCommands.Count > 0; step++)
            {
                Assert.True(step < 5000, "the game does not end");
                mm.RunNextQueuedCommand();
            }

            AiGames.AssertScored(game);
            ai.GameEnded();
        }

        /// <summary>Seeds 23 and 10 bring a seat spades it pays with workers, and the Darklings spades they pay with priests.</summary>
        [Theory]
        [InlineData(3, 1)]
        [InlineData(2, 23)]
        [InlineData(2, 10)]
        public void TestAiPlaysABaseGameToItsEnd(int seats, int seed)
        {
            var gl = new GameLogicController();
            var game = TestGame.Create(gl, seats: seats, ai: true, seed: seed);
            var ai = new TXMTestAI();

            AiGames.PlayOnServer(game, gl, ai, mm => AiGames.RunLikeServer(game, mm, ai));

            AiGames.AssertScored(game);
        }
    }

    public class UctTreeTests
    {
        /// <summary>
        /// The AI kept its tree from its last decision, but the root's sons are another decision's moves (a faction's),
        /// and the seat is left one miracle, one turn action (it has no resources), the power action for coins it takes
        /// unsearched (no coins after the first round), or one trading house to upgrade: it drops the tree and answers.
        /// </summary>
        [Theory]
        [InlineData("miracle")]
        [InlineData("action")]
        [InlineData("coins")]
        [InlineData("upgrade")]
        public void UctAiDropsAKeptTreeWithoutTheMoveItMakesUnsearched(string choice)
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Mermaids);
            if (choice == "coins")
            {
                d.PassRound();
            }
            var ai = new TXMUctAI(false, d.Game, 1, false, 0, FactionType.None);
            // The tree is built from the AI's own search settings, like a tree the AI keeps
            // itself.
            var tree = new UctTree(ai.exploreC, ai.raveK, ai.useRave, d.Game);
            // The root holds a faction decision with one son, which matches none of the decisions
            // under test.
            tree.root.createFactionTypeList(new List<FactionType> { FactionType.Witches }, new List<int> { MasterAction.MasterChooseFaction(FactionType.Witches) });
            tree.root.legalReturnType = UctNode.MoveReturnType.FACTION;
            tree.root.sons.Add(new UctNode(tree.root));
            // The kept tree is a private field set by reflection, so the field name "tree" must
            // stay as it is.
            FieldInfo kept = typeof(TXMUctAI).GetField("tree", BindingFlags.NonPublic | BindingFlags.Instance);
            kept.SetValue(ai, tree);
            Player player = d.CurrentPlayer;
            // Clears what was sent before, so Sent holds only the answer under test.
            d.ForgetSent();

            switch (choice)
            {
                case "miracle":
                    // Every miracle but key 11 is used up, leaving one choice.
                    d.Game.AllMiracles.Where(m => m.Key != 11).ToList().ForEach(m => m.Value.UsageAmount = 0);
                    ai.ChoseMiracle(d.Game, player, d.Mm);
                    break;
                case "action":
                    new[] { RessourceType.Coin, RessourceType.Worker, RessourceType.Priest, RessourceType.ManaPool1, RessourceType.ManaPool2, RessourceType.ManaPool3 }
                        .ToList().ForEach(r => player.Ressources[(int)r] = 0);
                    ai.PlayerTurn(d.Game, player, d.Mm);
                    break;
                case "coins":
                    player.Ressources[(int)RessourceType.Coin] = 0;
                    // Seven power in bowl III pays for the coin power action, while the seat has
                    // no coins.
                    player.Ressources[(int)RessourceType.ManaPool3] = 7;
                    ai.PlayerTurn(d.Game, player, d.Mm);
                    break;
                case "upgrade":
                    // The seat's first owned field becomes a trading house to upgrade.
                    d.Game.Map.FieldsAsList.First(f => f.Owner == player.Id).Building = BuildingType.Tradehouse;
                    ai.ChoseBuildingToUpgrade(BuildingType.Tradehouse, BuildingType.Temple, d.Game, player, d.Mm);
                    break;
            }

            // Null shows the tree was dropped, and a sent message shows the AI still answered.
            Assert.Null(kept.GetValue(ai));
            Assert.NotEmpty(d.Sent);
        }

        /// <summary>With its priors' best move taken out, a node picks the move of the next best prior.</summary>
        [Fact]
        public void DeletingASonDeletesItsPriorProbability()
        {
            var node = new UctNode(null) { legalReturnType = UctNode.MoveReturnType.INT, timesVisited = 1 };
            node.createIntList(new List<int> { 0, 1, 2 }, new List<int> { 0, 1, 2 });
            // Priors are .6, .1 and .3 for moves 0, 1 and 2. Move 0 is picked first. Once it is
            // deleted, move 2 (.3) beats move 1 (.1).
            node.addPriorProbabilities(new[] { .6f, .1f, .3f });
            bool created = false;
            Assert.Equal(0, node.highestUctSon(1, ref created, 0, null, false).intFromFather);

            node.deleteSonWithMove(0);

            Assert.Equal(2, node.highestUctSon(1, ref created, 0, null, false).intFromFather);
        }
    }

    /// <summary>
    /// TXMAlphaAI keeps its search tree and nets in static fields, so its games run one after the other and each starts
    /// without the last game's tree and net.
    /// </summary>
    public class AlphaAiTests
    {
        /// <summary>
        /// Private statics are set by reflection. The nets are public and set directly. Without
        /// this, a test would start from the last test's tree or net.
        /// </summary>
        private static void ForgetLastGame()
        {
            typeof(TXMAlphaAI).GetField("tree", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(TXMAlphaAI).GetField("currNode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            TXMAlphaAI.alphaStandardNet = null;
            TXMAlphaAI.alphaConvNet = null;
        }

        [Fact]
        public void AlphaAiWithADenseNetPlaysAFourPlayerGame()
        {
            ForgetLastGame();
            var gl = new GameLogicController();
            var game = TestGame.Create(gl, seats: 4, ai: true, seed: 4, fireAndIce: true);
            var ai = new TXMAlphaAI(false, game, 2, false, 0, FactionType.None, new TXMAlphaAI.NetworkConfig { hiddenLayerSize = 20 });

            AiGames.PlayOnServer(game, gl, ai, mm => AiGames.RunLikeServer(game, mm, ai));

            AiGames.AssertScored(game);
        }

        [Fact]
        public void AlphaAiChoosesWhereTheDwarvesTunnelTo()
        {
            ForgetLastGame();
            var d = new SignalDriver(TestGame.Create(new GameLogicController(), "FireIce1", 4, selectionMode: FactionSelectionMode.Linear));
            d.ChooseFactions(FactionType.Dwarves, FactionType.Witches, FactionType.Mermaids, FactionType.Halflings);
            d.FinishSetup();
            Player dwarves = d.CurrentPlayer;
            Assert.Equal(FactionType.Dwarves, dwarves.Faction);
            dwarves.IsAI = true;
            d.Mm.AI = new TXMAlphaAI(false, d.Game, 2, false, 0, FactionType.None, new TXMAlphaAI.NetworkConfig { hiddenLayerSize = 20 });
            int fields = dwarves.OwnedFields.Count;

            // The Dwarves' tunnel needs the AI to choose a field. One more owned field shows it
            // chose one and the move was made.
            ActionController.CheckAndExecuteAction(new TeleportAction(), d.Game, dwarves, d.Mm);

            Assert.Equal(fields + 1, dwarves.OwnedFields.Count);
        }

        /// <summary>A training run notes the legal house fields of a flipped board as the flipped fields' moves.</summary>
        [Fact]
        public void AlphaAiInTrainingNotesFlippedFieldsAsFieldMoves()
        {
            ForgetLastGame();
            TXMAlphaAI.historicLegalList.Clear();
            // trainNet and historicLegalList are static, so the finally block resets them for the
            // other tests.
            TXMAlphaAI.trainNet = true;
            try
            {
                var d = new SignalDriver(TestGame.Create(new GameLogicController(), seats: 4, selectionMode: FactionSelectionMode.Linear));
                d.ChooseFactions(FactionType.Dwarves, FactionType.Witches, FactionType.Mermaids, FactionType.Halflings);
                d.CurrentPlayer.IsAI = true;
                var ai = new TXMAlphaAI(false, d.Game, 2, false, 0, FactionType.None, new TXMAlphaAI.NetworkConfig { hiddenLayerSize = 20 });

                ai.PlaceHouseFreely(d.Game, d.CurrentPlayer, d.Mm);

                // The single noted list holds only field moves. Each lies between 7 and 6 +
                // NUM_HEXES, one code per hex.
                Assert.All(TXMAlphaAI.historicLegalList.Single(), move => Assert.InRange(move, 7, 6 + TXMAlphaAI.NUM_HEXES));
            }
            finally
            {
                TXMAlphaAI.trainNet = false;
                TXMAlphaAI.historicLegalList.Clear();
            }
        }

        [Fact]
        public void AlphaAiWithAConvolutionalNetLoadsItsWeightsAndPlaysAFourPlayerGame()
        {
            ForgetLastGame();
            // The base directory is static, so it is restored in the finally block.
            string baseDir = TXMAlphaAI.filepath_baseDir;
            // A fresh temp directory per run. It ends with a separator because file names are
            // appended to it by concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "txm-alpha-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            try
            {
                var written = new AlphaNet(true, 1, 2, 1, new[] { 4 }, .0001f, "", new CoreClrRandom(7), false, true);
                // The assert below passes only if the AI loads this file, so its name must be the
                // one looked up for this config and seat count.
                written.saveWeights(dir + "residWeights_1_2_4P.csv");
                TXMAlphaAI.filepath_baseDir = dir;
                var gl = new GameLogicController();
                var game = TestGame.Create(gl, seats: 4, ai: true, seed: 15, fireAndIce: true);
                var config = new TXMAlphaAI.NetworkConfig { convolutional = true, residual = true, blocks = 1, filterChannels = 2, hiddenLayerSize = 4 };
                var ai = new TXMAlphaAI(false, game, 2, false, 0, FactionType.None, config);

                // One matching weight shows the net was read from the file rather than freshly
                // made.
                Assert.Equal(written.residualBlocks[0].weightsToOutput[3][1][0].value, TXMAlphaAI.alphaConvNet.residualBlocks[0].weightsToOutput[3][1][0].value);
                AiGames.PlayOnServer(game, gl, ai, mm => AiGames.RunLikeServer(game, mm, ai));

                AiGames.AssertScored(game);
            }
            finally
            {
                TXMAlphaAI.filepath_baseDir = baseDir;
                Directory.Delete(dir, true);
            }
        }
    }
}
