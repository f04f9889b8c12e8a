/*
 * Applies the effects of several queued game actions to a game and its active player, and routes
 * the player's later reply back to the matching completion step. Earning resources is the largest
 * part. It adjusts the gain to the game's network version and faction, moves some gains onto other
 * queued actions, and applies the rest to the player's resource array. It may also push new
 * actions into `game.RoundDescription.EnqueuedActions`. Non-interactive steps end by calling
 * `DoFollowupAction`. Interactive steps instead park the action in
 * `RoundDescription.ActionToComplete` with a reply type and ask the player through the message
 * manager; `CompleteAction` later dispatches on that parked action's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Preconditions;
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Controller
{
    public static partial class ActionController
    {
        # region Execute Actions
        /// <summary>
        /// Applies an `EarnRessourceAction` to `activeplayer` in four stages. It first handles
        /// priests, by version and faction, then moves cult gains onto another queued earn action.
        /// Next it orders cult gains for the player's reject flags, and finally applies each entry,
        /// displays the result and continues with the follow-up.
        /// </summary>
        private static void ExecuteEarnRessourceAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            EarnRessourceAction earnRessourceAction = (EarnRessourceAction)action;

            // The copy lets the code below lower, remove and merge entries without changing the
            // action's own `RessourceDict`.
            Dictionary<RessourceType, int> gainedRessources = new Dictionary<RessourceType, int>(earnRessourceAction.RessourceDict);

            if (gainedRessources.ContainsKey(RessourceType.Priest))
            {
                // A local game (no network info) or any network version above 41 takes this
                // branch. Versions 40 and 41 (when above `v39`) take the next one, and all others
                // take the last.
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 41)
                {
                    // `ForceRiverwalkerPriest` skips the placement offers, so the priests are then
                    // simply earned.
                    if (!earnRessourceAction.ForceRiverwalkerPriest
                        && activeplayer.Faction == FactionType.Riverwalkers && gainedRessources[RessourceType.Priest] > 0)
                    {
                        int priestSpecialAbilityLeft = 6 - activeplayer.SpecialAbilities.Count; // number of unplaced priests

                        // Finds where the run of earn actions at the queue's front ends. For a
                        // queue [Earn, Earn, X], the index ends at 1 and the increment makes it 2.
                        // If the queue is empty or starts with another type, it becomes 0.
                        int indexLastIncomeAction = -1;
                        for (int i = 0; i < game.RoundDescription.EnqueuedActions.Count; i++)
                        {
                            if (game.RoundDescription.EnqueuedActions[i].Type != ActionType.EarnRessource)
                            {
                                break;
                            }
                            else
                            {
                                indexLastIncomeAction = i;
                            }
                        }
                        indexLastIncomeAction++;

                        // The priest count is read once into `earnedPriests` because the body
                        // lowers the dictionary value. Priests beyond the free slots stay in the
                        // gain. For example, 3 priests with 1 slot left give one optional action
                        // and 2 ordinary priests.
                        for (int i = 0, earnedPriests = gainedRessources[RessourceType.Priest]; i < earnedPriests; i++)
                        {
                            if (i < priestSpecialAbilityLeft)
                            {
                                // inserts after the last already enqueued action that also has its origin from income
                                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 54)
                                {
                                    game.RoundDescription.EnqueuedActions.Insert(indexLastIncomeAction, new OptionalAction()
                                    {
                                        Action = new AddPlacementSpecialAbilityAction(),
                                        LocaString = "Optional_AddPlacementSpecialAbility",
                                        Preconditions = new List<PreconditionBase> { new PlacementSpecialAbilityLeftPrecondition() { GivePriestOnFail = true } }
                                    });
                                }
                                else
                                {
                                    game.RoundDescription.EnqueuedActions.Insert(indexLastIncomeAction, new OptionalAction()
                                    {
                                        Action = new AddPlacementSpecialAbilityAction(),
                                        LocaString = "Optional_AddPlacementSpecialAbility",
                                        Preconditions = new List<PreconditionBase> { new PlacementSpecialAbilityLeftPrecondition() }
                                    });
                                }
                                // Each priest turned into a placement offer is taken out of the
                                // gain, so it is not also added to the player's priests below.
                                gainedRessources[RessourceType.Priest]--;
                            }
                        }
                        // Skips the run of optional actions now sitting after the income run. For
                        // [Earn, Earn, Opt, Opt, X], this moves from 2 to 3, stops at X, and the
                        // increment gives 4.
                        int indexEarnFinished = indexLastIncomeAction;
                        // get to the end of the optional actions directly after the last income so the income order is correct
                        if (game.RoundDescription.EnqueuedActions.Count != indexEarnFinished && game.RoundDescription.EnqueuedActions[indexEarnFinished].Type == ActionType.Optional)
                        {
                            for (int i = indexEarnFinished; i < game.RoundDescription.EnqueuedActions.Count; i++)
                            {
                                if (game.RoundDescription.EnqueuedActions[i].Type != ActionType.Optional)
                                {
                                    break;
                                }
                                indexEarnFinished = i;
                            }
                            indexEarnFinished++;
                        }
                        // Puts an `EndTurnAction` right after the offers unless one is already
                        // there. In the example it is inserted at 4, giving [Earn, Earn, Opt, Opt,
                        // EndTurn, X]. An empty tail also gets one.
                        if (game.RoundDescription.EnqueuedActions.Count == indexEarnFinished || game.RoundDescription.EnqueuedActions[indexEarnFinished].Type != ActionType.EndTurn)
                        {
                            game.RoundDescription.EnqueuedActions.Insert(indexEarnFinished, new EndTurnAction());
                        }
                    }

                    // to ensure you only get as many priests as you have cults left (shapeshifter-druid-dwarf combinations can cause this situation)
                    if (gainedRessources[RessourceType.Priest] > activeplayer.Ressources[(int)RessourceType.PriestPool])
                    {
                        // With 3 priests gained and 2 left in `PriestPool`, the gain becomes 2.
                        // The apply loop later takes the same amount out of `PriestPool`.
                        gainedRessources[RessourceType.Priest] = activeplayer.Ressources[(int)RessourceType.PriestPool];
                    }
                }
                else if (game.NetworkGameInfos != null && game.NetworkGameInfos.Version > TutelAriVersions.v39 && game.NetworkGameInfos.Version < 42)
                {
                    if (!earnRessourceAction.ForceRiverwalkerPriest
                        && activeplayer.Faction == FactionType.Riverwalkers && gainedRessources[RessourceType.Priest] > 0)
                    {
                        int priestSpecialAbilityLeft = 6 - activeplayer.SpecialAbilities.Count; // number of unplaced priests
                        // Here the loop bound is re-read while the body lowers it. With 2 priests
                        // and 6 free slots, the first pass drops the count to 1 and the loop ends
                        // at i = 1. So one offer is queued and one priest stays in the gain.
                        for (int i = 0; i < gainedRessources[RessourceType.Priest]; i++)
                        {
                            if (i < priestSpecialAbilityLeft)
                            {
                                // inserts all priest actions at the beginning of the queue ... earning two priests as riverwalker after the first one is resolved can cause an error
                                game.RoundDescription.EnqueuedActions.Insert(0, new OptionalAction()
                                {
                                    Action = new AddPlacementSpecialAbilityAction(),
                                    LocaString = "Optional_AddPlacementSpecialAbility",
                                    Preconditions = new List<PreconditionBase> { new PlacementSpecialAbilityLeftPrecondition() }
                                });
                                // Removes the priest behind the offer just inserted at the queue's
                                // front from the gain.
                                gainedRessources[RessourceType.Priest]--;
                            }
                        }
                    }
                    // to ensure you only get as many priests as you have cults left (shapeshifter-druid-dwarf combinations can cause this situation)
                    if (gainedRessources[RessourceType.Priest] > activeplayer.Ressources[(int)RessourceType.PriestPool])
                    {
                        gainedRessources[RessourceType.Priest] = activeplayer.Ressources[(int)RessourceType.PriestPool];
                    }
                }
                else
                {
                    // to ensure you only get as many priests as you have cults left (shapeshifter-druid-dwarf combinations can cause this situation)
                    if (gainedRessources[RessourceType.Priest] > activeplayer.Ressources[(int)RessourceType.PriestPool])
                    {
                        // In this branch the cap comes first. The number of offers queued below is
                        // then already limited by `PriestPool`.
                        gainedRessources[RessourceType.Priest] = activeplayer.Ressources[(int)RessourceType.PriestPool];
                    }

                    // The slot precondition is checked once for the whole gain, with the last
                    // argument set to true. Each inserted offer still carries the precondition, so
                    // it is checked again when it runs.
                    if (activeplayer.Faction == FactionType.Riverwalkers && gainedRessources[RessourceType.Priest] > 0 && PreconditionController.EvaluatePrecondition(new PlacementSpecialAbilityLeftPrecondition(), game, activeplayer, true))
                    {
                        // Unlike the newer branches, the priest gain is not lowered here. Each
                        // offer instead carries a one-priest `PaymentDict`, and the priests are
                        // still added to the player below.
                        for (int i = 0; i < gainedRessources[RessourceType.Priest]; i++)
                        {
                            // inserts all priest actions at the beginning of the queue ... earning two priests as riverwalker after the first one is resolved can cause an error
                            game.RoundDescription.EnqueuedActions.Insert(0, new OptionalAction()
                            {
                                Action = new AddPlacementSpecialAbilityAction()
                                {
                                    PaymentDict = new Dictionary<RessourceType, int> { { RessourceType.Priest, 1 } },
                                },
                                LocaString = "Optional_AddPlacementSpecialAbility",
                                Preconditions = new List<PreconditionBase> { new PlacementSpecialAbilityLeftPrecondition() }
                            });
                        }
                    }
                }
            }
            // Holds the first earn action found in the queue, if any, as the target for this
            // action's cult gains.
            EarnRessourceAction lastActionClone = null;
            // In version 40 only, cult gains are moved into the target's `RessourceDict` rather
            // than applied now.
            if (game.NetworkGameInfos != null && game.NetworkGameInfos.Version == 40)
            {
                // The scan stops at the first `EarnRessource` anywhere in the queue, not only at
                // the front.
                for (int i = 0; i < game.RoundDescription.EnqueuedActions.Count; i++)
                {
                    if (game.RoundDescription.EnqueuedActions[i].Type == ActionType.EarnRessource)
                    {
                        lastActionClone = (EarnRessourceAction)game.RoundDescription.EnqueuedActions[i];
                        break;
                    }
                }
                if (lastActionClone != null)
                {
                    // For each of the four cults, the target's entry is created at 0 if missing
                    // and the amount is added to it. The cult is then removed from this gain. For
                    // example, Fire 2 here and Fire 1 on the target leave the target with Fire 3
                    // and this action with no Fire.
                    if (gainedRessources.ContainsKey(RessourceType.CultFire))
                    {
                        if (!lastActionClone.RessourceDict.ContainsKey(RessourceType.CultFire))
                        {
                            lastActionClone.RessourceDict[RessourceType.CultFire] = 0;
                        }
                        lastActionClone.RessourceDict[RessourceType.CultFire] += gainedRessources[RessourceType.CultFire];
                        gainedRessources.Remove(RessourceType.CultFire);
                    }
                    if (gainedRessources.ContainsKey(RessourceType.CultAir))
                    {
                        if (!lastActionClone.RessourceDict.ContainsKey(RessourceType.CultAir))
                        {
                            lastActionClone.RessourceDict[RessourceType.CultAir] = 0;
                        }
                        lastActionClone.RessourceDict[RessourceType.CultAir] += gainedRessources[RessourceType.CultAir];
                        gainedRessources.Remove(RessourceType.CultAir);
                    }
                    if (gainedRessources.ContainsKey(RessourceType.CultEarth))
                    {
                        if (!lastActionClone.RessourceDict.ContainsKey(RessourceType.CultEarth))
                        {
                            lastActionClone.RessourceDict[RessourceType.CultEarth] = 0;
                        }
                        lastActionClone.RessourceDict[RessourceType.CultEarth] += gainedRessources[RessourceType.CultEarth];
                        gainedRessources.Remove(RessourceType.CultEarth);
                    }
                    if (gainedRessources.ContainsKey(RessourceType.CultWater))
                    {
                        if (!lastActionClone.RessourceDict.ContainsKey(RessourceType.CultWater))
                        {
                            lastActionClone.RessourceDict[RessourceType.CultWater] = 0;
                        }
                        lastActionClone.RessourceDict[RessourceType.CultWater] += gainedRessources[RessourceType.CultWater];
                        gainedRessources.Remove(RessourceType.CultWater);
                    }
                }
            }
            else if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 40)
            {
                #region add MergedResourceDict
                // Adds whatever earlier earn actions parked in this action's `MergedResourceDict`
                // into the current gain, creating missing keys at 0.
                foreach (var item in earnRessourceAction.MergedResourceDict)
                {
                    if (!gainedRessources.ContainsKey(item.Key))
                    {
                        gainedRessources[item.Key] = 0;
                    }
                    gainedRessources[item.Key] += item.Value;
                }
                // Cleared so the merged amounts are applied only once.
                earnRessourceAction.MergedResourceDict.Clear();
                #endregion
                // This check repeats the test of the enclosing branch on `v39`; the move below
                // runs for any game that reached this point.
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > TutelAriVersions.v39)
                {
                    #region removing income from the last action and adding it here
                    // Uses the same first-earn-action search as the version 40 path.
                    for (int i = 0; i < game.RoundDescription.EnqueuedActions.Count; i++)
                    {
                        if (game.RoundDescription.EnqueuedActions[i].Type == ActionType.EarnRessource)
                        {
                            lastActionClone = (EarnRessourceAction)game.RoundDescription.EnqueuedActions[i];
                            break;
                        }
                    }
                    if (lastActionClone != null)
                    {
                        // Parks each cult gain in the target's `MergedResourceDict`. When that
                        // target runs, the merge step above folds it into its own gain. Cult steps
                        // from a chain of earn actions are thus applied together by the last
                        // queued one.
                        if (gainedRessources.ContainsKey(RessourceType.CultFire))
                        {
                            if (!lastActionClone.MergedResourceDict.ContainsKey(RessourceType.CultFire))
                            {
                                lastActionClone.MergedResourceDict[RessourceType.CultFire] = 0;
                            }
                            lastActionClone.MergedResourceDict[RessourceType.CultFire] += gainedRessources[RessourceType.CultFire];
                            gainedRessources.Remove(RessourceType.CultFire);
                        }
                        if (gainedRessources.ContainsKey(RessourceType.CultAir))
                        {
                            if (!lastActionClone.MergedResourceDict.ContainsKey(RessourceType.CultAir))
                            {
                                lastActionClone.MergedResourceDict[RessourceType.CultAir] = 0;
                            }
                            lastActionClone.MergedResourceDict[RessourceType.CultAir] += gainedRessources[RessourceType.CultAir];
                            gainedRessources.Remove(RessourceType.CultAir);
                        }
                        if (gainedRessources.ContainsKey(RessourceType.CultEarth))
                        {
                            if (!lastActionClone.MergedResourceDict.ContainsKey(RessourceType.CultEarth))
                            {
                                lastActionClone.MergedResourceDict[RessourceType.CultEarth] = 0;
                            }
                            lastActionClone.MergedResourceDict[RessourceType.CultEarth] += gainedRessources[RessourceType.CultEarth];
                            gainedRessources.Remove(RessourceType.CultEarth);
                        }
                        if (gainedRessources.ContainsKey(RessourceType.CultWater))
                        {
                            if (!lastActionClone.MergedResourceDict.ContainsKey(RessourceType.CultWater))
                            {
                                lastActionClone.MergedResourceDict[RessourceType.CultWater] = 0;
                            }
                            lastActionClone.MergedResourceDict[RessourceType.CultWater] += gainedRessources[RessourceType.CultWater];
                            gainedRessources.Remove(RessourceType.CultWater);
                        }
                    }
                    #endregion
                }
            }



            // make the order of u10 reject certain cults
            List<KeyValuePair<RessourceType, int>> gainedRessourcesList = gainedRessources.ToList();
            // Moving a rejected cult to the end makes it step last. Other cults reaching the top
            // step then spend the player's `Key` before it does. The same move is repeated for
            // Earth, Fire and Water.
            if (activeplayer.RejectAir10 && gainedRessources.ContainsKey(RessourceType.CultAir))
            {
                int indexAir = -1;
                int valueAir = 0;
                for (int i = 0; i < gainedRessourcesList.Count; i++)
                {
                    if (gainedRessourcesList[i].Key == RessourceType.CultAir)
                    {
                        indexAir = i;
                        valueAir = gainedRessourcesList[i].Value;
                        break;
                    }
                }
                if (indexAir != -1)
                {
                    // The pair is removed and appended with its value unchanged, so only its
                    // position in the list changes.
                    gainedRessourcesList.RemoveAt(indexAir);
                    gainedRessourcesList.Add(new KeyValuePair<RessourceType, int>(RessourceType.CultAir, valueAir));
                }
            }
            if (activeplayer.RejectEarth10 && gainedRessources.ContainsKey(RessourceType.CultEarth))
            {
                int indexEarth = -1;
                int valueEarth = 0;
                for (int i = 0; i < gainedRessourcesList.Count; i++)
                {
                    if (gainedRessourcesList[i].Key == RessourceType.CultEarth)
                    {
                        indexEarth = i;
                        valueEarth = gainedRessourcesList[i].Value;
                        break;
                    }
                }
                if (indexEarth != -1)
                {
                    gainedRessourcesList.RemoveAt(indexEarth);
                    gainedRessourcesList.Add(new KeyValuePair<RessourceType, int>(RessourceType.CultEarth, valueEarth));
                }
            }
            if (activeplayer.RejectFire10 && gainedRessources.ContainsKey(RessourceType.CultFire))
            {
                int indexFire = -1;
                int valueFire = 0;
                for (int i = 0; i < gainedRessourcesList.Count; i++)
                {
                    if (gainedRessourcesList[i].Key == RessourceType.CultFire)
                    {
                        indexFire = i;
                        valueFire = gainedRessourcesList[i].Value;
                        break;
                    }
                }
                if (indexFire != -1)
                {
                    gainedRessourcesList.RemoveAt(indexFire);
                    gainedRessourcesList.Add(new KeyValuePair<RessourceType, int>(RessourceType.CultFire, valueFire));
                }
            }
            if (activeplayer.RejectWater10 && gainedRessources.ContainsKey(RessourceType.CultWater))
            {
                int indexWater = -1;
                int valueWater = 0;
                for (int i = 0; i < gainedRessourcesList.Count; i++)
                {
                    if (gainedRessourcesList[i].Key == RessourceType.CultWater)
                    {
                        indexWater = i;
                        valueWater = gainedRessourcesList[i].Value;
                        break;
                    }
                }
                if (indexWater != -1)
                {
                    gainedRessourcesList.RemoveAt(indexWater);
                    gainedRessourcesList.Add(new KeyValuePair<RessourceType, int>(RessourceType.CultWater, valueWater));
                }
            }

            // ---> loop over all gainedRessources
            foreach (KeyValuePair<RessourceType, int> pair in gainedRessourcesList)
            {
                // Each unit moves one token from pool 1 to pool 2 or, when pool 1 is empty, from
                // pool 2 to pool 3. Units are lost once both are empty. Pools (1, 2, 0) earning 3
                // become (0, 3, 0), then (0, 2, 1), then (0, 1, 2).
                if (pair.Key == RessourceType.ManaPool1)
                {
                    for (int i = 0; i < pair.Value; i++)
                    {
                        if (activeplayer.Ressources[(int)RessourceType.ManaPool1] > 0)
                        {
                            activeplayer.Ressources[(int)RessourceType.ManaPool1]--;
                            activeplayer.Ressources[(int)RessourceType.ManaPool2]++;
                        }
                        else if (activeplayer.Ressources[(int)RessourceType.ManaPool2] > 0)
                        {
                            activeplayer.Ressources[(int)RessourceType.ManaPool2]--;
                            activeplayer.Ressources[(int)RessourceType.ManaPool3]++;
                        }
                    }
                }
                else if (pair.Key == RessourceType.CultFire || pair.Key == RessourceType.CultAir || pair.Key == RessourceType.CultEarth || pair.Key == RessourceType.CultWater)
                {
                    RessourceType cultType = pair.Key;
                    int cultGain = 0;
                    for (int i = 0; i < pair.Value; i++)
                    {
                        // A cult steps freely below 9. The step from 9 to 10 needs a `Key` and an
                        // empty top spot, checked by `NoOneInSpot10`. Steps that fail any check
                        // are dropped without a message.
                        if (activeplayer.Ressources[(int)cultType] < 9 || (activeplayer.Ressources[(int)cultType] == 9 && activeplayer.Ressources[(int)RessourceType.Key] > 0 && NoOneInSpot10(game, cultType)))
                        {
                            activeplayer.Ressources[(int)cultType]++;
                            // Each threshold the track reaches adds to `cultGain`: 3 gives 1, 5
                            // and 7 give 2 each, and 10 gives 3. From 4, gaining 4 passes 5 and 7
                            // and gives 4.
                            if (activeplayer.Ressources[(int)cultType] == 3)
                            {
                                cultGain++;
                            }
                            else if (activeplayer.Ressources[(int)cultType] == 5 || activeplayer.Ressources[(int)cultType] == 7)
                            {
                                cultGain += 2;
                            }
                            else if (activeplayer.Ressources[(int)cultType] == 10)
                            {
                                cultGain += 3;
                                // Reaching 10 spends one `Key`, and the message manager is told
                                // with an array that is zero except for that key.
                                activeplayer.Ressources[(int)RessourceType.Key]--;
                                int[] usedRessources = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                                usedRessources[(int)RessourceType.Key] = 1;
                                messageManager.DisplayPayedRessources(activeplayer.Id, usedRessources);
                            }
                        }
                    }
                    if (cultGain > 0)
                    {
                        // The earned amount becomes a separate `ManaPool1` earn action at the
                        // queue's front, marked with the cult income source. It is applied by the
                        // mana rule above when it runs.
                        game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction()
                        {
                            RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, cultGain } },
                            IncomeSource = IncomeSource.Cult
                        });
                    }
                }
                else
                {
                    // Priests are moved out of `PriestPool` as they are added, so the pool and the
                    // player's priests change by the same amount.
                    if (pair.Key == RessourceType.Priest)
                    {
                        activeplayer.Ressources[(int)RessourceType.PriestPool] -= pair.Value;
                    }
                    // Any other resource is added directly at the array index equal to its enum
                    // value.
                    activeplayer.Ressources[(int)pair.Key] += pair.Value;
                }
            }

            List<RessourceType> ressourcesToDelete = new List<RessourceType>();
            // delete all earned ressources with value zero, so we don't display them (happens when earned 10+ cult)
            foreach (KeyValuePair<RessourceType, int> pair in gainedRessources)
            {
                if (pair.Value == 0)
                {
                    ressourcesToDelete.Add(pair.Key);
                }
            }
            // Keys are collected first and removed in a second pass because a `Dictionary` cannot
            // be changed while it is being enumerated.
            foreach (RessourceType ressOut in ressourcesToDelete)
            {
                gainedRessources.Remove(ressOut);
            }

            // ---> #display ressource widget
            if (gainedRessources.Count > 0)
            {
                // The widget shows the gain after the moves and caps above. Cult entries keep the
                // requested amount, not the number of steps actually taken.
                messageManager.DisplayRessourceEarned(activeplayer.Id, gainedRessources, earnRessourceAction.IncomeSource);
            }

            // Ends the earn action with the same follow-up call used by every non-interactive path
            // in this file.
            DoFollowupAction(action, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Asks the player to pick a miracle when at least one is still available to them.
        /// Otherwise it moves straight on to the follow-up.
        /// </summary>
        private static void ExecuteChoseMiracleAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            // determine if there are enough miracles, if not, skip the interaction 
            bool isAvailableMiracle = false;
            // A miracle counts as available when its `UsageAmount` is above 0 and the player has
            // not already claimed it.
            foreach (var miracle in game.AllMiracles)
            {
                if (miracle.Value.UsageAmount > 0)
                {
                    if (!activeplayer.ClaimedMiracles.Contains(miracle.Key))
                    {
                        isAvailableMiracle = true;
                        break;
                    }
                }
            }
            if (!isAvailableMiracle)
            {
                DoFollowupAction(action, game, activeplayer, messageManager, true);
                return;
            }
            // Parks the action for an integer reply. `CompleteAction` later reads
            // `ActionToComplete` to route the answer to `CompleteChoseMiracleAction`.
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.IntegerReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;

            messageManager.InteractionChoseMiracle(activeplayer.Id);
        }

        /// <summary>
        /// Adds one bonus coin to each round scroll whose `CurrentOwner` is `Guid.Empty` and
        /// reports their indices. An empty list is still sent.
        /// </summary>
        private static void ExecuteAddCoinToUnusedScrollsAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            List<int> bonusScrollNumbers = new List<int>();
            for (int i = 0; i < game.RoundScrolls.Count; i++)
            {
                if (game.RoundScrolls[i].CurrentOwner == System.Guid.Empty)
                {
                    game.RoundScrolls[i].BonusCoins++;
                    bonusScrollNumbers.Add(i);
                }
            }
            messageManager.DisplayCoinBonusScrolls(bonusScrollNumbers);
            DoFollowupAction(action, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Asks for a scroll exchange in any round before the last. In the last round there is
        /// nothing to exchange for, so the player's scroll is returned at once.
        /// </summary>
        private static void ExecuteExchangeRoundScrollAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            if (game.RoundIndex < game.Rounds.Count - 1)
            {
                game.RoundDescription.CurrentPlayerID = activeplayer.Id;
                game.RoundDescription.ReplyType = ReplyType.IntegerReply;
                game.RoundDescription.ActionToComplete = action;
                game.RoundDescription.ActionHappened = true;
                messageManager.InteractionExchangeScroll(activeplayer.Id);
            }
            else
            {
                messageManager.DisplayScrollReturned(activeplayer.Id, activeplayer.CurrentRoundScrollIndex);
                // Each pass action is inserted at index 0, which reverses their order: pass
                // actions [A, B] run as B, then A, before the rest of the queue.
                foreach (TXMActionBase passAction in game.RoundScrolls[activeplayer.CurrentRoundScrollIndex].PassActions)
                {
                    game.RoundDescription.EnqueuedActions.Insert(0, passAction);
                }
                // Clears the player's mark on the first scroll they previously owned. This must
                // come before the lines below mark the returned scroll, or that scroll could be
                // the one cleared.
                foreach (RoundScroll scroll in game.RoundScrolls)
                {
                    if (scroll.PreviousOwner == activeplayer.Id)
                    {
                        scroll.PreviousOwner = System.Guid.Empty;
                        break;
                    }
                }
                // The returned scroll becomes unowned, which also makes it eligible for the coin
                // bonus above, and it remembers this player as its previous owner.
                game.RoundScrolls[activeplayer.CurrentRoundScrollIndex].CurrentOwner = System.Guid.Empty;
                game.RoundScrolls[activeplayer.CurrentRoundScrollIndex].PreviousOwner = activeplayer.Id;

                DoFollowupAction(action, game, activeplayer, messageManager, true);
            }
        }

        /// <summary>
        /// Parks the action for an integer reply that `CompletePlaceHouseFreelyAction` handles.
        /// </summary>
        private static void ExecutePlaceHouseFreelyAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.IntegerReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionPlaceHouseFreely(activeplayer.Id);
        }

        /// <summary>
        /// Hands the turn to `NewPlayerId` and continues the follow-up as that player.
        /// </summary>
        private static void ExecuteChangeActivePlayerAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            // When the new player is already current, the switch and the timer updates are
            // skipped, but the follow-up still runs.
            if (game.GetCurrentPlayer() != ((ChangeActivePlayerAction)action).NewPlayerId)
            {
                game.SetCurrentPlayer(((ChangeActivePlayerAction)action).NewPlayerId);
                game.RoundDescription.CurrentPlayerID = game.GetCurrentPlayer();

                // Copied games skip the turn timers. The outgoing player's quota is settled before
                // the incoming player's due time is set.
                if (!game.Copy)
                {
                    garvoVo.BaseLogic.BaseController.TurnTimeHelper.SetPlayerTimeQuota(game, activeplayer.Id);
                    garvoVo.BaseLogic.BaseController.TurnTimeHelper.SetPlayerDueTime(game, game.GetCurrentPlayer());
                }
            }

            // The follow-up receives the new player, looked up in `game.Players` by id, not the
            // `activeplayer` passed in.
            DoFollowupAction(action, game, game.Players[((ChangeActivePlayerAction)action).NewPlayerId], messageManager, true);
        }

        /// <summary>
        /// Unlike the other interactions here, this one also makes `activeplayer` the game's
        /// current player before asking for a field color reply.
        /// </summary>
        private static void ExecuteSetVulcanColorAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            game.SetCurrentPlayer(activeplayer.Id);
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.FieldColorReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;

            messageManager.InteractionChooseVulcanColor(activeplayer.Id);
        }
        #endregion

        #region Complete Actions

        /// <summary>
        /// Handles a player's reply to whichever action an Execute method parked in
        /// `RoundDescription.ActionToComplete`. It must only be called after such an action was
        /// parked.
        /// </summary>
        public static void CompleteAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            switch (game.RoundDescription.ActionToComplete.Type)
            {
                case ActionType.Teleport:
                    CompleteTeleportAction(game, activeplayer, messageManager);
                    break;
                case ActionType.ChoseCityBonus:
                    CompleteChoseCityBonusAction(game, activeplayer, messageManager);
                    break;
                case ActionType.ChangeColor:
                    CompleteChangeColorAction(game, activeplayer, messageManager);
                    break;
                case ActionType.AddPlacementSpecialAbility:
                    CompleteAddPlacementSpecialAbilityAction(game, activeplayer, messageManager);
                    break;
                case ActionType.SetVulcanColor:
                    CompleteSetVulcanColorAction(game, activeplayer, messageManager);
                    break;
                case ActionType.PlaceHouseFreely:
                    CompletePlaceHouseFreelyAction(game, activeplayer, messageManager);
                    break;
                case ActionType.ExchangeRoundScroll:
                    CompleteExchangeRoundScrollAction(game, activeplayer, messageManager);
                    break;
                case ActionType.ChoseMiracle:
                    CompleteChoseMiracleAction(game, activeplayer, messageManager);
                    break;
                case ActionType.UpgradeBuilding:
                    CompleteUpgradeBuildingAction(game, activeplayer, messageManager);
                    break;
                case ActionType.Optional:
                    CompleteOptionalAction(game, activeplayer, messageManager);
                    break;
                case ActionType.PlacePriestForCult:
                    CompletePlacePriestForCultAction(game, activeplayer, messageManager);
                    break;
                case ActionType.SpendPriestForCult:
                    CompleteSpendPriestForCultAction(game, activeplayer, messageManager);
                    break;
                case ActionType.PlaceBridge:
                    CompletePlaceBridge(game, activeplayer, messageManager);
                    break;
                case ActionType.Terraform:
                    CompleteTerraformAction(game, activeplayer, messageManager);
                    break;
                case ActionType.TerraformToColor:
                    CompleteTerraformToColorAction(game, activeplayer, messageManager);
                    break;
                case ActionType.EarnChosenCult:
                    CompleteEarnChosenCultAction(game, activeplayer, messageManager);
                    break;
                case ActionType.ChoseFaction:
                    CompleteChoseFactionAction(game, activeplayer, messageManager);
                    break;
                case ActionType.MermaidCityConnection:
                    CompleteMermaidCityConnectionAction(game, activeplayer, messageManager);
                    break;
                case ActionType.PayChosenCult:
                    CompletePayChosenCultAction(game, activeplayer, messageManager);
                    break;
                case ActionType.SpendOrBurnPower:
                    CompleteSpendOrBurnPowerAction(game, activeplayer, messageManager);
                    break;
                case ActionType.RiverwalkerPlaceHouse:
                    CompleteRiverwalkerPlaceHouseAction(game, activeplayer, messageManager);
                    break;
                default:
                    // Any parked type without a case here stops processing with an exception
                    // naming the type.
                    throw new Exception("Complete action of type " + game.RoundDescription.ActionToComplete.Type + " not implemented.");
            }
        }


        #endregion
    }
}
