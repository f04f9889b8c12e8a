using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Manager;
using garvoVo.Logic.TXM.Messages.Signals;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Map;
using System;
using System.Collections.Generic;
using System.Linq;

namespace garvoVo.Logic.TXM.Tests
{
    /// <summary>
    /// Drives a game the way the platform drives its human seats: each signal goes through
    /// CreateServerEndTurnTypeSwitch, each end of turn through ServerEndTurn.
    /// </summary>
    public sealed class SignalDriver
    {
        public GameLogicController Gl { get; } = new GameLogicController();
        public Game Game { get; }
        public ServerMessageManager Mm { get; }

        public SignalDriver(Game game)
        {
            Game = game;
            // The cast gives the tests access to SentMessages and to the AI slot; the manager is
            // built for the seats in their sorted order.
            Mm = (ServerMessageManager)Gl.CreateServerMessageManager(game, game.PlayerGuidsSorted.ToList());
        }

        public static SignalDriver Create(int seats = 2, int seed = 1, FactionSelectionMode selectionMode = FactionSelectionMode.Random, bool fireAndIce = false)
        {
            return new SignalDriver(TestGame.Create(new GameLogicController(), seats: seats, seed: seed, selectionMode: selectionMode, fireAndIce: fireAndIce));
        }

        public Guid Id => Game.Id;

        public Guid Current => Game.GetCurrentPlayer();

        public Player CurrentPlayer => Game.Players[Current];

        public Player Seat(int index) => Game.Players[Game.PlayerGuidsSorted[index]];

        /// <summary>What the platform forwards to the clients (every seat gets the same), in order.</summary>
        public List<object> Sent => Mm.SentMessages.TryGetValue(Game.PlayerGuidsSorted[0], out var sent) ? sent : new List<object>();

        /// <summary>Forgets what was sent so far, so that a test sees only the messages of the job under test.</summary>
        public void ForgetSent() => Mm.SentMessages.Clear();

        public void Start() => Gl.StartGame(Game, Mm);

        /// <summary>
        /// Each signal goes through a fresh type switch bound to the given seat, so sending as a
        /// seat whose turn it is not reaches the game's own seat check.
        /// </summary>
        public void Send(Guid player, object signal) => Gl.CreateServerEndTurnTypeSwitch(Game, player, Mm).Switch(signal);

        /// <summary>
        /// Current is read again on every call, so after an end of turn the next signal goes out
        /// for the next seat.
        /// </summary>
        public void Send(object signal) => Send(Current, signal);

        public void EndTurn(Guid player) => Gl.ServerEndTurn(Game, player, Mm);

        public void EndTurn() => EndTurn(Current);

        /// <summary>
        /// Volcano, Ice and Colorless homefields have no fields of their own on a fresh map; the
        /// game keeps the colour chosen for each, and the first houses are looked for on fields of
        /// that colour.
        /// </summary>
        private FieldColor HomeColor(Player player)
        {
            switch (player.Homefield)
            {
                case FieldColor.Volcano: return Game.ColorToVolcano;
                case FieldColor.Ice: return Game.ColorToIce;
                case FieldColor.Colorless: return Game.ColorToColorless;
                default: return player.Homefield;
            }
        }

        /// <summary>
        /// A scroll with an empty owner is free; First throws when no scroll is free.
        /// </summary>
        public int FreeScroll => Game.RoundScrolls.First(s => s.CurrentOwner == Guid.Empty).Id;

        /// <summary>
        /// Answers the choices up to the first seat's first turn as a seat would: the first houses on the first free
        /// fields of its colour, the first miracle, the first free scroll, no to an offer; ends each turn.
        /// </summary>
        public void FinishSetup()
        {
            // Runs until the action phase is reached with neither a choice nor an end of turn
            // pending, whichever order the setup asks them in.
            while (Game.GamePhase != GamePhases.Action || Game.RoundDescription.WaitingForEndTurn || Game.RoundDescription.ActionToComplete != null)
            {
                var pending = Game.RoundDescription.ActionToComplete;
                if (Game.RoundDescription.WaitingForEndTurn)
                {
                    EndTurn();
                }
                else if (pending.Type == ActionType.PlaceHouseFreely)
                {
                    var color = HomeColor(CurrentPlayer);
                    Send(new RequestCompleteChooseIntegerSignal(Game.Map.FieldsAsList.First(f => f.Owner == Guid.Empty && f.Color == color).Id, Id));
                }
                else if (pending.Type == ActionType.ChoseMiracle)
                {
                    Send(new RequestCompleteChooseIntegerSignal(Game.AllMiracles.Keys.First(), Id));
                }
                else if (pending.Type == ActionType.ExchangeRoundScroll)
                {
                    Send(new RequestCompleteChooseIntegerSignal(FreeScroll, Id));
                }
                else
                {
                    // Any other pending choice is taken to be a yes/no offer and declined.
                    Send(new RequestCompleteChooseBooleanSignal(false, Id));
                }
            }
        }

        /// <summary>The current seat passes, takes the first free scroll (not in the last round) and ends its turn.</summary>
        public void Pass()
        {
            Send(new RequestPassSignal(Id));
            // The scroll exchange is answered only when the pass leads to one.
            if (Game.RoundDescription.ActionToComplete?.Type == ActionType.ExchangeRoundScroll)
            {
                Send(new RequestCompleteChooseIntegerSignal(FreeScroll, Id));
            }
            EndTurn();
        }

        /// <summary>Every seat passes, so that the round ends.</summary>
        public void PassRound()
        {
            var round = Game.RoundIndex;
            // The end check stops the loop after the last round, where the round index may no
            // longer change.
            while (Game.RoundIndex == round && !Game.MetaGameInfos.GameEnded)
            {
                Pass();
            }
        }

        /// <summary>Lets the AI play the current seat's turn, as RunServerAI does for an action phase (RunServerAI itself takes only a TXMUctAI).</summary>
        public void RunAi() => ((ItxmAI)Mm.AI).PlayerTurn(Game, CurrentPlayer, Mm);

        /// <summary>
        /// Starts a game with Linear selection in which the seats choose the given factions in turn (and, for the
        /// factions that need one, the first free colour).
        /// </summary>
        public void ChooseFactions(params FactionType[] factions)
        {
            Start();
            foreach (var faction in factions)
            {
                Send(new RequestCompleteChooseFactionSignal(faction, Id));
                // A faction that needs a colour leaves the turn open until the colour is chosen;
                // the others already await the end of turn.
                if (!Game.RoundDescription.WaitingForEndTurn)
                {
                    Send(new RequestCompleteChooseColorSignal(FreeColor, Id));
                }
                EndTurn();
            }
        }

        /// <summary>A game whose seats choose the given factions (ChooseFactions), driven through the setup to the first seat's first turn.</summary>
        public static SignalDriver InActionPhase(int seed, params FactionType[] factions)
        {
            // The expansion is switched on when any faction comes at or after IceMaidens in the
            // enum, so this depends on that enum order.
            var d = Create(factions.Length, seed, FactionSelectionMode.Linear, factions.Any(f => f >= FactionType.IceMaidens));
            d.ChooseFactions(factions);
            d.FinishSetup();
            return d;
        }

        public static SignalDriver InActionPhase(params FactionType[] factions) => InActionPhase(1, factions);

        /// <summary>
        /// The first colour in enum order that no faction has reserved; First throws when every
        /// colour is reserved.
        /// </summary>
        private FieldColor FreeColor => Enumerable.Range(0, (int)FieldColor.NUM_FIELD_COLORS).Cast<FieldColor>().First(c => !Game.ReservedColors.Contains(c));
    }
}
