/*
 * Runs the queue of game actions for a turn. CheckAndExecuteAction checks an action's
 * preconditions, takes its payment and score cost, then switches on its type to an Execute method.
 * Immediate actions apply their effect and call DoFollowupAction. That method pushes the action's
 * follow-ups and the player's type triggers onto the front of RoundDescription.EnqueuedActions,
 * pops the first entry and passes it back to CheckAndExecuteAction, so the two methods recurse
 * until the queue is empty. Interactive actions store themselves in ActionToComplete with a
 * ReplyType, prompt through the message manager and return, which pauses the chain until a reply
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Controller
{
    public static partial class ActionController
    {
        /// <summary>
        /// Queues what should run after an action and then runs the next queued entry, or ends or
        /// holds the turn when nothing is left. With docurrentfollowup false, the action's own
        /// FollowUpActions are skipped, but the player's ActionTypeTriggers for its type are still
        /// queued.
        /// </summary>
        public static void DoFollowupAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager, bool docurrentfollowup = true)
        {
            // Once the game has ended no further action is dequeued, so any entries still in
            // EnqueuedActions are left unprocessed.
            if (game.MetaGameInfos.GameEnded) return;

            //do current followup actions
            if (docurrentfollowup && action.FollowUpActions != null && action.FollowUpActions.Count > 0)
            {
                // Each follow-up is inserted at index 0, so a list A, B, C ends up queued as C, B,
                // A and the last listed follow-up runs first.
                for (var i = 0; i < action.FollowUpActions.Count; i++)
                {
                    var a = action.FollowUpActions[i];
                    // A Terraform follow-up is only accepted for Halflings; any other faction
                    // reaching this branch throws.
                    if (a.Type == ActionType.Terraform)
                    {
                        //special case: halflings get no followup action if its about placing houses, and they are blocked.
                        if (activeplayer.Faction != FactionType.Halflings)
                            throw new Exception("Non-halfling getting free follow up terraform?");
                        // If no open field is in range, the follow-up is queued only when every
                        // precondition of the player's PlaceHouseAction passes. Otherwise it is
                        // dropped, so the player is not left holding a terraform they cannot
                        // follow with a house.
                        if (!MapController.AnyOpenFieldsInRange(game, activeplayer, true))
                        {
                            var placehouseaction = (PlaceHouseAction) activeplayer.BuildHouseAction;
                            var ok = true;
                            // Stops at the first failing precondition; an empty precondition list
                            // leaves ok true.
                            for (var j = 0; j < placehouseaction.Preconditions.Count; j++)
                            {
                                if (!PreconditionController.EvaluatePrecondition(placehouseaction.Preconditions[j], game,
                                    activeplayer, true))
                                {
                                    ok = false;
                                    break;
                                }
                            }
                            if (ok)
                            {
                                game.RoundDescription.EnqueuedActions.Insert(0, a);
                            }
                        }
                        else
                        {
                            game.RoundDescription.EnqueuedActions.Insert(0, a);
                        }
                    }
                    else if (game.RoundDescription.EnqueuedActions.Count > 0 && game.RoundDescription.EnqueuedActions[0].Type == ActionType.ChoseCityBonus && a.Type != ActionType.EarnRessourcePerOpponent)
                    {
                        // While a ChoseCityBonus action sits at the head of the queue, the
                        // follow-up goes behind it so the city bonus is chosen first.
                        // EarnRessourcePerOpponent follow-ups are the exception and still jump to
                        // the front.
                        game.RoundDescription.EnqueuedActions.Insert(1, a);
                    }
                    else
                    {
                        game.RoundDescription.EnqueuedActions.Insert(0, a);
                    }
                }
            }

            //do action type followup actions
            var actiontype = action.FollowUpTriggerType;
            // FollowUpTriggerType overrides the action's own type for trigger lookup; Invalid
            // means no override, so the action's Type is used.
            if (actiontype == ActionType.Invalid)
                actiontype = action.Type;
            if (activeplayer.ActionTypeTriggers.ContainsKey(actiontype))
            {
                // Triggers are inserted after the follow-ups above, also at index 0, so they run
                // before those follow-ups and in reverse of their list order.
                for (var i = 0; i < activeplayer.ActionTypeTriggers[actiontype].Count; i++)
                {
                    var a = activeplayer.ActionTypeTriggers[actiontype][i];
                    game.RoundDescription.EnqueuedActions.Insert(0, a);
                }
            }

            //in case of teleport for nomads
            if (actiontype == ActionType.Teleport)
            {
                // A Teleport additionally fires the player's Terraform triggers, so those triggers
                // apply whether the player terraformed or teleported. These are pushed last, so
                // they run before the Teleport triggers.
                actiontype = ActionType.Terraform;
                if (activeplayer.ActionTypeTriggers.ContainsKey(actiontype))
                {
                    for (var i = 0; i < activeplayer.ActionTypeTriggers[actiontype].Count; i++)
                    {
                        var a = activeplayer.ActionTypeTriggers[actiontype][i];
                        game.RoundDescription.EnqueuedActions.Insert(0, a);
                    }
                }
            }


            //do the next action
            if (game.RoundDescription.EnqueuedActions.Count > 0)
            {
                // ActionToComplete is reset only when there is no network info or its Version is
                // above 30, so older network games keep the previous pending action during the
                // next dispatch.
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 30)
                    game.RoundDescription.ActionToComplete = null;
                // Dequeue before executing, because the executed action may push new entries at
                // index 0 that must not be removed here.
                var newaction = game.RoundDescription.EnqueuedActions.First();
                game.RoundDescription.EnqueuedActions.RemoveAt(0);
                // Recursion: most Execute methods call DoFollowupAction again. The chain unwinds
                // once the queue empties or an interactive action stops to wait for a reply.
                CheckAndExecuteAction(newaction, game, activeplayer, messageManager);
            }
            else
            {
                //no more enqueued actions
                if (game.GamePhase != GamePhases.End)
                {
                    // Because && binds tighter than ||, this reads ((not a pending Mermaid
                    // connection) and (AI or copied game)) or (phase is not Action). Outside the
                    // Action phase the turn always ends here; in it, a human player in a live game
                    // is never auto-ended.
                    if ((!game.RoundDescription.DontEnd || activeplayer.Faction != FactionType.Mermaids) && (activeplayer.IsAI || game.Copy) || game.GamePhase != GamePhases.Action)
                        GameLogicController.EndAction(game, activeplayer.Id, messageManager);
                    else
                    {
                        // Reached in the Action phase for a human in a live game, or for a Mermaid
                        // player with DontEnd set.
                        if (!game.RoundDescription.DontEnd || activeplayer.Faction != FactionType.Mermaids)
                        {
                            //cant press end automatically, so wait for explicit NextPhase cmd
                            game.RoundDescription.WaitingForEndTurn = true;
                            // The UI is told the action is over, and the turn stays open until the
                            // player ends it.
                            messageManager.DisplayActionEnded(activeplayer.Id);
                        }
                        else
                        {
                            //this is to handle the mermaid scenario where only a connection-building action is left over, if no connections could be build
                            game.RoundDescription.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one action: preconditions, then extra and listed payment, then score cost, then the
        /// type-specific Execute method. Payment happens before dispatch, so an action that only
        /// waits for a reply has already been paid for.
        /// </summary>
        public static void CheckAndExecuteAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            //check preconditions
            if (action.Preconditions != null && action.Preconditions.Count > 0 && !PreconditionController.CheckAllPreconditions(action, game, activeplayer))
            {
                // A failed precondition skips the action without charging anything. A fresh
                // OptionalAction is passed with docurrentfollowup false, so the failed action's
                // follow-ups are not queued while the rest of the queue continues.
                DoFollowupAction(new OptionalAction(), game, activeplayer, messageManager, false);
                return;
            }

            //check payment
            if (action.PaymentDict != null && action.PaymentDict.Count > 0)
            {
                // ExecutePayment throws if the cost cannot be met even with power, which aborts
                // the action before its effect.
                ExecutePayment(action.PaymentDict, game, activeplayer, messageManager);
            }

            //check score cost
            if (action.ScoreCost > 0)
            {
                // Score cost is deducted without a lower bound, so Score can go below zero.
                activeplayer.Score -= action.ScoreCost;
                messageManager.DisplayPayedScore(activeplayer.Id, action.ScoreCost);
            }

            // Each case hands the same arguments to its Execute method. Those methods decide
            // whether to continue the chain via DoFollowupAction or stop for player input.
            switch (action.Type)
            {
                case ActionType.AddPlacementSpecialAbility:
                    ExecuteAddPlacementSpecialAbilityAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.ChangeColor:
                    ExecuteChangeColorAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.ChoseCityBonus:
                    ExecuteChoseCityBonusAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.DoubleAction:
                    ExecuteDoubleActionAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnNewManaToken:
                    ExecuteEarnNewManaTokenAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnRessourcePerOpponent:
                    ExecuteEarnRessourcePerOpponentAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.MiracleTradehouseSpecial:
                    ExecuteMiracleTradehouseSpecialAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.Syphon:
                    ExecuteSyphonAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.Teleport:
                    ExecuteTeleportAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.SetVulcanColor:
                    ExecuteSetVulcanColorAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.ChangeActivePlayer:
                    ExecuteChangeActivePlayerAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.PlaceHouseFreely:
                    ExecutePlaceHouseFreelyAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.ExchangeRoundScroll:
                    ExecuteExchangeRoundScrollAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.AddCoinToUnusedScrolls:
                    ExecuteAddCoinToUnusedScrollsAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.ChoseMiracle:
                    ExecuteChoseMiracleAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnRessource:
                    ExecuteEarnRessourceAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.ChangeCityCost:
                    ExecuteChangeCityCostAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.AddPlayerAction:
                    ExecuteAddPlayerActionAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.AddIncomeAction:
                    ExecuteAddIncomeActionAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.AddActionTypeTriggerAction:
                    ExecuteAddActionTypeTriggerAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.AddSpecialAbility:
                    ExecuteAddSpecialAbilityAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.UpgradeBoat:
                    ExecuteUpgradeBoatAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.UpgradeShovel:
                    ExecuteUpgradeShovelAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.UpgradeBuilding:
                    ExecuteUpgradeBuildingAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnNeighboringMana:
                    ExecuteEarnNeighboringManaAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.Optional:
                    ExecuteOptionalAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.SpendPriestForCult:
                    ExecuteSpendPriestForCultAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.PlacePriestForCult:
                    ExecutePlacePriestForCultAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.PlaceBridge:
                    ExecutePlaceBridgeAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.Pass:
                    ExecutePassAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.Terraform:
                    ExecuteTerraformAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.TerraformToColor:
                    ExecuteTerraformToColorAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.PlaceHouse:
                    ExecutePlaceHouseAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnScorePerRessource:
                    ExecuteEarnScorePerRessourceAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.CleanupRoundAction:
                    ExecuteCleanupRoundAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnRessourcePerRessource:
                    ExecuteEarnRessourcePerRessourceAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnScore:
                    ExecuteEarnScoreAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnScorePerShovel:
                    ExecuteEarnScorePerShovelAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnManaPerShovel:
                    ExecuteEarnManaPerShovelAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.ScoreForRessource:
                    ExecuteScoreForRessourceAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.IncreaseTeleportRange:
                    ExecuteIncreaseTeleportRangeAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.ChangeTeleportCost:
                    ExecuteChangeTeleportCostAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnChosenCult:
                    ExecuteEarnChosenCultAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.ChoseFaction:
                    ExecuteChoseFactionAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.AddShipBonus:
                    ExecuteAddShipBonusAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnCoinPerPlacedPriest:
                    ExecuteEarnCoinPerPlacedPriestAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EarnScorePerShipLevel:
                    ExecuteEarnScorePerShipLevelAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.MermaidCityConnection:
                    ExecuteMermaidCityConnectionAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.NextUpgradeBoat:
                    ExecuteNextUpgradeBoatAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.PayChosenCult:
                    ExecutePayChosenCultAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.SpendOrBurnPower:
                    ExecuteSpendOrBurnPowerAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.RiverwalkerPlaceHouse:
                    ExecuteRiverwalkerPlaceHouseAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.EndTurn:
                    ExecuteEndTurnAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.PlayerTurn:
                    ExecutePlayerTurnAction(action, game, activeplayer, messageManager);
                    break;
                case ActionType.UpdateMap:
                    ExecuteUpdateMapAction(action, game, activeplayer, messageManager);
                    break;
                default:
                    // Any ActionType not listed here throws, so a new action type needs a case
                    // added.
                    throw new Exception("Execute action of type " + action.Type + " not implemented.");
            }
        }

        /// <summary>
        /// Recomputes which map fields are open to the active player, then continues the queue.
        /// </summary>
        private static void ExecuteUpdateMapAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            MapController.SetOpenFieldsInRange(game, activeplayer, false);

            DoFollowupAction(action, game, activeplayer, messageManager);
        }

        /// <summary>
        /// Hands the turn to the player identified by the action's Id, but only once no other
        /// actions are pending.
        /// </summary>
        private static void ExecutePlayerTurnAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            var a = (PlayerTurnAction) action;

            //to avoid issues when for example a player refreshes a cult track,
            //which switches active player out of order. this causes the order
            //to be interrupted by the enqueued action
            if (game.RoundDescription.EnqueuedActions.Count > 0)
            {
                // Re-appending at the back lets every action already queued, such as a cult-track
                // refresh that switches the active player, finish first. The PlayerTurnAction then
                // runs again after them.
                game.RoundDescription.EnqueuedActions.Add(action);
                DoFollowupAction(action, game, activeplayer, messageManager);
            }
            else
            {
                // With nothing pending, the round state is reset before the new turn starts; the
                // chain stops here without calling DoFollowupAction.
                game.RoundDescription.Clear();

                game.RoundDescription.ActionHappened = true;
                // ActionHappened is set after Clear so the flag survives the reset.
                messageManager.InteractionPlayerTurn(a.Id, false, false, true);
            }
        }

        /// <summary>
        /// Decides whether ending the turn continues automatically or waits for the player.
        /// </summary>
        private static void ExecuteEndTurnAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            var a = (EndTurnAction) action;

            // When the next queued action switches the active player back to this same player, the
            // end-of-turn wait is skipped and the queue simply continues.
            if (a.CheckChangedPlayer && game.RoundDescription.EnqueuedActions.Count > 0 && game.RoundDescription.EnqueuedActions[0].Type == ActionType.ChangeActivePlayer && ((ChangeActivePlayerAction)game.RoundDescription.EnqueuedActions[0]).NewPlayerId == activeplayer.Id)
            {
                DoFollowupAction(action, game, activeplayer, messageManager);
                return;
            }

            // With CheckActionHappened set and nothing done yet this turn, the queue continues
            // instead of waiting for an end command.
            if (a.CheckActionHappened && !game.RoundDescription.ActionHappened)
            {
                DoFollowupAction(action, game, activeplayer, messageManager);
            }
            else if (game.RoundDescription.DontEnd || !activeplayer.IsAI && !game.Copy)
            {
                //cant press end automatically, so wait for explicit NextPhase cmd
                game.RoundDescription.WaitingForEndTurn = true;
                // Chosen when DontEnd is set, or when a human plays a live game, because && binds
                // before || in the condition above.
                messageManager.DisplayActionEnded(activeplayer.Id);
            }
            else
            {
                // AI players and copied games continue straight on without waiting.
                DoFollowupAction(action, game, activeplayer, messageManager);
            }
        }

        /// <summary>
        /// Interactive: records the player, expects an integer reply and stores this action as
        /// pending. No DoFollowupAction call is made, so the queue pauses until that reply is
        /// handled.
        /// </summary>
        private static void ExecuteRiverwalkerPlaceHouseAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.IntegerReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionRiverwalkerPlaceHouse(activeplayer.Id);
        }

        /// <summary>
        /// Charges a player for an action: first any AdditionalActionCostAsArray surcharge, then
        /// the listed costs in costdir. The message manager is sent one combined per-resource
        /// total.
        /// </summary>
        public static void ExecutePayment(Dictionary<RessourceType, int> costdir, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            // The affordability check passes true, which by the error text allows power to cover
            // shortfalls.
            if (!PreconditionController.CheckRessourceAndPowerCosts(game, activeplayer, costdir, true))
                throw new Exception("Cant afford this action, even with power");

            var costs = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            //add cost
            for (int i = 0; i < (int)RessourceType.NUM_RESOURCE_TYPES; i++)
            {
                // Surcharges are indexed by RessourceType; zero entries are skipped.
                var cost = game.RoundDescription.AdditionalActionCostAsArray[i];
                if (cost != 0)
                {
                    // A ManaPool3 charge moves that amount of mana from pool 3 back to pool 1
                    // rather than removing it.
                    if (i == (int)RessourceType.ManaPool3)
                    {
                        activeplayer.Ressources[(int)RessourceType.ManaPool1] += cost;
                        activeplayer.Ressources[(int)RessourceType.ManaPool3] -= cost;
                        costs[i] = cost;
                    }
                    else if (i == (int)RessourceType.ManaPool2)
                    {
                        // A ManaPool2 charge removes the full amount from pool 2 but returns only
                        // half to pool 1, using integer division: 4 gives 2 and 3 gives 1. The
                        // reported cost is still the full amount.
                        activeplayer.Ressources[(int)RessourceType.ManaPool2] -= cost;
                        activeplayer.Ressources[(int)RessourceType.ManaPool1] += cost/2;
                        costs[i] = cost;
                    }
                    else
                    {
                        activeplayer.Ressources[i] -= cost;
                        costs[i] = cost;
                        // Only the plain-resource branch checks for a negative balance; the mana
                        // branches do not.
                        if (activeplayer.Ressources[i] < 0)
                            throw new Exception("Cant have negative ressources");
                    }
                }
            }

            //do normal payment
            foreach (var cost in costdir)
            {
                // Each listed cost is clamped to what the player holds. Example: a 5 Coin cost
                // with 3 Coin on hand takes 3 and reports 3.
                var amount = cost.Value;

                if (cost.Key == RessourceType.ManaPool3)
                {
                    // As with the surcharge, ManaPool3 mana is moved to pool 1, not removed, after
                    // clamping to pool 3's contents.
                    if (activeplayer.Ressources[(int)cost.Key] < amount)
                        amount = activeplayer.Ressources[(int)cost.Key];
                    activeplayer.Ressources[(int)RessourceType.ManaPool1] += amount;
                    activeplayer.Ressources[(int)RessourceType.ManaPool3] -= amount;
                }
                else if (cost.Key != RessourceType.Houses && cost.Key != RessourceType.Tradehouses && cost.Key != RessourceType.Temples)
                {
                    // Paying priests also credits PriestsLeft by up to the number of priests held,
                    // before the priests themselves are deducted below.
                    if (cost.Key == RessourceType.Priest) //giving priests as a convenient way for axiron to return priests to inventory
                        activeplayer.Ressources[(int) RessourceType.PriestsLeft] += Math.Min(cost.Value, activeplayer.Ressources[(int) RessourceType.Priest]);

                    // Clamping here means the balance cannot drop below zero through this step
                    // when it started non-negative.
                    if (activeplayer.Ressources[(int)cost.Key] < amount)
                        amount = activeplayer.Ressources[(int)cost.Key];

                    activeplayer.Ressources[(int)cost.Key] -= amount;

                    if (activeplayer.Ressources[(int)cost.Key] < 0)
                        throw new Exception("Cant have negative ressources");
                }
                else
                    continue;
                // Houses, Tradehouses and Temples are skipped by the continue above, so they are
                // neither deducted nor reported.
                costs[(int)cost.Key] += amount;
            }
            // The surcharge is cleared after use, so it applies to one payment only.
            Array.Clear(game.RoundDescription.AdditionalActionCostAsArray, 0, (int)RessourceType.NUM_RESOURCE_TYPES);

            // Reports surcharge and listed costs together; ManaPool3 amounts appear even though
            // the mana only moved between pools.
            messageManager.DisplayPayedRessources(activeplayer.Id, costs);
        }


        /// <summary>
        /// Interactive: asks for a yes/no decision, prompting with the action's Amount, and waits
        /// for a BoolReply without continuing the queue.
        /// </summary>
        private static void ExecuteSpendOrBurnPowerAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            var a = (SpendOrBurnPowerAction)action;

            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.BoolReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionOptional(activeplayer.Id, "Optional_SpendOrBurnPower", a.Amount);
        }

        /// <summary>
        /// Interactive: stores the action and waits for a RessourceReply naming the cult; the queue
        /// does not continue here.
        /// </summary>
        private static void ExecutePayChosenCultAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.RessourceReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionPayChosenCult(activeplayer.Id);
        }

        /// <summary>
        /// Queues the player's next boat upgrade for free, ahead of everything else, then continues
        /// with this action's follow-ups.
        /// </summary>
        private static void ExecuteNextUpgradeBoatAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            // UpgradeBoatActions is indexed from MinBoat. Example: CurrentBoat 2 with MinBoat 1
            // selects index 1, the upgrade out of level 2.
            var upgradeboat = TXMActionBase.CopyAction(activeplayer.UpgradeBoatActions[activeplayer.CurrentBoat - activeplayer.MinBoat]);
            upgradeboat.Preconditions.Clear();
            upgradeboat.PaymentDict.Clear();
            // Inserted before DoFollowupAction pushes its own entries, so the upgrade runs after
            // this action's follow-ups and triggers.
            game.RoundDescription.EnqueuedActions.Insert(0, upgradeboat);
            DoFollowupAction(action, game, activeplayer, messageManager);
        }

        /// <summary>
        /// Interactive: starts the Mermaid connection-building step and waits for an integer reply.
        /// </summary>
        private static void ExecuteMermaidCityConnectionAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            //dont do followups before finishing the building of connections
            game.RoundDescription.DontEnd = true;
            // DontEnd set above makes DoFollowupAction and ExecuteEndTurnAction hold the turn open
            // instead of ending it.
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.IntegerReply;
            game.RoundDescription.ActionToComplete = action;
            //dont set ActionHappened
            messageManager.InteractionMermaidCityConnectionAction(activeplayer.Id);
        }

        /// <summary>
        /// Awards Amount points per current boat level.
        /// </summary>
        private static void ExecuteEarnScorePerShipLevelAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            var a = (EarnScorePerShipLevelAction)action;
            // Example: CurrentBoat 3 and Amount 2 add 6 points; boat level 0 adds nothing.
            activeplayer.Score += activeplayer.CurrentBoat*a.Amount;
            // The score message is sent only for a non-zero boat level and is always attributed to
            // IncomeSource.Scroll.
            if (activeplayer.CurrentBoat > 0)
                messageManager.DisplayEarnScore(activeplayer.Id, activeplayer.CurrentBoat*a.Amount, IncomeSource.Scroll);
            DoFollowupAction(action, game, activeplayer, messageManager);
        }

        /// <summary>
        /// Pays Amount coins for every priest slot the player owns across the Air, Earth, Fire and
        /// Water tracks.
        /// </summary>
        private static void ExecuteEarnCoinPerPlacedPriestAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            var a = (EarnCoinPerPlacedPriestAction)action;
            // Counts slots whose Owner matches the player's Id; each track is scanned in full.
            var num = 0;
            for (int i = 0; i < game.AirPriestSlots.Count; i++)
            {
                if (game.AirPriestSlots[i].Owner == activeplayer.Id)
                    num++;
            }
            for (int i = 0; i < game.EarthPriestSlots.Count; i++)
            {
                if (game.EarthPriestSlots[i].Owner == activeplayer.Id)
                    num++;
            }
            for (int i = 0; i < game.FirePriestSlots.Count; i++)
            {
                if (game.FirePriestSlots[i].Owner == activeplayer.Id)
                    num++;
            }
            for (int i = 0; i < game.WaterPriestSlots.Count; i++)
            {
                if (game.WaterPriestSlots[i].Owner == activeplayer.Id)
                    num++;
            }
            // Example: 3 owned slots with Amount 2 give 6 coins.
            activeplayer.Ressources[(int)RessourceType.Coin] += a.Amount*num;
            // No earnings message is sent when no slots are owned; the coin total is unchanged in
            // that case.
            if (num > 0)
                messageManager.DisplayRessourceEarned(activeplayer.Id, new Dictionary<RessourceType, int> { { RessourceType.Coin, a.Amount * num } }, a.IncomeSource);
            DoFollowupAction(action, game, activeplayer, messageManager);
        }

        /// <summary>
        /// Fakirs get extra teleport range instead of a boat level. Other factions below MaxBoat
        /// get a free boat upgrade queued, and factions at MaxBoat get nothing.
        /// </summary>
        private static void ExecuteAddShipBonusAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            var a = (AddShipBonusAction)action;

            if (activeplayer.Faction == FactionType.Fakirs)
            {
                activeplayer.TeleportRange += a.Amount;
                // Open fields depend on teleport range, so they are recomputed at once after the
                // range changes.
                MapController.SetOpenFieldsInRange(game, activeplayer, false);
                messageManager.DisplayNewTeleportRange(activeplayer.Id, activeplayer.TeleportRange);
            }
            else if (activeplayer.CurrentBoat != activeplayer.MaxBoat)
            {
                // Index is CurrentBoat minus MinBoat, as in ExecuteNextUpgradeBoatAction. Payment
                // and preconditions are replaced with empty collections, so the queued upgrade is
                // free and cannot fail its checks.
                var upgradeboat = TXMActionBase.CopyAction(activeplayer.UpgradeBoatActions[activeplayer.CurrentBoat - activeplayer.MinBoat]);
                upgradeboat.PaymentDict = new Dictionary<RessourceType, int>();
                upgradeboat.Preconditions = new List<PreconditionBase>();
                // Queued at the front before DoFollowupAction adds this action's follow-ups and
                // triggers ahead of it.
                game.RoundDescription.EnqueuedActions.Insert(0, upgradeboat);
            }
            // Runs for every faction, including Fakirs and players already at MaxBoat.
            DoFollowupAction(action, game, activeplayer, messageManager);
        }

        /// <summary>
        /// Interactive: stores the action and waits for a FactionReply; the queue pauses until the
        /// faction is chosen.
        /// </summary>
        private static void ExecuteChoseFactionAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.FactionReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionChooseFaction(activeplayer.Id);
        }
    }
}
