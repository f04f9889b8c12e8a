/*
 * Checks the recorded game in two ways. One test feeds every recorded message into a fresh game
 * through ReloadMessageManager, then compares board, players and phase with the original. The
 * other walks the same messages: MasterActionMessageManager encodes each one before the replay
 * applies it, and that code is compared with what MasterAction gives directly for the noted move.
 * Both depend on StartReplay building the replay from the same description and seed, so the state
 * matches at every message.
 */
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Manager;
using garvoVo.Logic.TXM.Messages.Messages;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using State = garvoVo.Logic.TXM.AI.TXMAlphaAI.GameState;

namespace garvoVo.Logic.TXM.Tests
{
    public class ReplayTests
    {
        /// <summary>
        /// The asserted end phase, the round, and the presence of faction-choice and block messages
        /// all hold for the game this seed plays.
        /// </summary>
        private const int Seed = 6;

        private static Game StartReplay(GameLogicController gl, RecordedGame recorded, out ReloadMessageManager reload)
        {
            var replay = recorded.NewGameLikeIt(gl);
            reload = new ReloadMessageManager();
            // The manager is bound to the replay before StartGame gets it.
            reload.SetGame(replay);
            gl.StartGame(replay, reload);
            return replay;
        }

        [Fact]
        public void ReplayingTheRecordedMessagesReachesTheSameGame()
        {
            var gl = new GameLogicController();
            var recorded = RecordedGame.Play(gl, Seed);
            var original = recorded.Game;
            // Makes sure the recording holds a faction choice and the seat's block, so the replay
            // has to handle both.
            Assert.Contains(recorded.Messages, m => m is RequestCompleteChooseFactionMessage);
            Assert.Contains(recorded.Messages, m => m is RequestBlockPowerActionMessage);

            var replay = StartReplay(gl, recorded, out var reload);
            foreach (var message in recorded.Messages)
            {
                reload.HandleMessage(message);
            }

            // Compares owner, building and colour of every field in list order.
            Assert.Equal(original.Map.FieldsAsList.Select(f => (f.Owner, f.Building, f.Color)), replay.Map.FieldsAsList.Select(f => (f.Owner, f.Building, f.Color)));
            Assert.All(original.Players.Values, p =>
            {
                Assert.Equal((p.Faction, p.Score), (replay.Players[p.Id].Faction, replay.Players[p.Id].Score));
                Assert.Equal(p.Ressources, replay.Players[p.Id].Ressources);
            });
            // The original must end in the End phase at RoundIndex 5. The replay must match that
            // phase and round and must also have ended.
            Assert.Equal((GamePhases.End, 5, true), (original.GamePhase, original.RoundIndex, original.MetaGameInfos.GameEnded));
            Assert.Equal((original.GamePhase, original.RoundIndex, true), (replay.GamePhase, replay.RoundIndex, replay.MetaGameInfos.GameEnded));
        }

        [Fact]
        public void EachRecordedMoveIsEncodedAsMasterActionNumbersIt()
        {
            var gl = new GameLogicController();
            var recorded = RecordedGame.Play(gl, Seed);
            var replay = StartReplay(gl, recorded, out var reload);
            var bridges = new Dictionary<int, int>();
            // Fills bridges with the bridge index map that the encoder and Numbering share.
            MasterAction.initializeBridgeIndexDict(replay, bridges);
            var master = new MasterActionMessageManager(bridges) { game = replay };
            var expected = new List<(State, int)>();
            var encoded = new List<(State, int)>();

            for (int i = 0; i < recorded.Messages.Count; i++)
            {
                // The encoder sees the message while the replay still holds the state before it.
                // reload applies the message only afterwards, so both encodings read the pre-move
                // state.
                master.HandleMessage(recorded.Messages[i]);
                // Only indices noted by the wrapper are compared, but every message is still
                // applied to keep the replay in step.
                if (recorded.Moves.TryGetValue(i, out var move))
                {
                    expected.Add((move.state, Numbering(replay, move, recorded.Messages[i], bridges)));
                    encoded.Add((move.state, master.currentMasterAction));
                }
                reload.HandleMessage(recorded.Messages[i]);
            }

            // Every message but one is an AI move.
            Assert.Equal(recorded.Messages.Count - 1, encoded.Count); // all but the seat's block
            // Each listed callback state must occur at least once among the encoded moves, so
            // every kind of move gets compared.
            Assert.Subset(encoded.Select(e => e.Item1).ToHashSet(), new HashSet<State> { State.ChooseFaction, State.PlaceHouseFreely, State.ExchangeScroll,
                State.PlayerTurn, State.ChoseBuildingToUpgrade, State.ChooseTerraformField, State.ChooseTerraformColor, State.Optional, State.EarnChosenCult, State.ChoseMiracle, State.ChoseCityBonus });
            Assert.Equal(expected, encoded);
        }

        /// <summary>The number MasterAction gives the move an AI made in the given state, in the game as it was before the move.</summary>
        private static int Numbering(Game game, (State state, string locaString, int locaValue) move, object message, Dictionary<int, int> bridges)
        {
            // Answer messages carry their choice and pass it to MasterAppropriateAction as the
            // matching named argument, with -1 where they give no integer. Every other message is
            // a turn action resolved by TurnAction.
            switch (message)
            {
                case RequestCompleteChooseIntegerMessage m:
                    return MasterAction.MasterAppropriateAction(move.state, game, game.Players[m.PlayerId], m.Id);
                case RequestCompleteChooseInteger2Message m:
                    // Two-integer answers also get the bridge dictionary.
                    return MasterAction.MasterAppropriateAction(move.state, game, game.Players[m.PlayerId], m.ChosenInteger1, m.ChosenInteger2, dict: bridges);
                case RequestCompleteChooseColorMessage m:
                    return MasterAction.MasterAppropriateAction(move.state, game, game.Players[m.PlayerId], -1, color: m.FieldColor);
                case RequestCompleteChooseRessourceMessage m:
                    return MasterAction.MasterAppropriateAction(move.state, game, game.Players[m.PlayerId], -1, res: m.ChosenRessource);
                case RequestCompleteChooseFactionMessage m:
                    return MasterAction.MasterAppropriateAction(move.state, game, game.Players[m.PlayerId], -1, fact: m.FactionType);
                case RequestCompleteChooseBooleanMessage m:
                    // Boolean answers also take the loca string and value noted for the Optional
                    // at record time.
                    return MasterAction.MasterAppropriateAction(move.state, game, game.Players[m.PlayerId], -1, b: m.Boolean,
                        locaString: move.locaString, locaValue: move.locaValue);
            }
            var (player, action) = TurnAction(game, message);
            return MasterAction.MasterAppropriateAction(move.state, game, player, -1, act: action);
        }

        private static (Player, TXMActionBase) TurnAction(Game game, object message)
        {
            switch (message)
            {
                case RequestPassMessage m:
                    return (game.Players[m.PlayerId], new PassAction());
                case RequestTerraformMessage m:
                    return (game.Players[m.PlayerId], game.Players[m.PlayerId].TerraformAction);
                case RequestUpgradeShovelMessage m:
                    return (game.Players[m.PlayerId], game.Players[m.PlayerId].UpgradeShovelAction);
                case RequestUpgradeShipMessage m:
                    var p = game.Players[m.PlayerId];
                    // The boat upgrade is picked by the current boat level minus the minimum, read
                    // before the upgrade is applied.
                    return (p, p.UpgradeBoatActions[p.CurrentBoat - p.MinBoat]);
                case RequestSpecialActionMessage m:
                    return (game.Players[m.PlayerId], game.Players[m.PlayerId].AdditionalActions[m.ActionIndex]);
                case RequestPowerActionMessage m:
                    return (game.Players[m.PlayerId], game.PowerActions[m.ActionIndex]);
                case RequestUpgradeBuildingMessage m:
                    var u = game.Players[m.PlayerId];
                    var upgrades = new[] { u.BuildTradeHouseAction, u.BuildTempleAction, u.BuildCastleAction, u.BuildSanctuaryAction };
                    // Single picks the one upgrade whose target building matches the message; zero
                    // or several matches throw.
                    return (u, upgrades.Single(a => ((UpgradeBuildingAction)a).ToBuilding == m.BuildingType));
                default:
                    // Any other message kind fails the test with its type name.
                    throw new NotSupportedException(message.GetType().Name);
            }
        }
    }
}
