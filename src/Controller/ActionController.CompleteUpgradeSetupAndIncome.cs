/*
 * Completes the active player's pending choices (upgrading a building, claiming a miracle,
 * swapping a round scroll, placing a free house, and picking the volcano or faction colour) and
 * assembles round income. The Complete methods read the player's choice from game.RoundDescription
 * through SelectedInteger, SelectedColor or SelectedFaction. Where they check that choice, they
 * throw before any state changes. They then change the shared Game and Player, report each change
 * through the message manager and mostly finish with DoFollowupAction. Later steps go into
 * RoundDescription.EnqueuedActions: neighbour mana offers are appended, while miracle and pass
 * actions are inserted at the front. MergeIncomeActions and AddRoundIncomeToIncome add
 * EarnRessourceAction dictionaries together into one income action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Controller.FactionCreators;
using garvoVo.BaseLogic.BaseController;
using garvoVo.BaseLogic.BaseModel;

namespace garvoVo.Logic.TXM.Controller
{
    public static partial class ActionController
    {
        /// <summary>
        /// Upgrades the building on the field at index SelectedInteger from action.FromBuilding to
        /// action.ToBuilding. It charges the no-neighbour coin cost when it applies, updates the
        /// building counters, checks for a city, and queues mana offers to foreign neighbours
        /// before running the follow-up.
        /// </summary>
        private static void CompleteUpgradeBuildingAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            UpgradeBuildingAction action = (UpgradeBuildingAction)game.RoundDescription.ActionToComplete;
            MapField mapField = game.Map.FieldsAsList[game.RoundDescription.SelectedInteger];
            // Both checks run before anything is changed, so a rejected upgrade leaves the game
            // untouched.
            if (mapField.Owner != activeplayer.Id)
                throw new Exception($"Field doesn't belong to player");
            if (mapField.Building != action.FromBuilding)
                throw new Exception($"Building on field is {mapField.Building} instead of {action.FromBuilding}");

            // The neighbour list is taken while the field still holds its old building, and it is
            // used twice: to decide the no-neighbour cost and to queue the mana offers further
            // down.
            List<Guid> neighbors = MapController.GetForeignNeighbors(game, mapField.Id, false);
            // The extra cost applies only when the action defines a positive cost and no foreign
            // player is adjacent. Payment tries coins alone first, then coins plus pool 3, then
            // coins plus pool 3 plus half of pool 2.
            if (action.NoNeighborCoinCost > 0 && neighbors.Count <= 0)
            {
                if (activeplayer.Ressources[(int)RessourceType.Coin] >= action.NoNeighborCoinCost)
                {
                    activeplayer.Ressources[(int)RessourceType.Coin] -= action.NoNeighborCoinCost;
                    var costRessources = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                    costRessources[(int)RessourceType.Coin] = action.NoNeighborCoinCost;
                    messageManager.DisplayPayedRessources(activeplayer.Id, costRessources);
                }
                else if (activeplayer.Ressources[(int)RessourceType.Coin] + activeplayer.Ressources[(int)RessourceType.ManaPool3] >= action.NoNeighborCoinCost)
                {
                    // Coins run out first and pool 3 covers the rest. Spent pool-3 units move to
                    // pool 1 rather than vanishing. Example: cost 3 with 1 coin and 5 in pool 3
                    // leaves 0 coins, takes 2 from pool 3 and adds 2 to pool 1.
                    var remainder = action.NoNeighborCoinCost;
                    var coin = activeplayer.Ressources[(int)RessourceType.Coin];
                    remainder -= coin;
                    activeplayer.Ressources[(int)RessourceType.Coin] -= coin;

                    var power3 = remainder;
                    activeplayer.Ressources[(int)RessourceType.ManaPool3] -= power3;
                    activeplayer.Ressources[(int)RessourceType.ManaPool1] += power3;
                    var costRessources = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                    costRessources[(int)RessourceType.Coin] = coin;
                    costRessources[(int)RessourceType.ManaPool3] = power3;
                    messageManager.DisplayPayedRessources(activeplayer.Id, costRessources);
                }
                else if (activeplayer.Ressources[(int)RessourceType.Coin] + activeplayer.Ressources[(int)RessourceType.ManaPool3] + (activeplayer.Ressources[(int)RessourceType.ManaPool2] / 2) >= action.NoNeighborCoinCost)
                {
                    // Every coin and all of pool 3 are used, and each remaining unit costs 2 from
                    // pool 2. Example: cost 4 with 1 coin, 2 in pool 3 and 4 in pool 2 gives a
                    // remainder of 1 and power2 = 2. Pool 2 drops by 2 and pool 1 gains 1 + 2 = 3.
                    var remainder = action.NoNeighborCoinCost;
                    var coin = activeplayer.Ressources[(int)RessourceType.Coin];
                    remainder -= coin;
                    var power3 = activeplayer.Ressources[(int)RessourceType.ManaPool3];
                    remainder -= power3;
                    var power2 = remainder * 2;
                    activeplayer.Ressources[(int)RessourceType.Coin] -= coin;
                    activeplayer.Ressources[(int)RessourceType.ManaPool3] -= power3;
                    activeplayer.Ressources[(int)RessourceType.ManaPool2] -= power2;
                    activeplayer.Ressources[(int)RessourceType.ManaPool1] += remainder + power3;
                    var costRessources = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                    costRessources[(int)RessourceType.Coin] = coin;
                    costRessources[(int)RessourceType.ManaPool3] = power3;
                    costRessources[(int)RessourceType.ManaPool2] = power2;
                    messageManager.DisplayPayedRessources(activeplayer.Id, costRessources);
                }
                else
                {
                    // Reached before the building changes, so a failed payment alters nothing.
                    throw new Exception("Player can't pay the cost of not having a neighbor");
                }
            }

            mapField.Building = action.ToBuilding;

            // The counter for the old building type goes down and the counter for the new one goes
            // up. Types not listed in a switch leave the counters as they are.
            switch (action.FromBuilding)
            {
                case BuildingType.House:
                    activeplayer.Ressources[(int)RessourceType.Houses]--;
                    break;
                case BuildingType.Temple:
                    activeplayer.Ressources[(int)RessourceType.Temples]--;
                    break;
                case BuildingType.Tradehouse:
                    activeplayer.Ressources[(int)RessourceType.Tradehouses]--;
                    break;
            }
            switch (action.ToBuilding)
            {
                case BuildingType.Tradehouse:
                    activeplayer.Ressources[(int)RessourceType.Tradehouses]++;
                    break;
                case BuildingType.Temple:
                    activeplayer.Ressources[(int)RessourceType.Temples]++;
                    break;
                case BuildingType.Sanctuary:
                    activeplayer.Ressources[(int)RessourceType.Sanctuaries]++;
                    break;
                case BuildingType.Castle:
                    activeplayer.Ressources[(int)RessourceType.Castles]++;
                    break;
            }

            // Runs after the new building is in place, so the city check sees the upgraded
            // building.
            MapController.CheckForCity(game.Map, game, activeplayer, mapField.Id, false);

            // Neighbours are visited in turn order. For each one the queue switches to that player
            // and offers mana from this field, then switches back to the builder once every
            // neighbour has had a turn. Example: neighbours B and C with order [A, C, B] queue C,
            // offer, B, offer, A.
            neighbors = neighbors.OrderBy(guid => game.PlayerOrder.IndexOf(guid)).ToList();
            foreach (var neighbor in neighbors)
            {
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction
                {
                    NewPlayerId = neighbor
                });
                game.RoundDescription.EnqueuedActions.Add(new EarnNeighboringManaAction
                {
                    TargetField = mapField.Id
                });
            }
            if (neighbors.Count > 0)
            {
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction
                {
                    NewPlayerId = activeplayer.Id
                });
                // Cultists and Shapeshifters get a Syphon step once control has returned to them,
                // and a player with TakeTurnAfterSyphon also gets an EndTurnAction queued after
                // it. Neither is added when no neighbour exists.
                if(activeplayer.Faction == FactionType.Cultists ||
                    activeplayer.Faction == FactionType.Shapeshifters)
                    game.RoundDescription.EnqueuedActions.Add(new SyphonAction());
                if (activeplayer.TakeTurnAfterSyphon)
                    game.RoundDescription.EnqueuedActions.Add(new EndTurnAction());
            }

            messageManager.DisplayPlaceBuilding(activeplayer.Id, mapField.Id, action.ToBuilding);
            DoFollowupAction(action, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Claims the miracle at index SelectedInteger for the active player. A miracle needs
        /// UsageAmount above zero and can be claimed only once per player.
        /// </summary>
        private static void CompleteChoseMiracleAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            var miracle = game.AllMiracles[game.RoundDescription.SelectedInteger];
            if (miracle.UsageAmount <= 0)
                throw new Exception($"The Miracle {miracle.Id} has been used up already");
            if (activeplayer.ClaimedMiracles.Contains(miracle.Id))
                throw new Exception($"Player already has the miracle {miracle.Id}");
            // One use is consumed, and the player is recorded both on the miracle and in the
            // player's own list.
            miracle.UsageAmount--;
            miracle.Owners.Add(activeplayer.Id);
            activeplayer.ClaimedMiracles.Add(miracle.Id);
            // Each action is inserted at position 0, so the miracle's actions run before anything
            // already queued, in reverse of their list order. For [A, B] the queue starts B, A.
            foreach (var miracleAction in miracle.Actions)
            {
                game.RoundDescription.EnqueuedActions.Insert(0, miracleAction);
            }
            messageManager.DisplayClaimedMiracle(activeplayer.Id, miracle.Id);
            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Swaps the player's round scroll for the one at index SelectedInteger. If the player
        /// already holds a scroll (index other than -1), it is returned first. All of the player's
        /// extra and faction actions are then reset for the new round.
        /// </summary>
        private static void CompleteExchangeRoundScrollAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            bool fetchBoat = false;
            if (activeplayer.CurrentRoundScrollIndex != -1)
            {
                messageManager.DisplayScrollReturned(activeplayer.Id, activeplayer.CurrentRoundScrollIndex);
                // Pass actions of the returned scroll are pushed onto the front of the queue so
                // that they run next, and the scroll's own actions are reset for whoever takes it
                // later.
                foreach (var passAction in game.RoundScrolls[activeplayer.CurrentRoundScrollIndex].PassActions)
                {
                    game.RoundDescription.EnqueuedActions.Insert(0, passAction);
                }
                foreach (var actionToUnexhaust in game.RoundScrolls[activeplayer.CurrentRoundScrollIndex].Actions)
                {
                    actionToUnexhaust.Exhausted = false;
                }
                // Only the first scroll that names this player as its previous owner is cleared,
                // because of the break. The returned scroll then takes that marker.
                foreach (var roundScroll in game.RoundScrolls)
                {
                    if (roundScroll.PreviousOwner == activeplayer.Id)
                    {
                        roundScroll.PreviousOwner = Guid.Empty;
                        break;
                    }
                }
                game.RoundScrolls[activeplayer.CurrentRoundScrollIndex].CurrentOwner = Guid.Empty;
                game.RoundScrolls[activeplayer.CurrentRoundScrollIndex].PreviousOwner = activeplayer.Id;

                //remove all scroll actions from the player's action list
                for (int i = activeplayer.AdditionalActions.Count - 1; i >= 0; i--)
                {
                    if (activeplayer.AdditionalActions[i].Marker == MarkerType.ScrollAction)
                    {
                        activeplayer.AdditionalActions.RemoveAt(i);
                    }
                }

                // A boat bonus on the returned scroll also forces the range recalculation below,
                // just as one on the new scroll does.
                if (game.RoundScrolls[activeplayer.CurrentRoundScrollIndex].BoatBonus > 0)
                {
                    fetchBoat = true;
                }
            }
            // Runs whether or not a scroll was returned, so every remaining extra action and
            // faction action becomes usable again.
            foreach (var action in activeplayer.AdditionalActions)
                action.Exhausted = false;
            foreach ( var action in activeplayer.FactionActions)
                action.Exhausted = false;

            // The new scroll's actions are appended to the player's extra actions. Returning this
            // scroll later removes them again through their ScrollAction marker.
            game.RoundScrolls[game.RoundDescription.SelectedInteger].CurrentOwner = activeplayer.Id;
            activeplayer.CurrentRoundScrollIndex = game.RoundDescription.SelectedInteger;
            activeplayer.AdditionalActions.AddRange(game.RoundScrolls[game.RoundDescription.SelectedInteger].Actions);
            messageManager.DisplayScrollTaken(activeplayer.Id, activeplayer.CurrentRoundScrollIndex);

            // Bonus coins are paid through a queued EarnRessourceAction tagged BonusCoin and then
            // set to zero, so the next player to take this scroll gets none from this pile.
            if (game.RoundScrolls[game.RoundDescription.SelectedInteger].BonusCoins > 0)
            {
                game.RoundDescription.EnqueuedActions.Add(new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        { RessourceType.Coin, game.RoundScrolls[game.RoundDescription.SelectedInteger].BonusCoins }
                    },
                    IncomeSource = IncomeSource.BonusCoin
                });
                game.RoundScrolls[game.RoundDescription.SelectedInteger].BonusCoins = 0;
            }

            // For Riverwalkers, a scroll whose first action is Terraform has that action marked
            // exhausted right away.
            if(activeplayer.Faction == FactionType.Riverwalkers &&
                game.RoundScrolls[game.RoundDescription.SelectedInteger].Actions.Count > 0 &&
                game.RoundScrolls[game.RoundDescription.SelectedInteger].Actions[0].Type == ActionType.Terraform)
            {
                game.RoundScrolls[game.RoundDescription.SelectedInteger].Actions[0].Exhausted = true;
            }
            if(game.RoundScrolls[game.RoundDescription.SelectedInteger].BoatBonus > 0)
                fetchBoat = true;
            if (fetchBoat)
                MapController.SetOpenFieldsInRange(game, activeplayer, false);
            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Places a house on the empty field at index SelectedInteger without the usual build
        /// rules. This happens during first placement, where no mana offers are queued, and in
        /// other phases, where they are.
        /// </summary>
        private static void CompletePlaceHouseFreelyAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            var selectedField = game.Map.FieldsAsList[game.RoundDescription.SelectedInteger];
            if (selectedField.Building != BuildingType.None)
                throw new Exception($"Field is already occupied with: {selectedField.Building}");

            // Volcano and Ice home colours repaint the field. The id is taken out of the old
            // colour's bucket before Color changes, because FieldIdsByColor is indexed by the
            // current colour. Reversing the order would remove the id from the wrong bucket.
            if(activeplayer.Homefield == FieldColor.Volcano)
            {
                game.Map.FieldIdsByColor[selectedField.Color].Remove(selectedField.Id);
                selectedField.Color = FieldColor.Volcano;
                game.Map.FieldIdsByColor[selectedField.Color].Add(selectedField.Id);
                messageManager.DisplayTerraformField(selectedField.Id, FieldColor.Volcano);
            }
            if(activeplayer.Homefield == FieldColor.Ice)
            {
                game.Map.FieldIdsByColor[selectedField.Color].Remove(selectedField.Id);
                selectedField.Color = FieldColor.Ice;
                game.Map.FieldIdsByColor[selectedField.Color].Add(selectedField.Id);
                messageManager.DisplayTerraformField(selectedField.Id, FieldColor.Ice);
            }
            // Runs after any repainting, so the player colour check sees the field's final colour.
            PlayerController.CheckPlayerFieldColor(activeplayer, selectedField, game);

            selectedField.Building = BuildingType.House;
            selectedField.Owner = activeplayer.Id;
            activeplayer.OwnedFields.Add(selectedField.Id);
            MapController.CheckForCity(game.Map, game, activeplayer, selectedField.Id, false);
            activeplayer.Ressources[(int)RessourceType.Houses]++;

            messageManager.DisplayPlaceBuilding(activeplayer.Id, selectedField.Id, BuildingType.House);

            // During FirstBuildingPlacement no neighbour mana is offered. Otherwise the queue is
            // built the same way as for an upgrade: each neighbour in turn order, then back to the
            // builder, followed by the optional Syphon and end turn.
            if (game.GamePhase != GamePhases.FirstBuildingPlacement)
            {
                List<Guid> neighbors = MapController.GetForeignNeighbors(game, selectedField.Id, false);
                neighbors = neighbors.OrderBy(guid => game.PlayerOrder.IndexOf(guid)).ToList();
                foreach (var neighbor in neighbors)
                {
                    game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction
                    {
                        NewPlayerId = neighbor
                    });
                    game.RoundDescription.EnqueuedActions.Add(new EarnNeighboringManaAction
                    {
                        TargetField = selectedField.Id
                    });
                }
                if (neighbors.Count > 0)
                {
                    game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction
                    {
                        NewPlayerId = activeplayer.Id
                    });
                    if (activeplayer.Faction == FactionType.Cultists ||
                        activeplayer.Faction == FactionType.Shapeshifters)
                        game.RoundDescription.EnqueuedActions.Add(new SyphonAction());
                    if (activeplayer.TakeTurnAfterSyphon)
                        game.RoundDescription.EnqueuedActions.Add(new EndTurnAction());
                }
            }

            // The builder's reachable fields are recalculated. Every other player then loses this
            // field from both their open range and their teleport range, because it is now
            // occupied.
            MapController.SetOpenFieldsInRange(game, activeplayer, false);
            for (int i = 0; i < game.PlayerGuidsSorted.Count; i++)
            {
                var otherguid = game.PlayerGuidsSorted[i];
                if (otherguid == activeplayer.Id) continue;
                game.Players[otherguid].OpenFieldsInRange.Remove(selectedField.Id);
                game.Players[otherguid].FieldsInTeleportRange.Remove(selectedField.Id);
            }

            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, true);
        }

        /// <summary>Gives a faction its land colour; the Ice and colourless factions build on it.</summary>
        internal static void SetFactionColor(Game game, FactionType faction, FieldColor fieldColor)
        {
            game.ReservedColors.Add(fieldColor);
            // Ice factions record the chosen colour as the one turned into Ice, and Ice itself
            // becomes reserved. Riverwalkers and Shapeshifters record it as both current and first
            // colour for Colorless and reserve Colorless. Other factions only reserve the chosen
            // colour.
            if (faction == FactionType.IceMaidens ||
                faction == FactionType.Yetis)
            {
                game.ColorToIce = fieldColor;
                game.ReservedColors.Add(FieldColor.Ice);
            }
            else if (faction == FactionType.Riverwalkers ||
                faction == FactionType.Shapeshifters)
            {
                game.ColorToColorless = fieldColor;
                game.FirstColorToColorless = fieldColor;
                game.ReservedColors.Add(FieldColor.Colorless);
                game.HasShapeshifters = faction == FactionType.Shapeshifters;
            }
        }

        /// <summary>
        /// Serves two purposes. Acolytes and Dragonlords use it to pick the single colour that
        /// becomes Volcano. Every other faction uses it to complete its faction choice with a land
        /// colour and pass the choice on to the next player in PlayerGuidsSorted.
        /// </summary>
        private static void CompleteSetVulcanColorAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            if (activeplayer.Faction == FactionType.Acolytes ||
                    activeplayer.Faction == FactionType.Dragonlords)
            {

                // The volcano colour can be set only once, and it must not already be reserved.
                // Both the colour and Volcano are reserved after that.
                if (game.ColorToVolcano != FieldColor.None)
                    throw new Exception($"Volcano color has already been set to: {game.ColorToVolcano}");
                var fieldColor = game.RoundDescription.SelectedColor;
                if (game.ReservedColors.Contains(fieldColor))
                    throw new Exception($"Cannot choose vulcan color: {fieldColor} because it has already been chosen. {string.Join(";", game.ReservedColors.Select(reservedColor => reservedColor.ToString()).ToArray())}");
                game.ReservedColors.Add(fieldColor);
                game.ReservedColors.Add(FieldColor.Volcano);
                game.ColorToVolcano = fieldColor;
                messageManager.DisplayVulcanColorChosen(game.ColorToVolcano);
                DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, true);
            }
            else
            {
                // Only the chosen colour is checked against ReservedColors. SetFactionColor then
                // adds any extra reservation, such as Ice or Colorless.
                var fieldColor = game.RoundDescription.SelectedColor;
                if (game.ReservedColors.Contains(fieldColor))
                    throw new Exception($"Can't give {fieldColor} to {game.RoundDescription.SelectedFaction} because someone else has it");
                FactionFactory.AddFactionToPlayer(game, activeplayer, game.RoundDescription.SelectedFaction);
                SetFactionColor(game, game.RoundDescription.SelectedFaction, fieldColor);

                // The next chooser is the player after this one in PlayerGuidsSorted. An index
                // equal to Count means everyone has chosen.
                var index = game.PlayerGuidsSorted.IndexOf(activeplayer.Id);
                index++;
                messageManager.DisplayPlayerChoseFaction(activeplayer.Id, game.RoundDescription.SelectedFaction);
                if (index < game.PlayerGuidsSorted.Count)
                {
                    
                    // In local games, or when an AI has just chosen, the next player is made
                    // current and asked directly. Time quotas are set only when the game is not a
                    // copy. Otherwise the switch and the choice are queued and this player's turn
                    // ends.
                    if (game.MetaGameInfos.GameType == GameType.Local ||
                        activeplayer.IsAI)
                    {
                        game.SetCurrentPlayer(game.PlayerGuidsSorted[index]);
                        if (!game.Copy)
                        {
                            TurnTimeHelper.SetPlayerTimeQuota(game, activeplayer.Id);
                            TurnTimeHelper.SetPlayerDueTime(game, game.GetCurrentPlayer());
                        }
                        CheckAndExecuteAction(new ChoseFactionAction(), game, game.Players[game.GetCurrentPlayer()], messageManager);
                    }
                    else
                    {
                        game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction
                        {
                            NewPlayerId = game.PlayerGuidsSorted[index]
                        });
                        game.RoundDescription.EnqueuedActions.Add(new ChoseFactionAction());
                        CheckAndExecuteAction(new EndTurnAction(), game, activeplayer, messageManager);
                    }
                }
                else
                {
                    // After the last choice, local or AI play moves straight into the volcano
                    // colour picking phase. Otherwise the turn simply ends.
                    if (game.MetaGameInfos.GameType == GameType.Local || activeplayer.IsAI)
                    {
                        game.GamePhase = GamePhases.VulcanCultureColorPicking;
                        GameLogicController.VulcanCultureColorPickingPhase(game, messageManager);
                    }
                    else
                        CheckAndExecuteAction(new EndTurnAction(), game, activeplayer, messageManager);
                }
            }
        }


        /// <summary>
        /// Adds up the resource dictionaries of every income action by resource type into one new
        /// action tagged with source. Example: {Coin: 2} and {Coin: 3, Priest: 1} give {Coin: 5,
        /// Priest: 1}. An empty list gives an empty dictionary.
        /// </summary>
        public static EarnRessourceAction MergeIncomeActions(Game game, Player player, List<EarnRessourceAction> incomeactions, IncomeSource source)
        {
            //Merge Income Actions
            var mergedincome = new EarnRessourceAction
            {
                RessourceDict = new Dictionary<RessourceType, int>()
            };
            foreach (var income in incomeactions)
            {
                foreach (var keyPair in income.RessourceDict)
                {
                    // A missing key starts at zero so that += can be used, and the source actions
                    // are left unchanged.
                    if (!mergedincome.RessourceDict.ContainsKey(keyPair.Key))
                        mergedincome.RessourceDict[keyPair.Key] = 0;
                    mergedincome.RessourceDict[keyPair.Key] += keyPair.Value;
                }
            }
            mergedincome.IncomeSource = source;
            return mergedincome;
        }

        /// <summary>
        /// Returns false as soon as any player holds exactly 10 in the given resource slot, and
        /// true otherwise, including when there are no players.
        /// </summary>
        public static bool NoOneInSpot10(Game game, RessourceType cult)
        {
            foreach (var playerPair in game.Players)
            {
                if (playerPair.Value.Ressources[(int)cult] == 10)
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Adds the current round's end-of-round reward to mergedincome in place. Only
        /// EarnRessourcePerRessource and EarnCoinPerPlacedPriest add anything. Any other type
        /// leaves the income as it is.
        /// </summary>
        public static void AddRoundIncomeToIncome(Game game, Player player, EarnRessourceAction mergedincome)
        {
            //RoundIncome
            var endOfRoundAction = game.Rounds[game.RoundIndex].EndRoundAction;
            if (endOfRoundAction.Type == ActionType.EarnRessourcePerRessource)
            {
                var endOfRoundIncome = (EarnRessourcePerRessourceAction)endOfRoundAction;
                // Integer division gives how many full groups of ReqAmount the player holds, so
                // ReqAmount must not be zero. Example: 7 of the resource with ReqAmount 2 gives 3,
                // and a reward of Coin 2 adds 6 coins.
                var amount = player.Ressources[(int)endOfRoundIncome.RessourceType] / endOfRoundIncome.ReqAmount;
                foreach (var ressource in endOfRoundIncome.RessourceDict)
                {
                    // Shovel rewards are left out of the merged income.
                    if (ressource.Key == RessourceType.Shovel) continue;
                    if (!mergedincome.RessourceDict.ContainsKey(ressource.Key))
                        mergedincome.RessourceDict[ressource.Key] = 0;
                    mergedincome.RessourceDict[ressource.Key] += amount * ressource.Value;
                }
            }
            else if (endOfRoundAction.Type == ActionType.EarnCoinPerPlacedPriest)
            {
                // Counts the priest slots this player owns across all four element tracks.
                // Example: 2 air slots and 1 fire slot with Amount 2 add 6 coins.
                var endOfRoundIncome = (EarnCoinPerPlacedPriestAction)endOfRoundAction;
                var amount = 0;
                foreach (var airslot in game.AirPriestSlots)
                {
                    if (airslot.Owner == player.Id)
                        amount++;
                }
                foreach (var earthslot in game.EarthPriestSlots)
                {
                    if (earthslot.Owner == player.Id)
                        amount++;
                }
                foreach (var fireslot in game.FirePriestSlots)
                {
                    if (fireslot.Owner == player.Id)
                        amount++;
                }
                foreach (var waterslot in game.WaterPriestSlots)
                {
                    if (waterslot.Owner == player.Id)
                        amount++;
                }
                if (!mergedincome.RessourceDict.ContainsKey(RessourceType.Coin))
                    mergedincome.RessourceDict[RessourceType.Coin] = 0;
                mergedincome.RessourceDict[RessourceType.Coin] += amount * endOfRoundIncome.Amount;
            }
        }
    }
}
