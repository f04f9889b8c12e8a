using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    public class BaseAiLogicTests
    {
        private static List<TXMActionBase> TurnActions(Game game, Player player, int[] minimumCosts = null)
        {
            // Null becomes two zeros, meaning no minimum cost, as when no exchange came before the
            // move.
            return BaseAiLogic.AllPlayerTurnActions(game, player, false, false, false, minimumCosts ?? new int[2]);
        }

        /// <summary>
        /// The first action turn of a two-player game (Alchemists and Mermaids), with the houses placed by TXMRandomAI.
        /// </summary>
        private static (Game game, Player player) FirstTurn()
        {
            // Seed 3 with two seats gives the Alchemists the first action turn, which the assert
            // below pins.
            var game = TestGame.Create(new GameLogicController(), seats: 2, ai: true, seed: 3, fireAndIce: true);
            AIMessageManager mm = AiGames.StartOnOwnManager(game, new TXMRandomAI(game));
            Assert.Equal(GamePhases.Action, game.GamePhase);
            // The first queued command is the seat whose turn comes next.
            Player player = game.Players[mm.QueuedCommands.Peek()];
            Assert.Equal(FactionType.Alchemists, player.Faction);
            return (game, player);
        }

        private static void SetRessources(Player player, int coins, int workers, int priests, int bowl1, int bowl2, int bowl3)
        {
            player.Ressources[(int)RessourceType.Coin] = coins;
            player.Ressources[(int)RessourceType.Worker] = workers;
            player.Ressources[(int)RessourceType.Priest] = priests;
            player.Ressources[(int)RessourceType.ManaPool1] = bowl1;
            player.Ressources[(int)RessourceType.ManaPool2] = bowl2;
            player.Ressources[(int)RessourceType.ManaPool3] = bowl3;
        }

        /// <summary>
        /// Throughout games of thirteen factions every turn action offered is sent, on a copy of the game, the way the AIs
        /// send it: no request or Complete* step rejects it (TXMRandomAI answers the choices it leads to from the other
        /// generators), the request reads the action the AI chose (the one it marks exhausted), and MasterAction gives each
        /// move its own code.
        /// </summary>
        [Fact]
        public void EveryTurnActionOfferedIsAcceptedAsTheOneChosen()
        {
            var kinds = new HashSet<ActionType>();
            int sent = 0;
            foreach (var (seed, seats) in new[] { (9, 3), (15, 4), (3, 2), (13, 4), (1, 2), (4, 2) })
            {
                var game = TestGame.Create(new GameLogicController(), seats: seats, ai: true, seed: seed, fireAndIce: true);
                AIMessageManager mm = AiGames.StartOnOwnManager(game, new TXMRandomAI(game));
                while (!game.MetaGameInfos.GameEnded && mm.QueuedCommands.Count > 0)
                {
                    Player player = game.Players[mm.QueuedCommands.Peek()];
                    // Only the current player's turn actions are sent. Other queued seats
                    // contribute none.
                    List<TXMActionBase> moves = player.Id == game.GetCurrentPlayer() ? TurnActions(game, player) : new List<TXMActionBase>();
                    // Distinct codes: no two offered moves may map to the same MasterAction code.
                    Assert.Equal(moves.Count, moves.Select(move => MasterAction.MasterPlayerTurn(game, player, move)).Distinct().Count());
                    for (int i = 0; i < moves.Count; i++)
                    {
                        // Each move is sent on its own copy, so the real game stays unchanged. The
                        // index i picks the same move only if the copy lists its actions in the
                        // same order.
                        var copy = new Game();
                        copy.Initialize();
                        game.ValueCopy(copy);
                        Player copyPlayer = copy.Players[player.Id];
                        TXMActionBase move = TurnActions(copy, copyPlayer)[i];
                        var ai = new TXMRandomAI(copy);
                        // A new AI and manager on the copy answer the choices the move leads to,
                        // without touching the queued game.
                        var copyMm = new AIMessageManager { Game = copy, Ai = ai };

                        BaseAiLogic.RequestAppropriatePlayerTurnAction(copy, copyPlayer, copyMm, move, ai);

                        // Only power actions and non-repeatable additional actions are marked
                        // exhausted, so only they show which action was taken.
                        if (copy.PowerActions.Contains(move) || (copyPlayer.AdditionalActions.Contains(move) && !move.Repeatable))
                        {
                            Assert.True(move.Exhausted, move.Type + " was not the action taken");
                        }
                        kinds.Add(move.Type);
                        sent++;
                    }
                    mm.RunNextQueuedCommand();
                }
                Assert.True(game.MetaGameInfos.GameEnded);
            }
            Assert.True(sent > 1000);
            Assert.Superset(new HashSet<ActionType> { ActionType.Terraform, ActionType.TerraformToColor, ActionType.UpgradeBuilding, ActionType.UpgradeBoat,
                ActionType.UpgradeShovel, ActionType.EarnRessource, ActionType.EarnChosenCult, ActionType.EarnScore, ActionType.PlacePriestForCult,
                ActionType.SpendPriestForCult, ActionType.PlaceBridge, ActionType.Pass }, kinds);
        }

        /// <summary>
        /// With no home-coloured field in reach a terraform needs its spade paid (CompleteTerraformAction): by workers, or by
        /// power three to a worker. One worker short, it is not offered.
        /// </summary>
        [Fact]
        public void ATerraformIsOfferedExactlyWhenItsSpadeCanBePaid()
        {
            var (game, player) = FirstTurn();
            // Home-coloured fields in range become lakes, so every reachable field needs a spade.
            foreach (int id in player.OpenFieldsInRange.Where(id => game.Map.FieldsAsList[id].Color == player.Homefield))
            {
                game.Map.FieldsAsList[id].Color = FieldColor.Lake;
            }
            int workers = player.ShovelWorkerCost;

            SetRessources(player, 0, workers - 1, 0, 0, 0, 0);
            Assert.DoesNotContain(player.TerraformAction, TurnActions(game, player));
            SetRessources(player, 0, workers, 0, 0, 0, 0);
            Assert.Contains(player.TerraformAction, TurnActions(game, player));
            // Three power in bowl III stands in for the missing worker.
            SetRessources(player, 0, workers - 1, 0, 0, 0, 3);
            Assert.Contains(player.TerraformAction, TurnActions(game, player));
        }

        /// <summary>
        /// RequestExchangeAction takes the payment straight from the stock, while the preconditions would burn bowl II
        /// for the missing power: without power in bowl III no power is exchanged for a coin.
        /// </summary>
        [Fact]
        public void AnExchangeIsOfferedOnlyWhenItsPaymentIsInStock()
        {
            var (game, player) = FirstTurn();
            int powerForCoin = game.ExchangeActions.FindIndex(a => a.enumerableNumber == EnumerableActions.PowerForCoin);
            // Four power in bowl II and none in bowl III. The preconditions accept this because
            // they would burn bowl II, but the request throws.
            SetRessources(player, 3, 3, 0, 0, 4, 0);

            Assert.True(PreconditionController.CheckAllPreconditions(game.ExchangeActions[powerForCoin], game, player));
            Assert.DoesNotContain(game.ExchangeActions[powerForCoin], TurnActions(game, player));
            Assert.ThrowsAny<Exception>(() => GameLogicController.RequestExchangeAction(game, player.Id, powerForCoin, new TXMDummyMessageManager()));

            // One power in bowl III is enough to exchange for a coin.
            SetRessources(player, 3, 3, 0, 0, 4, 1);
            Assert.Contains(game.ExchangeActions[powerForCoin], TurnActions(game, player));
        }

        /// <summary>
        /// After a priest was turned into the worker a move needs (minimumCosts), only moves needing that worker remain:
        /// no pass, and no worker-to-coin exchange even when it needs the one worker, which would leave TXMUctAI without a move.
        /// </summary>
        [Fact]
        public void AfterAnExchangeForAWorkerOnlyMovesNeedingItAreOffered()
        {
            var (game, player) = FirstTurn();
            SetRessources(player, 20, 2, 2, 0, 0, 0);
            Assert.Contains(TurnActions(game, player), a => a.Type == ActionType.Pass);

            // A worker floor of 2 keeps only moves that need both workers.
            List<TXMActionBase> moves = TurnActions(game, player, new[] { 2, 0 });

            Assert.NotEmpty(moves);
            Assert.DoesNotContain(moves, a => a.Type == ActionType.Pass);
            // With one worker none of those moves is offered, so each of them needed the second
            // worker.
            player.Ressources[(int)RessourceType.Worker] = 1;
            Assert.All(moves, move => Assert.DoesNotContain(move, TurnActions(game, player)));
            Assert.Contains(TurnActions(game, player), a => a.enumerableNumber == EnumerableActions.WorkerForCoin);
            // Even though WorkerForCoin needs only the one worker, a floor of 1 removes it.
            Assert.DoesNotContain(TurnActions(game, player, new[] { 1, 0 }), a => a.enumerableNumber == EnumerableActions.WorkerForCoin);
        }
    }
}
