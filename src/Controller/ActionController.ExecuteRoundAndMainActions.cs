 /*
  * Carries out a group of game actions for a static partial controller, each handler casting the
  * generic action to its concrete type and changing the Game and the active Player. Handlers that
  * finish at once report through the message manager and then call DoFollowupAction with true so
  * the chain goes on. Interactive handlers instead write CurrentPlayerID, ReplyType,
  * ActionToComplete and ActionHappened into RoundDescription, ask the message manager for player
  * input and return without a follow-up. Many handlers shape what comes next by editing
  * RoundDescription.EnqueuedActions, using Insert at the front or Add at the end, and branch on
  * faction, home field color and, for network games, the protocol version.
  */
 using System.Linq;
 using System;
 using System.Collections.Generic;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Controller
{
    public static partial class ActionController
    {
        /// <summary>
        /// Grants every entry of RessourceDict once for each full ReqAmount of RessourceType the
        /// player holds, and turns ManaPool1 and Shovel entries into mana moves or queued actions.
        /// For example, 7 of the required resource with ReqAmount 3 gives max = 2, so an entry
        /// Worker:2 adds 4 workers.
        /// </summary>
        private static void ExecuteEarnRessourcePerRessourceAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            EarnRessourcePerRessourceAction ressourceAction = (EarnRessourcePerRessourceAction)action;
            // Integer division drops the remainder, so max is 0 when the player holds less than
            // ReqAmount. ReqAmount must be nonzero, because integer division by zero throws.
            var max = activeplayer.Ressources[(int)ressourceAction.RessourceType] / ressourceAction.ReqAmount;
            // max is shared by all entries and can be lowered by the Priest branch, so entries
            // handled after that cap and the final report use the lowered value.
            foreach (var item in ressourceAction.RessourceDict)
            {
                if (item.Key == RessourceType.ManaPool1)
                {
                    // Each step moves one mana up a pool, taking from pool 1 first and otherwise
                    // from pool 2. With pools 1,1,0 and three steps the pools go 0,2,0 then 0,1,1
                    // then 0,0,2. Steps left over once pools 1 and 2 are empty do nothing.
                    for (int i = 0; i < max * item.Value; i++)
                    {
                        if (activeplayer.Ressources[(int)RessourceType.ManaPool1] > 0)
                        {
                            activeplayer.Ressources[(int)RessourceType.ManaPool1] -= 1;
                            activeplayer.Ressources[(int)RessourceType.ManaPool2] += 1;
                        }
                        else if (activeplayer.Ressources[(int)RessourceType.ManaPool2] > 0)
                        {
                            activeplayer.Ressources[(int)RessourceType.ManaPool2] -= 1;
                            activeplayer.Ressources[(int)RessourceType.ManaPool3] += 1;
                        }
                    }
                }
                else if (item.Key == RessourceType.Shovel)
                {
                    // Shovels are not spent here. They become cult steps, mana or a queued
                    // terraform, depending on the player.
                    var shovels = max * item.Value;
                    // Players whose home field is Volcano get shovels converted: Acolytes get cult
                    // steps, and every other faction gets mana in pool 1.
                    if (shovels > 0 && activeplayer.Homefield == FieldColor.Volcano)
                    {
                        if (activeplayer.Faction == FactionType.Acolytes)
                        {
                            // Local games and network games newer than v39 queue one single-step
                            // cult choice per shovel. Older network games queue a single choice
                            // worth all the shovels.
                            if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > TutelAriVersions.v39)
                            {
                                for (int i = 0; i < shovels; i++)
                                {
                                    // Every insert goes to index 0, so the cult actions fill
                                    // indices 0 to shovels-1. This is why UpdateMap goes in at
                                    // index shovels and EndTurn right after it.
                                    game.RoundDescription.EnqueuedActions.Insert(0, new EarnChosenCultAction { Amount = 1 });
                                }
                                game.RoundDescription.EnqueuedActions.Insert(shovels, new UpdateMapAction());
                                game.RoundDescription.EnqueuedActions.Insert(shovels + 1, new EndTurnAction());
                            }
                            else
                            {
                                game.RoundDescription.EnqueuedActions.Insert(0, new EarnChosenCultAction { Amount = shovels });
                                game.RoundDescription.EnqueuedActions.Insert(1, new UpdateMapAction());
                                game.RoundDescription.EnqueuedActions.Insert(2, new EndTurnAction());
                            }
                        }
                        else
                        {
                            // The mana is granted and shown at once. Only the map update and the
                            // end of turn are queued.
                            activeplayer.Ressources[(int)RessourceType.ManaPool1] += shovels;
                            messageManager.DisplayRessourceEarned(activeplayer.Id, new Dictionary<RessourceType, int>
                                                                                       {
                                                                                           {
                                                                                               RessourceType.ManaPool1,
                                                                                               shovels
                                                                                           }
                                                                                       }, IncomeSource.None);
                            game.RoundDescription.EnqueuedActions.Insert(0, new UpdateMapAction());
                            game.RoundDescription.EnqueuedActions.Insert(1, new EndTurnAction());
                        }
                    }
                    else if (shovels > 0 && activeplayer.OpenFieldsInRange.Count > 0)
                    {
                        MapController.SetOpenFieldsInRange(game, activeplayer, true);
                        // Local games and network games newer than v24 wrap the terraform in an
                        // OptionalAction so the player can decline it. Older network games queue
                        // the terraform directly.
                        if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > TutelAriVersions.v24)
                        {
                            // Giants get nothing from fewer than 2 shovels. Other factions get a
                            // terraform for any positive count.
                            if ((activeplayer.Faction != FactionType.Giants || shovels >= 2) && activeplayer.Homefield != FieldColor.Volcano)
                            {
                                if (activeplayer.Faction != FactionType.Giants)
                                {
                                    // The same free-shovel precondition is set on the optional
                                    // wrapper and on the inner terraform, so both carry it.
                                    game.RoundDescription.EnqueuedActions.Insert(0, new OptionalAction
                                    {
                                        Action = new TerraformAction
                                        {
                                            FreeAmount = shovels,
                                            EndOfRound = true,
                                            Preconditions = new List<PreconditionBase> { new EmptyFieldInreachPrecondition { Unblocked = true, EndOfRound = true, FreeShovel = true } }
                                        },
                                        LocaString = "Optional_FreeShovels",
                                        Preconditions = new List<PreconditionBase> { new EmptyFieldInreachPrecondition { Unblocked = true, EndOfRound = true, FreeShovel = true } }
                                    });
                                    game.RoundDescription.EnqueuedActions.Insert(1, new UpdateMapAction());
                                    game.RoundDescription.EnqueuedActions.Insert(2, new EndTurnAction());
                                }
                                else
                                {
                                    // Giants always terraform to Wasteland at a cost of 2 shovels,
                                    // so they use TerraformToColorAction rather than
                                    // TerraformAction.
                                    game.RoundDescription.EnqueuedActions.Insert(0, new OptionalAction
                                    {
                                        Action = new TerraformToColorAction
                                        {
                                            FreeShovels = shovels,
                                            ShovelCost = 2,
                                            TargetColor = FieldColor.Wasteland,
                                            EndOfRound = true,
                                            Preconditions = new List<PreconditionBase> { new EmptyFieldInreachPrecondition { Unblocked = true, EndOfRound = true, FreeShovel = true } }
                                        },
                                        LocaString = "Optional_FreeShovels", 
                                        Preconditions = new List<PreconditionBase> { new EmptyFieldInreachPrecondition { Unblocked = true, EndOfRound = true, FreeShovel = true } }
                                    });
                                    game.RoundDescription.EnqueuedActions.Insert(1, new UpdateMapAction());
                                    game.RoundDescription.EnqueuedActions.Insert(2, new EndTurnAction());
                                }
                            }
                        }
                        else
                        {
                            // The pre-v25 layout follows the same rule: Giants need at least 2
                            // shovels.
                            if (activeplayer.Faction != FactionType.Giants || shovels >= 2)
                            {
                                if (activeplayer.Homefield != FieldColor.Volcano)
                                {
                                    if (activeplayer.Faction != FactionType.Giants)
                                    {
                                        game.RoundDescription.EnqueuedActions.Insert(0, new TerraformAction
                                        {
                                            FreeAmount = shovels,
                                            EndOfRound = true,
                                            Preconditions = new List<PreconditionBase> { new EmptyFieldInreachPrecondition { Unblocked = true, EndOfRound = true, FreeShovel = true } }
                                        });
                                        game.RoundDescription.EnqueuedActions.Insert(1, new UpdateMapAction());
                                        game.RoundDescription.EnqueuedActions.Insert(2, new EndTurnAction());
                                    }
                                    else if (activeplayer.Faction != FactionType.Riverwalkers)
                                    {
                                        game.RoundDescription.EnqueuedActions.Insert(0, new TerraformToColorAction
                                        {
                                            FreeShovels = shovels,
                                            ShovelCost = 2,
                                            TargetColor = FieldColor.Wasteland,
                                            EndOfRound = true,
                                            Preconditions = new List<PreconditionBase> { new EmptyFieldInreachPrecondition { Unblocked = true, EndOfRound = true, FreeShovel = true } }
                                        });
                                        game.RoundDescription.EnqueuedActions.Insert(1, new UpdateMapAction());
                                        game.RoundDescription.EnqueuedActions.Insert(2, new EndTurnAction());
                                    }
                                }
                            }
                            else if (activeplayer.Homefield == FieldColor.Volcano)
                            {
                                if (activeplayer.Faction == FactionType.Acolytes)
                                {
                                    game.RoundDescription.EnqueuedActions.Insert(0, new EarnChosenCultAction { Amount = shovels });
                                }
                                else
                                {
                                    game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction { RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, shovels } } });
                                }
                                game.RoundDescription.EnqueuedActions.Insert(1, new UpdateMapAction());
                                game.RoundDescription.EnqueuedActions.Insert(2, new EndTurnAction());
                            }
                        }
                    }
                }
                else
                {
                    // For factions other than Riverwalkers, priests come out of PriestsLeft. max
                    // is capped so the player never draws more priests than remain. For example,
                    // max 3 with 1 priest left gives max 1 and PriestsLeft 0.
                    if (item.Key == RessourceType.Priest && activeplayer.Faction != FactionType.Riverwalkers)
                    {
                        max = Math.Min(max, activeplayer.Ressources[(int)RessourceType.PriestsLeft]);
                        activeplayer.Ressources[(int)RessourceType.PriestsLeft] -= max;
                    }
                    // Riverwalkers do not get priests added here. Their priests are handled after
                    // the loop.
                    if (item.Key != RessourceType.Priest || activeplayer.Faction != FactionType.Riverwalkers)
                    {
                        activeplayer.Ressources[(int)item.Key] += max * item.Value;
                    }
                }
            }
            // Nothing is reported when max is 0. DoFollowupAction still runs below.
            if (max > 0)
            {
                Dictionary<RessourceType, int> dictEarned = new Dictionary<RessourceType, int>();
                foreach (KeyValuePair<RessourceType, int> item in ressourceAction.RessourceDict)
                {
                    // Reported amounts use the final max, that is, after any priest cap.
                    dictEarned[item.Key] = item.Value * max;
                }
                // Riverwalkers turn each earned priest into an optional placement special ability,
                // up to 6 minus the abilities they already hold. Any priests left over go into the
                // Priest resource, limited by PriestsLeft.
                if (activeplayer.Faction == FactionType.Riverwalkers && dictEarned.ContainsKey(RessourceType.Priest) && dictEarned[RessourceType.Priest] > 0)
                {
                    int priestSpecialAbilityLeft = 6 - activeplayer.SpecialAbilities.Count;
                    int placeIndex = -1;
                    // Finds the end of the run of EarnRessource actions at the front of the queue,
                    // so the offers go right after those grants. A queue of EarnRessource,
                    // EarnRessource, EndTurn gives placeIndex 1 and then 2. An empty queue, or one
                    // that does not start with EarnRessource, gives 0.
                    for (int i = 0; i < game.RoundDescription.EnqueuedActions.Count; i++)
                    {
                        if (game.RoundDescription.EnqueuedActions[i].Type != ActionType.EarnRessource)
                        {
                            break;
                        }
                        placeIndex = i;
                    }
                    placeIndex++;
                    // For example, max 3 with 5 abilities held leaves 1 free slot. One offer is
                    // queued and the Priest count drops from 3 to 2.
                    for (int i = 0; i < max && i < priestSpecialAbilityLeft; i++)
                    {
                        game.RoundDescription.EnqueuedActions.Insert(placeIndex, new OptionalAction
                        {
                            Action = new AddPlacementSpecialAbilityAction(),
                            LocaString = "Optional_AddPlacementSpecialAbility",
                            Preconditions = new List<PreconditionBase>{new PlacementSpecialAbilityLeftPrecondition{GivePriestOnFail = true}}
                        });
                        // Each offered ability takes one priest out of the direct grant.
                        dictEarned[RessourceType.Priest]--;
                    }
                    // The priests that were not turned into offers are granted directly, but never
                    // more than PriestsLeft.
                    dictEarned[RessourceType.Priest] = Math.Min(dictEarned[RessourceType.Priest], activeplayer.Ressources[(int)RessourceType.PriestsLeft]);
                    activeplayer.Ressources[(int)RessourceType.PriestsLeft] -= dictEarned[RessourceType.Priest];
                    activeplayer.Ressources[(int)RessourceType.Priest] += dictEarned[RessourceType.Priest];
                    // Skips the run of Optional actions that begins at placeIndex, which includes
                    // the offers just inserted, to find the slot right after them.
                    int lastOptionalIdx = placeIndex;
                    if (game.RoundDescription.EnqueuedActions.Count != lastOptionalIdx && game.RoundDescription.EnqueuedActions[lastOptionalIdx].Type == ActionType.Optional)
                    {
                        for (int i = lastOptionalIdx; i < game.RoundDescription.EnqueuedActions.Count; i++)
                        {
                            if ((game.RoundDescription.EnqueuedActions[i].Type != ActionType.Optional))
                            {
                                break;
                            }
                            lastOptionalIdx = i;
                        }                        
                        lastOptionalIdx++;
                    }
                    // Makes sure an EndTurn with CheckActionHappened follows the optionals, unless
                    // one is already there or would follow at that position.
                    if (game.RoundDescription.EnqueuedActions.Count == lastOptionalIdx || game.RoundDescription.EnqueuedActions[lastOptionalIdx].Type != ActionType.EndTurn)
                    {
                        game.RoundDescription.EnqueuedActions.Insert(lastOptionalIdx, new EndTurnAction { CheckActionHappened = true });
                    }
                    // ActionHappened is cleared after queuing. The interactive handlers in this
                    // class set it back to true when they ask a player for input.
                    game.RoundDescription.ActionHappened = false;
                }
                messageManager.DisplayRessourceEarned(activeplayer.Id, dictEarned, ressourceAction.IncomeSource);
            }
            DoFollowupAction(action, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Removes every trigger flagged RoundAction that the player has for the given ActionType.
        /// </summary>
        static void ExecuteCleanupRoundAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            CleanupRoundActionAction cleanupAction = (CleanupRoundActionAction)action;
            List<TXMActionBase> removeactions = new List<TXMActionBase>();
            if (activeplayer.ActionTypeTriggers.ContainsKey(cleanupAction.ActionType))
            {
                // Matches are collected first and removed in a second loop, so the trigger
                // collection is not changed while foreach walks it.
                foreach (TXMActionBase onTriggerAction in activeplayer.ActionTypeTriggers[cleanupAction.ActionType])
                {
                    if (onTriggerAction.RoundAction)
                    {
                        removeactions.Add(onTriggerAction);
                    }
                }
                foreach (TXMActionBase removeaction in removeactions)
                {
                    activeplayer.ActionTypeTriggers[cleanupAction.ActionType].Remove(removeaction);
                }
            }

            // The removal message is sent even when no trigger matched, in which case
            // removeactions is empty.
            messageManager.DisplayRemoveActionTypeTrigger(activeplayer.Id, cleanupAction.ActionType, removeactions);
            DoFollowupAction(action, game, activeplayer, messageManager, true);
        }
        
        static void ExecuteEarnScorePerRessourceAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            EarnScorePerRessourceAction scoreAction = (EarnScorePerRessourceAction)action;
            // For Bridge, the score counts bridge links between fields the player owns, not the
            // Bridge resource itself.
            if (scoreAction.RessourceType == RessourceType.Bridge)
            {
                int connectednessscore = 0;
                var passedFields = new List<int>();
                foreach (int fieldid in activeplayer.OwnedFields)
                {
                    foreach (int connectedIdx in game.Map.FieldsAsList[fieldid].BridgesIds)
                    {
                        // passedFields makes each link count once: a link back to a field that was
                        // already processed is skipped. With owned fields A and B joined by a
                        // bridge, A counts B (1), and B skips A because A is already passed.
                        if (!passedFields.Contains(connectedIdx) &&
                            game.Map.FieldsAsList[connectedIdx].Owner == activeplayer.Id)
                        {
                            connectednessscore = connectednessscore + 1;
                        }
                    }
                    passedFields.Add(fieldid);
                }
                // The count is capped at 3 minus the Bridge resource. A Bridge resource of 1
                // allows at most 2. A value of 3 or more makes the cap 0 or less, so no score is
                // given.
                if (connectednessscore > 3 - activeplayer.Ressources[(int)RessourceType.Bridge])
                {
                    connectednessscore = 3 - activeplayer.Ressources[(int)RessourceType.Bridge];
                }
                int amount = connectednessscore * scoreAction.Amount;
                if (amount > 0)
                {
                    activeplayer.Score = activeplayer.Score + amount;
                    messageManager.DisplayEarnScore(activeplayer.Id, amount, scoreAction.IncomeSource);
                }
            }
            else
            {
                // For any other resource, the score is the amount held times Amount, and it is
                // added only when positive.
                int amount = activeplayer.Ressources[(int)scoreAction.RessourceType] * scoreAction.Amount;
                if (amount > 0)
                {
                    activeplayer.Score = activeplayer.Score + amount;
                    messageManager.DisplayEarnScore(activeplayer.Id, amount, scoreAction.IncomeSource);
                }
            }
            DoFollowupAction(action, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Builds a house on the target field, then queues neighbor mana offers and range updates
        /// for all players.
        /// </summary>
        static void ExecutePlaceHouseAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            PlaceHouseAction placeAction = (PlaceHouseAction)action;
            MapField field = game.Map.FieldsAsList[placeAction.TargetFieldId];
            //Check if target field available
            PlayerController.CheckPlayerFieldColor(activeplayer, field, game);
            // CheckPlayerFieldColor runs first. An occupied field then throws before any state
            // changes.
            if (field.Building != BuildingType.None)
            {
                throw new Exception("Field is already occupied with: " + field.Building);
            }
            field.Building = BuildingType.House;
            field.Owner = activeplayer.Id;
            activeplayer.OwnedFields.Add(field.Id);
            // This runs after the field is recorded as owned and added to OwnedFields, so the new
            // house is part of the city check.
            MapController.CheckForCity(game.Map, game, activeplayer, field.Id, false);
            activeplayer.Ressources[(int)RessourceType.Houses]++;

            List<Guid> neighborIds = MapController.GetForeignNeighbors(game, field.Id, false);
            // Neighbors are sorted by PlayerOrder so their mana offers are queued in turn order.
            // An id missing from PlayerOrder gets index -1 and sorts first.
            neighborIds = neighborIds.OrderBy(guid => game.PlayerOrder.IndexOf(guid)).ToList();
            bool addedAdditionalEndTurn = false;
            // Halflings with neighbors get an extra EndTurn when an Optional_EarnNeighboringMana
            // offer is already queued anywhere.
            if (activeplayer.Faction == FactionType.Halflings && neighborIds.Count > 0)
            {
                foreach (TXMActionBase bundle in game.RoundDescription.EnqueuedActions)
                {
                    if (bundle.Type == ActionType.Optional && ((OptionalAction)bundle).LocaString == "Optional_EarnNeighboringMana")
                    {
                        addedAdditionalEndTurn = true;
                    }
                }
            }
            if (addedAdditionalEndTurn) //Add end turn such that a halfling does not have to do all optional methods in one go
            {
                game.RoundDescription.EnqueuedActions.Add(new EndTurnAction());
            }
            // Each neighbor gets a pair of actions at the end of the queue: one making that
            // neighbor active, then one offering mana for this field.
            foreach (Guid neighborId in neighborIds)
            {
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction
                                                                   {
                                                                       NewPlayerId = neighborId
                                                                   });
                game.RoundDescription.EnqueuedActions.Add(new EarnNeighboringManaAction
                                                                   {
                                                                       TargetField = field.Id
                                                                   });
            }
            if (neighborIds.Count > 0)
            {
                // After all neighbors, control goes back to the placing player. The syphon and any
                // EndTurn follow this switch.
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction
                                                                   {
                                                                       NewPlayerId = activeplayer.Id
                                                                   });
                //Add syphon action if neighbors could be generated
                if (activeplayer.Faction == FactionType.Cultists ||
                    activeplayer.Faction == FactionType.Shapeshifters)
                {
                    game.RoundDescription.EnqueuedActions.Add(new SyphonAction());
                }
                if (activeplayer.TakeTurnAfterSyphon)
                {
                    game.RoundDescription.EnqueuedActions.Add(new EndTurnAction());
                }
                
            }
            messageManager.DisplayPlaceBuilding(activeplayer.Id, field.Id, BuildingType.House);
            // The placer's ranges are refreshed. This field is then removed from every other
            // player's open and teleport ranges because it is now built on.
            MapController.SetOpenFieldsInRange(game, activeplayer, false);
            for (int i = 0; i < game.PlayerGuidsSorted.Count; i++)
            {
                var iterator = game.PlayerGuidsSorted[(i)];
                if (iterator != activeplayer.Id)
                {
                    game.Players[iterator].OpenFieldsInRange.Remove(field.Id);
                    game.Players[iterator].FieldsInTeleportRange.Remove(field.Id);
                }
            }
            DoFollowupAction(placeAction, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Interactive: records this action as awaiting an integer reply from the active player and
        /// asks for a field to terraform. The chain does not continue here.
        /// </summary>
        static void ExecuteTerraformToColorAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            TerraformToColorAction terraformacion = (TerraformToColorAction)action;
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.IntegerReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionChooseTerraformField(activeplayer.Id, terraformacion.EndOfRound);
        }

        /// <summary>
        /// Free shovels are resolved by faction: Giants re-queue a Wasteland terraform, Dragonlords
        /// get mana, Acolytes get cult steps, and everyone else picks a field.
        /// </summary>
        static void ExecuteTerraformAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            var terraformaction = (TerraformAction)action;
            if (activeplayer.Faction == FactionType.Giants)
            {
                // Giants skip when they have fewer than 2 free shovels and cannot pay
                // ShovelWorkerCost from workers plus converted mana. For example, 1 worker, pool3
                // = 4 and pool2 = 3 gives 3/2 = 1 and (4+1)/3 = 1, so 2 in total. With a cost of 3
                // they skip. The integer divisions round down at each step.
                if (terraformaction.FreeAmount < 2 &&
                    activeplayer.Ressources[(int)RessourceType.Worker] + (activeplayer.Ressources[(int)RessourceType.ManaPool3] + activeplayer.Ressources[(int)RessourceType.ManaPool2]/2) / 3 < activeplayer.ShovelWorkerCost)
                {
                    DoFollowupAction(action, game, activeplayer, messageManager, true);
                    return;                    
                }
                // ShovelUsed is set to 2 and the Wasteland terraform is put at the front of the
                // queue, so the follow-up reaches it next.
                game.RoundDescription.ShovelUsed = 2;
                game.RoundDescription.EnqueuedActions.Insert(0, new TerraformToColorAction
                {
                    FreeShovels = terraformaction.FreeAmount,
                    ShovelCost = 2,
                    TargetColor = FieldColor.Wasteland,
                    EndOfRound = terraformaction.EndOfRound
                });
                DoFollowupAction(action, game, activeplayer, messageManager, true);
                return;
            }
            if (activeplayer.Faction == FactionType.Dragonlords)
            {
                // Zero free shovels give Dragonlords nothing. The follow-up still runs.
                if (terraformaction.FreeAmount == 0)
                {
                    DoFollowupAction(action, game, activeplayer, messageManager, true);
                    return;
                }
                // Dragonlords turn each free shovel into one mana in pool 1, and ShovelUsed
                // records how many.
                activeplayer.Ressources[(int)RessourceType.ManaPool1] += terraformaction.FreeAmount;
                messageManager.DisplayRessourceEarned(activeplayer.Id, new Dictionary<RessourceType, int>{{RessourceType.ManaPool1, terraformaction.FreeAmount}}, IncomeSource.None);
                game.RoundDescription.ShovelUsed = terraformaction.FreeAmount;
                DoFollowupAction(action, game, activeplayer, messageManager, true);
                return;
            }
            if (activeplayer.Faction == FactionType.Acolytes)
            {
                if (terraformaction.FreeAmount == 0)
                {
                    DoFollowupAction(action, game, activeplayer, messageManager, true);
                    return;
                }
                // Acolytes get one single-step cult choice per free shovel, all inserted at the
                // front of the queue.
                for (int i = 0; i < terraformaction.FreeAmount; i++)
                { 
                    game.RoundDescription.EnqueuedActions.Insert(0, new EarnChosenCultAction { Amount = 1 });
                }
                game.RoundDescription.ShovelUsed = terraformaction.FreeAmount;
                DoFollowupAction(action, game, activeplayer, messageManager, true);
                return;
            }
            // Other factions choose a field themselves. This is the same interactive setup as
            // TerraformToColorAction.
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.IntegerReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionChooseTerraformField(activeplayer.Id, terraformaction.EndOfRound);
        }

        static void ExecutePassAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            // DoubleActionCounter is reset and the player is added to PassOrder.
            activeplayer.HasPassed = true;
            game.DoubleActionCounter = 0;
            game.PassOrder.Add(activeplayer.Id);
            // Only the first player to pass in PassOrder triggers the start player token message.
            if (game.PassOrder.Count == 1)
            {
                messageManager.DisplayEarnStartPlayerToken(activeplayer.Id);
            }
            // A scroll exchange is appended to the end of the queue for the passing player.
            game.RoundDescription.EnqueuedActions.Add(new ExchangeRoundScrollAction());
            DoFollowupAction(action, game, activeplayer, messageManager, true);
        }

        static void ExecutePlaceBridgeAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            // Bridge placement waits for an Integer2Reply from the active player. Open fields are
            // refreshed with false before the prompt is sent.
            game.RoundDescription.ReplyType = ReplyType.Integer2Reply;
            game.RoundDescription.ActionToComplete = action;
            MapController.SetOpenFieldsInRange(game, activeplayer, false);
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionPlaceBridge(activeplayer.Id);
        }

        static void ExecutePlacePriestForCultAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.RessourceReply;
            game.RoundDescription.ActionToComplete = action;
            // PriestsLeft is lowered as soon as the prompt is set up, before the player answers.
            activeplayer.Ressources[(int)RessourceType.PriestsLeft]--;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionPlacePriestForCult(activeplayer.Id);
        }

        private static void ExecuteSpendPriestForCultAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            // Same interactive setup as placing a priest, except that PriestsLeft is not changed
            // here.
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.RessourceReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionSpendPriestForCult(activeplayer.Id);
        }

        private static void ExecuteOptionalAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            OptionalAction optionalAction = (OptionalAction) action;
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            // Waits for a yes/no answer. The prompt text comes from LocaString and LocaValue.
            game.RoundDescription.ReplyType = ReplyType.BoolReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionOptional(activeplayer.Id, optionalAction.LocaString, optionalAction.LocaValue);
        }
    }
}
