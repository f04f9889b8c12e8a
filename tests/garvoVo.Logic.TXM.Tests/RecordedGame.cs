/*
 * Records one seeded two-seat game for replay. Play runs the game to its end while a wrapper
 * around TXMTestAI notes, for every AI callback that sent something, the index of its first
 * message in the receiver's list. NewGameLikeIt rebuilds a fresh game from the stored description
 * so those messages can be fed back in order. On each pass Play reads the current player and does
 * one of three things: ends a waiting turn, blocks an affordable power action once, or lets the AI
 * play. The Moves keys line up with Messages indices because both count the same list.
 */
using garvoVo.BaseLogic.BaseModel;
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Manager;
using garvoVo.Logic.TXM.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using State = garvoVo.Logic.TXM.AI.TXMAlphaAI.GameState;

namespace garvoVo.Logic.TXM.Tests
{
    /// <summary>
    /// A 2-player base game played on the server's path (TestGame.Create, a ServerMessageManager, TXMTestAI as mm.AI
    /// on both seats, the host loop of JOBS.md 2.1) and what its one receiver was sent.
    /// </summary>
    public class RecordedGame
    {
        public Game Game;
        public List<PlayerIdNamePic> Seats;
        public List<object> Messages;
        /// <summary>Index of each message an AI callback sent -> that callback's state and its optional's loca string and value.</summary>
        public Dictionary<int, (State state, string locaString, int locaValue)> Moves;

        /// <summary>Plays the game to its end; on the first action-phase turn where a power action is affordable the seat blocks it instead.</summary>
        public static RecordedGame Play(GameLogicController gl, int seed)
        {
            // The seed and Linear faction selection fix the setup that NewGameLikeIt later
            // rebuilds.
            var game = TestGame.Create(gl, seats: 2, ai: true, seed: seed, selectionMode: FactionSelectionMode.Linear);
            // Copies the seats in PlayerGuidsSorted order into the form Program.CreateGame takes.
            var seats = game.PlayerGuidsSorted.Select(id => game.Players[id])
                .Select(p => new PlayerIdNamePic { Id = p.Id, Name = p.Name, ImageUrl = p.ImageUrl, isAI = p.IsAI }).ToList();
            var receiver = Guid.NewGuid();
            var mm = (ServerMessageManager)gl.CreateServerMessageManager(game, new List<Guid> { receiver });
            // The count is read on every call because the receiver's list exists only once
            // something has been sent; until then it counts as 0.
            var ai = new StateNotingAI(() => mm.SentMessages.TryGetValue(receiver, out var sent) ? sent.Count : 0);
            mm.AI = ai;
            bool blocked = false;

            gl.StartGame(game, mm);
            while (!game.MetaGameInfos.GameEnded)
            {
                var player = game.Players[game.GetCurrentPlayer()];
                // The first power action that is not exhausted and whose preconditions all hold
                // for the current player, or -1 if none does.
                int block = game.PowerActions.FindIndex(a => !a.Exhausted
                    && a.Preconditions.All(pre => PreconditionController.EvaluatePrecondition(pre, game, player, true)));
                if (game.RoundDescription.WaitingForEndTurn)
                {
                    mm.RequestEndTurn(player.Id); // the platform's broadcast of an end turn
                    gl.ServerEndTurn(game, player.Id, mm);
                }
                else if (!blocked && block >= 0)
                {
                    // blocked is set first, so at most one block happens per game. That block is
                    // the one message no AI callback sends.
                    blocked = true;
                    mm.RequestBlockPowerAction(player.Id, block);
                }
                else
                {
                    // The turn goes through the wrapper so its message index is noted.
                    ai.PlayerTurn(game, player, mm);
                }
            }
            // Messages is the receiver's own list and so holds every message that receiver got
            // during the game.
            return new RecordedGame { Game = game, Seats = seats, Messages = mm.SentMessages[receiver], Moves = ai.Moves };
        }

        /// <summary>A new game made from the same description and seed.</summary>
        public Game NewGameLikeIt(GameLogicController gl)
        {
            // The stored description is copied field by field into a new TXMAdditionalGameData
            // rather than reused.
            var stored = (TXMAdditionalGameData)Game.NetworkGameInfos.AdditionalGameData;
            return Program.CreateGame(gl, Seats, new TXMAdditionalGameData
            {
                MapName = stored.MapName,
                RandomSeed = stored.RandomSeed,
                FireAndIceExpansion = stored.FireAndIceExpansion,
                SelectionMode = stored.SelectionMode,
                KeepPassOrder = stored.KeepPassOrder,
                UseMapScores = stored.UseMapScores
            });
        }

        /// <summary>TXMTestAI, noting for each callback the index of the message it sent.</summary>
        private class StateNotingAI : ItxmAI
        {
            /// <summary>
            /// All decisions are left to this AI; the wrapper only watches the message count.
            /// </summary>
            private readonly TXMTestAI ai = new TXMTestAI();
            private readonly Func<int> sentCount;
            public readonly Dictionary<int, (State, string, int)> Moves = new Dictionary<int, (State, string, int)>();

            public StateNotingAI(Func<int> sentCount) { this.sentCount = sentCount; }

            /// <summary>
            /// Reads the count before and after the move. Only a callback that sent at least one
            /// message is noted, keyed by the index its first message got.
            /// </summary>
            private void Note(State state, Action move, string locaString = "", int locaValue = -1)
            {
                int index = sentCount();
                move();
                if (sentCount() > index)
                    Moves[index] = (state, locaString, locaValue);
            }

            public void ChooseVulcanColor(Game g, Player p, ITXMMessageManager mm) => Note(State.ChooseVulcanColor, () => ai.ChooseVulcanColor(g, p, mm));
            public void PlaceHouseFreely(Game g, Player p, ITXMMessageManager mm) => Note(State.PlaceHouseFreely, () => ai.PlaceHouseFreely(g, p, mm));
            public void ExchangeScroll(Game g, Player p, ITXMMessageManager mm) => Note(State.ExchangeScroll, () => ai.ExchangeScroll(g, p, mm));
            public void ChoseMiracle(Game g, Player p, ITXMMessageManager mm) => Note(State.ChoseMiracle, () => ai.ChoseMiracle(g, p, mm));
            public void PlayerTurn(Game g, Player p, ITXMMessageManager mm) => Note(State.PlayerTurn, () => ai.PlayerTurn(g, p, mm));
            public void ChoseBuildingToUpgrade(BuildingType from, BuildingType to, Game g, Player p, ITXMMessageManager mm) => Note(State.ChoseBuildingToUpgrade, () => ai.ChoseBuildingToUpgrade(from, to, g, p, mm));
            /// <summary>
            /// Optional alone passes its loca string and value through, which the replay needs to
            /// number boolean answers.
            /// </summary>
            public void Optional(string locaString, int locaValue, Game g, Player p, ITXMMessageManager mm) => Note(State.Optional, () => ai.Optional(locaString, locaValue, g, p, mm), locaString, locaValue);
            public void PlacePriestForCult(Game g, Player p, ITXMMessageManager mm) => Note(State.PlacePriestForCult, () => ai.PlacePriestForCult(g, p, mm));
            public void SpendPriestForCult(Game g, Player p, ITXMMessageManager mm) => Note(State.SpendPriestForCult, () => ai.SpendPriestForCult(g, p, mm));
            public void PlaceBridge(Game g, Player p, ITXMMessageManager mm) => Note(State.PlaceBridge, () => ai.PlaceBridge(g, p, mm));
            public void ChooseTerraformField(Game g, Player p, ITXMMessageManager mm, bool endOfRound) => Note(State.ChooseTerraformField, () => ai.ChooseTerraformField(g, p, mm, endOfRound));
            public void ChooseTerraformColor(Game g, Player p, ITXMMessageManager mm, int fieldid, int freeshovels, bool endOfRound) => Note(State.ChooseTerraformColor, () => ai.ChooseTerraformColor(g, p, mm, fieldid, freeshovels, endOfRound));
            public void EarnChosenCult(Game g, Player p, ITXMMessageManager mm, int amount) => Note(State.EarnChosenCult, () => ai.EarnChosenCult(g, p, mm, amount));
            public void ChooseNewPlacementSpecialAbility(Game g, Player p, ITXMMessageManager mm) => Note(State.ChooseNewPlacementSpecialAbility, () => ai.ChooseNewPlacementSpecialAbility(g, p, mm));
            public void ChooseNewHomeColor(Game g, Player p, ITXMMessageManager mm) => Note(State.ChooseNewHomeColor, () => ai.ChooseNewHomeColor(g, p, mm));
            public void ChoseCityBonus(Game g, Player p, ITXMMessageManager mm) => Note(State.ChoseCityBonus, () => ai.ChoseCityBonus(g, p, mm));
            public void ChooseFaction(Game g, Player p, ITXMMessageManager mm) => Note(State.ChooseFaction, () => ai.ChooseFaction(g, p, mm));
            public void Teleport(Game g, Player p, ITXMMessageManager mm) => Note(State.Teleport, () => ai.Teleport(g, p, mm));
            /// <summary>
            /// GameEnded sends nothing, so it is forwarded without being noted.
            /// </summary>
            public void GameEnded() => ai.GameEnded();
            public void MermaidCityConnection(Game g, Player p, ITXMMessageManager mm) => Note(State.MermaidCityConnection, () => ai.MermaidCityConnection(g, p, mm));
            public void PayChosenCult(Game g, Player p, ITXMMessageManager mm) => Note(State.PayChosenCult, () => ai.PayChosenCult(g, p, mm));
            public void RiverwalkerPlaceHouse(Game g, Player p, ITXMMessageManager mm) => Note(State.RiverwalkerPlaceHouse, () => ai.RiverwalkerPlaceHouse(g, p, mm));
        }
    }
}
