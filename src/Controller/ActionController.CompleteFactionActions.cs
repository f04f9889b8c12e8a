/*
 * Finishes pending player actions once the player's choice has been written into
 * game.RoundDescription (SelectedInteger, SelectedBool, SelectedRessource, SelectedFaction or
 * SelectedColor). Each Complete method reads that choice and, where needed, the pending
 * RoundDescription.ActionToComplete, then checks it and throws Exception on bad input. It then
 * changes the player's Ressources array, map fields or the game-wide color and city-bonus lists,
 * and reports the changes through the ITXMMessageManager. Later steps are scheduled in
 * RoundDescription.EnqueuedActions: Insert(0, ...) puts an action ahead of everything queued,
 * while Add puts it at the end. Every method except CompleteChoseFactionAction ends, if nothing
 * was thrown, by calling DoFollowupAction with docurrentfollowup: true.
 */
using System;
using System.Collections.Generic;
using garvoVo.BaseLogic.BaseController;
using garvoVo.BaseLogic.BaseModel;
using garvoVo.Logic.TXM.Controller.FactionCreators;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Controller
{
    public static partial class ActionController
    { 
        /// <summary>
        /// Places a house for the riverwalker placement: SelectedInteger is an index into
        /// Map.FieldsAsList, CheckPlayerFieldColor is called first, and a field with any building
        /// is rejected. Owner, OwnedFields and the Houses counter are updated around the payment,
        /// which comes from BuildHouseAction.PaymentDict. CheckForCity runs after ownership is
        /// recorded, so the new field can count toward a city.
        /// </summary>
        private static void CompleteRiverwalkerPlaceHouseAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            MapField selectedField;
            selectedField = game.Map.FieldsAsList[game.RoundDescription.SelectedInteger];

            PlayerController.CheckPlayerFieldColor(activeplayer, selectedField, game);
            if (selectedField.Building != BuildingType.None)
            {
                throw new Exception("Field is already occupied with: " + selectedField.Building);
            }
            selectedField.Building = BuildingType.House;
            selectedField.Owner = activeplayer.Id;
            activeplayer.OwnedFields.Add(selectedField.Id);

            ExecutePayment(activeplayer.BuildHouseAction.PaymentDict, game, activeplayer, messageManager);
            MapController.CheckForCity(game.Map, game, activeplayer, selectedField.Id, false);

            activeplayer.Ressources[(int)RessourceType.Houses]++;

            // Each foreign neighbor gets a pair of queued actions, a switch to that owner followed
            // by EarnNeighboringManaAction for this field. With neighbors A and B the queue grows
            // by [Change A, Earn, Change B, Earn], each pair appended at the end.
            List<Guid> foreignNeighbors = MapController.GetForeignNeighbors(game, selectedField.Id, false);
            foreach (Guid ownerId in foreignNeighbors)
            {
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction { NewPlayerId = ownerId });
                game.RoundDescription.EnqueuedActions.Add(new EarnNeighboringManaAction 
                {
                    TargetField = selectedField.Id
                });
            }

            // Only when some neighbor was found, a switch back to the active player is appended so
            // the later actions run for them. Cultists and Shapeshifters then get a SyphonAction,
            // and TakeTurnAfterSyphon appends an EndTurnAction after that.
            if (foreignNeighbors.Count > 0)
            {
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction { NewPlayerId = activeplayer.Id });
                if (activeplayer.Faction == FactionType.Cultists || activeplayer.Faction == FactionType.Shapeshifters)
                {
                    game.RoundDescription.EnqueuedActions.Add(new SyphonAction());
                }
                if (activeplayer.TakeTurnAfterSyphon)
                {
                    game.RoundDescription.EnqueuedActions.Add(new EndTurnAction());

                }
            }


            messageManager.DisplayPlaceBuilding(activeplayer.Id, selectedField.Id, BuildingType.House);
            // The active player's own open fields are recomputed. The loop then removes this
            // now-occupied field from every other player's OpenFieldsInRange and
            // FieldsInTeleportRange.
            MapController.SetOpenFieldsInRange(game, activeplayer, false);

            //remove from other open fields
            for (int j = 0; j < game.PlayerGuidsSorted.Count; j++)
            {
                Guid id = game.PlayerGuidsSorted[j];
                if (id == activeplayer.Id)
                { continue; }
                game.Players[id].OpenFieldsInRange.Remove(selectedField.Id);
                game.Players[id].FieldsInTeleportRange.Remove(selectedField.Id);
            }

            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, docurrentfollowup: true);
        }

        /// <summary>
        /// SelectedBool picks between the two ways of paying Amount power. With true, Amount tokens
        /// move from Power3 to Power1 and are reported as Power3 used. With false, Amount tokens
        /// are removed from the pools in the order Power1, Power2, Power3.
        /// </summary>
        private static void CompleteSpendOrBurnPowerAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            SpendOrBurnPowerAction Action = (SpendOrBurnPowerAction)game.RoundDescription.ActionToComplete;
            if (game.RoundDescription.SelectedBool)
            {
                activeplayer.Ressources[(int)RessourceType.Power1] += Action.Amount;
                activeplayer.Ressources[(int)RessourceType.Power3] -= Action.Amount;
                int[] AmountUsed = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                AmountUsed[(int)RessourceType.Power3] = Action.Amount;
                messageManager.DisplayPayedRessources(activeplayer.Id, AmountUsed);
            }
            else
            {
                // Example of the removal path: Amount 5 with Power1=2, Power2=2, Power3=4 empties
                // Power1 (3 left), empties Power2 (1 left), and ends with Power3=3. If all three
                // pools together hold less than Amount, the exception is thrown after Power1 and
                // Power2 have already been set to 0.
                int remainingAmount = Action.Amount;
                if (activeplayer.Ressources[(int)RessourceType.Power1] >= remainingAmount)
                {
                    activeplayer.Ressources[(int)RessourceType.Power1] -= remainingAmount;
                }
                else
                {
                    remainingAmount -= activeplayer.Ressources[(int)RessourceType.Power1];
                    activeplayer.Ressources[(int)RessourceType.Power1] = 0;
                    if (activeplayer.Ressources[(int)RessourceType.Power2] >= remainingAmount)
                    {
                        activeplayer.Ressources[(int)RessourceType.Power2] -= remainingAmount;
                    }
                    else
                    {
                        remainingAmount -= activeplayer.Ressources[(int)RessourceType.Power2];
                        activeplayer.Ressources[(int)RessourceType.Power2] = 0;
                        if (activeplayer.Ressources[(int)RessourceType.Power3] >= remainingAmount)
                        {
                            activeplayer.Ressources[(int)RessourceType.Power3] -= remainingAmount;
                        }
                        else
                        {
                            throw new Exception("Can't affort to throw away more power");
                        }
                    }
                }

                // The report lists the whole Amount under Power1, whichever pools it was actually
                // taken from.
                int[] AmountUsed = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                AmountUsed[(int)RessourceType.Power1] = Action.Amount;
                messageManager.DisplayPayedRessources(activeplayer.Id, AmountUsed);
            }
            DoFollowupAction(Action, game, activeplayer, messageManager, docurrentfollowup: true);
        }

        /// <summary>
        /// Pays Amount from the cult track in SelectedRessource. Only the four cult types are
        /// accepted, and a track holding less than Amount throws.
        /// </summary>
        private static void CompletePayChosenCultAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            PayChosenCultAction Action = (PayChosenCultAction)game.RoundDescription.ActionToComplete;
            if (game.RoundDescription.SelectedRessource != RessourceType.CultAir && game.RoundDescription.SelectedRessource != RessourceType.CultFire && game.RoundDescription.SelectedRessource != RessourceType.CultEarth && game.RoundDescription.SelectedRessource != RessourceType.CultWater)
            {
                throw new Exception("Player didn't choose a cult");
            }

            if (activeplayer.Ressources[(int)game.RoundDescription.SelectedRessource] < Action.Amount)
            {
                throw new Exception("Not enough cult to pay for action");
            }

            // The test is made before the subtraction, so only a track standing at exactly 10 at
            // the moment of paying appends an EarnRessourceAction worth one Key.
            if (activeplayer.Ressources[(int)game.RoundDescription.SelectedRessource] == 10)
            {
                game.RoundDescription.EnqueuedActions.Add(new EarnRessourceAction { RessourceDict = new Dictionary<RessourceType, int> { { RessourceType.Key, 1 } } });
            }

            activeplayer.Ressources[(int)game.RoundDescription.SelectedRessource] -= Action.Amount;
            int[] AmountUsed = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            AmountUsed[(int)game.RoundDescription.SelectedRessource] = Action.Amount;
            messageManager.DisplayPayedRessources(activeplayer.Id, AmountUsed);

            DoFollowupAction(Action, game, activeplayer, messageManager, docurrentfollowup: true);
        }

        /// <summary>
        /// SelectedInteger is passed to CheckForCity as the field to test. A false result throws,
        /// so the flag below is set only after a city was found. MermaidCityAction is read and
        /// cleared later in CompleteChoseCityBonusAction.
        /// </summary>
        private static void CompleteMermaidCityConnectionAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            bool Success = MapController.CheckForCity(game.Map, game, activeplayer, game.RoundDescription.SelectedInteger, false);
            if (!Success)
            {
                throw new Exception("Couldn't build a city for the mermaids!");
            }
            game.RoundDescription.MermaidCityAction = true;
            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, docurrentfollowup: true);
        }

        /// <summary>
        /// These four factions are not added here. A SetVulcanColorAction is run instead and the
        /// method returns, so the player order does not advance in this call.
        /// </summary>
        private static void CompleteChoseFactionAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            FactionType NewFaction = game.RoundDescription.SelectedFaction;
            if (NewFaction == FactionType.IceMaidens || NewFaction == FactionType.Yetis || NewFaction == FactionType.Riverwalkers || NewFaction == FactionType.Shapeshifters)
            {
                CheckAndExecuteAction(new SetVulcanColorAction(), game, activeplayer, messageManager);
                return;
            }
            FactionFactory.AddFactionToPlayer(game, activeplayer, NewFaction);
            // The next chooser is the entry after the active player in PlayerGuidsSorted. If the
            // active player is missing from the list, IndexOf gives -1 and the next index becomes
            // 0.
            int playerIndex = game.PlayerGuidsSorted.IndexOf(activeplayer.Id);
            playerIndex++;
            messageManager.DisplayPlayerChoseFaction(activeplayer.Id, NewFaction);
            if (playerIndex < game.PlayerGuidsSorted.Count)
            {
                // In server multiplayer, AIDebug, or when the choosing player is an AI, the next
                // player is made current at once and their ChoseFactionAction runs right away. A
                // run of AI players is therefore handled by nested calls. Unless game.Copy is set,
                // the outgoing player's time quota and the incoming player's due time are set.
                if(game.MetaGameInfos.GameType == GameType.ServerMultiplayer || activeplayer.IsAI || game.MetaGameInfos.GameType== GameType.AIDebug)
                {
                    game.SetCurrentPlayer(game.PlayerGuidsSorted[playerIndex]);
                    if (!game.Copy)
                    {
                        TurnTimeHelper.SetPlayerTimeQuota(game, activeplayer.Id);
                        TurnTimeHelper.SetPlayerDueTime(game, game.CurrentPlayer);
                    }
                    CheckAndExecuteAction(new ChoseFactionAction(), game, game.Players[game.GetCurrentPlayer()], messageManager);
                    return;
                }
                // In other cases the switch and the next choice are queued, and the current turn
                // is ended so that the queue carries on.
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction { NewPlayerId = game.PlayerGuidsSorted[playerIndex] });
                game.RoundDescription.EnqueuedActions.Add(new ChoseFactionAction());
                CheckAndExecuteAction(new EndTurnAction(), game, activeplayer, messageManager);
            }
            else
            {
                // When the last player in PlayerGuidsSorted has chosen, the direct modes switch
                // GamePhase to VulcanCultureColorPicking and start that phase at once, while other
                // modes only end the turn.
                if (game.MetaGameInfos.GameType == GameType.ServerMultiplayer || activeplayer.IsAI || game.MetaGameInfos.GameType == GameType.AIDebug)
                {
                    game.GamePhase = GamePhases.VulcanCultureColorPicking;
                    GameLogicController.VulcanCultureColorPickingPhase(game, messageManager);
                    return;
                }
                CheckAndExecuteAction(new EndTurnAction(), game, activeplayer, messageManager);
            }
        }

        /// <summary>
        /// Places a house by teleport, with the same field checks, city check and house counting as
        /// the riverwalker placement. The cost is built here instead of going through
        /// ExecutePayment.
        /// </summary>
        private static void CompleteTeleportAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            MapField selectedField;
            selectedField = game.Map.FieldsAsList[game.RoundDescription.SelectedInteger];

            PlayerController.CheckPlayerFieldColor(activeplayer, selectedField, game);
            if (selectedField.Building != BuildingType.None)
            {
                throw new Exception("Field is already occupied with: " + selectedField.Building);
            }
            selectedField.Building = BuildingType.House;
            selectedField.Owner = activeplayer.Id;
            activeplayer.OwnedFields.Add(selectedField.Id);

            MapController.CheckForCity(game.Map, game, activeplayer, selectedField.Id, false);
            activeplayer.Ressources[(int)RessourceType.Houses]++;

            messageManager.DisplayPlaceBuilding(activeplayer.Id, selectedField.Id, BuildingType.House);

            // The cost is a copy of TeleportCost, so the player's stored cost is left unchanged,
            // plus 1 Worker and 2 Coin, with keys created as 0 when absent.
            Dictionary<RessourceType, int> ToPayRessources = new Dictionary<RessourceType, int>(activeplayer.TeleportCost);
            if (!ToPayRessources.ContainsKey(RessourceType.Worker)) { ToPayRessources[RessourceType.Worker] = 0; }
            ToPayRessources[RessourceType.Worker] += 1;
            if (!ToPayRessources.ContainsKey(RessourceType.Coin)) { ToPayRessources[RessourceType.Coin] = 0; }
            ToPayRessources[RessourceType.Coin] += 2;

            // A Worker shortfall is paid in power at 3 per missing worker. Every worker held is
            // used first and recorded as paid.
            int[] AmountUsed = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            if (activeplayer.Ressources[(int)RessourceType.Worker] < ToPayRessources[RessourceType.Worker])
            {
                int OldWorkerAmount = activeplayer.Ressources[(int)RessourceType.Worker];
                ToPayRessources[RessourceType.Worker] -= activeplayer.Ressources[(int)RessourceType.Worker];
                activeplayer.Ressources[(int)RessourceType.Worker] = 0;
                int powerToPay = ToPayRessources[RessourceType.Worker] * 3;

                // Power3 counts one for one and Power2 counts half, because the remainder takes
                // two Power2 tokens per unit. Example: a shortfall of 1 worker needs 3 power; with
                // Power3=1 and Power2=5, 1 + 5/2 = 3 is enough.
                if (activeplayer.Ressources[(int)RessourceType.Power3] + (activeplayer.Ressources[(int)RessourceType.Power2] / 2) >= powerToPay)
                {
                    if (activeplayer.Ressources[(int)RessourceType.Power3] >= powerToPay)
                    {
                        int burnedPower = powerToPay;
                        activeplayer.Ressources[(int)RessourceType.Power3] -= burnedPower;
                        activeplayer.Ressources[(int)RessourceType.Power1] += burnedPower;
                        AmountUsed[(int)RessourceType.Worker] = OldWorkerAmount;
                        AmountUsed[(int)RessourceType.Power3] = burnedPower;
                    }
                    else
                    {
                        // Continuing the example: all of Power3 (1) is used, leaving 2, so Power2
                        // drops by 4 to 1 and Power1 rises by 1 + 2 = 3. Only the Worker and
                        // Power3 amounts go into AmountUsed.
                        int burnedPower = activeplayer.Ressources[(int)RessourceType.Power3];
                        powerToPay -= burnedPower;
                        int powerFromPool2 = powerToPay * 2;
                        activeplayer.Ressources[(int)RessourceType.Power3] -= burnedPower;
                        activeplayer.Ressources[(int)RessourceType.Power2] -= powerFromPool2;
                        activeplayer.Ressources[(int)RessourceType.Power1] += (burnedPower + powerToPay);
                        AmountUsed[(int)RessourceType.Worker] = OldWorkerAmount;
                        AmountUsed[(int)RessourceType.Power3] = burnedPower;
                    }
                }
                else
                {
                    throw new Exception("Not Enough Power");
                }
            }
            else
            {
                // With enough workers they are paid directly. The added 1 makes this amount at
                // least 1 unless TeleportCost holds a negative Worker value.
                if (ToPayRessources[RessourceType.Worker] > 0)
                {
                    activeplayer.Ressources[(int)RessourceType.Worker] -= ToPayRessources[RessourceType.Worker];
                    AmountUsed[(int)RessourceType.Worker] = ToPayRessources[RessourceType.Worker];
                }
            }

            // A Coin shortfall is covered the same way at 1 power per missing coin, after all held
            // coins are used.
            if (ToPayRessources[RessourceType.Coin] > activeplayer.Ressources[(int)RessourceType.Coin])
            {
                int OldCoinAmount = activeplayer.Ressources[(int)RessourceType.Coin];
                ToPayRessources[RessourceType.Coin] -= activeplayer.Ressources[(int)RessourceType.Coin];
                activeplayer.Ressources[(int)RessourceType.Coin] = 0;
                // A later shortfall writes AmountUsed[Power3] with its own burned amount,
                // replacing any value stored above.
                int powerToPay = ToPayRessources[RessourceType.Coin];
                if (activeplayer.Ressources[(int)RessourceType.Power3] + (activeplayer.Ressources[(int)RessourceType.Power2] / 2) >= powerToPay)
                {
                    if (activeplayer.Ressources[(int)RessourceType.Power3] >= powerToPay)
                    {
                        int burnedPower = powerToPay;
                        activeplayer.Ressources[(int)RessourceType.Power3] -= burnedPower;
                        activeplayer.Ressources[(int)RessourceType.Power1] += burnedPower;
                        AmountUsed[(int)RessourceType.Coin] = OldCoinAmount;
                        AmountUsed[(int)RessourceType.Power3] = burnedPower;
                    }
                    else
                    {
                        int burnedPower = activeplayer.Ressources[(int)RessourceType.Power3];
                        powerToPay -= burnedPower;
                        int powerFromPool2 = powerToPay * 2;
                        activeplayer.Ressources[(int)RessourceType.Power3] -= burnedPower;
                        activeplayer.Ressources[(int)RessourceType.Power2] -= powerFromPool2;
                        activeplayer.Ressources[(int)RessourceType.Power1] += (burnedPower + powerToPay);
                        AmountUsed[(int)RessourceType.Coin] = OldCoinAmount;
                        AmountUsed[(int)RessourceType.Power3] = burnedPower;
                    }
                }
                else
                {
                    throw new Exception("Not Enough Power");
                }
            }
            else
            {
                if (ToPayRessources[RessourceType.Coin] > 0)
                {
                    activeplayer.Ressources[(int)RessourceType.Coin] -= ToPayRessources[RessourceType.Coin];
                    AmountUsed[(int)RessourceType.Coin] = ToPayRessources[RessourceType.Coin];
                }
            }

            // Priests are charged only when TeleportCost lists them. A shortfall costs 5 power per
            // missing priest, and every priest paid is added to PriestsLeft.
            if (ToPayRessources.ContainsKey(RessourceType.Priest) && ToPayRessources[RessourceType.Priest] > activeplayer.Ressources[(int)RessourceType.Priest])
            {
                int OldPriestAmount = activeplayer.Ressources[(int)RessourceType.Priest];
                ToPayRessources[RessourceType.Priest] -= activeplayer.Ressources[(int)RessourceType.Priest];
                activeplayer.Ressources[(int)RessourceType.Priest] = 0;
                activeplayer.Ressources[(int)RessourceType.PriestsLeft] += OldPriestAmount;
                int powerToPay = ToPayRessources[RessourceType.Priest] * 5;
                if (activeplayer.Ressources[(int)RessourceType.Power3] + (activeplayer.Ressources[(int)RessourceType.Power2] / 2) >= powerToPay)
                {
                    if (activeplayer.Ressources[(int)RessourceType.Power3] >= powerToPay)
                    {
                        int burnedPower = powerToPay;
                        activeplayer.Ressources[(int)RessourceType.Power3] -= burnedPower;
                        activeplayer.Ressources[(int)RessourceType.Power1] += burnedPower;
                        AmountUsed[(int)RessourceType.Priest] = OldPriestAmount;
                        AmountUsed[(int)RessourceType.Power3] = burnedPower;
                    }
                    else
                    {
                        int burnedPower = activeplayer.Ressources[(int)RessourceType.Power3];
                        powerToPay -= burnedPower;
                        int powerFromPool2 = powerToPay * 2;
                        activeplayer.Ressources[(int)RessourceType.Power3] -= burnedPower;
                        activeplayer.Ressources[(int)RessourceType.Power2] -= powerFromPool2;
                        activeplayer.Ressources[(int)RessourceType.Power1] += (burnedPower + powerToPay);
                        AmountUsed[(int)RessourceType.Priest] = OldPriestAmount;
                        AmountUsed[(int)RessourceType.Power3] = burnedPower;
                    }
                }
                else
                {
                    throw new Exception("Not Enough Power");
                }
            }
            else
            {
                if (ToPayRessources.ContainsKey(RessourceType.Priest))
                {
                    activeplayer.Ressources[(int)RessourceType.Priest] -= ToPayRessources[RessourceType.Priest];
                    activeplayer.Ressources[(int)RessourceType.PriestsLeft] += ToPayRessources[RessourceType.Priest];
                    AmountUsed[(int)RessourceType.Priest] = ToPayRessources[RessourceType.Priest];
                }
            }

            // The report is sent only after all three resource checks pass. A throw in a later
            // check leaves the earlier payments and the placed house in place.
            messageManager.DisplayPayedRessources(activeplayer.Id, AmountUsed);

            // Same range refresh as for the riverwalker placement: own open fields are recomputed,
            // and the occupied field is removed from every other player's ranges.
            MapController.SetOpenFieldsInRange(game, activeplayer, false);

            //remove from other open fields
            for (int j = 0; j < game.PlayerGuidsSorted.Count; j++)
            {
                Guid id = game.PlayerGuidsSorted[j];
                if (id == activeplayer.Id)
                { continue; }
                game.Players[id].OpenFieldsInRange.Remove(selectedField.Id);
                game.Players[id].FieldsInTeleportRange.Remove(selectedField.Id);
            }

            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, docurrentfollowup: true);
        }

        /// <summary>
        /// SelectedInteger indexes AllCityBoni. A bonus with none left throws, and otherwise one
        /// copy is taken and the player is added to its Owners.
        /// </summary>
        private static void CompleteChoseCityBonusAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            CityBonus cityBonus = game.AllCityBoni[game.RoundDescription.SelectedInteger];
            if (cityBonus.BonusLeft < 1)
            {
                throw new Exception("No bonus left of type " + cityBonus.Id);
            }
            cityBonus.BonusLeft--; 
            cityBonus.Owners.Add(activeplayer.Id);
            // Each bonus action is inserted at index 0, so the bonus's actions end up reversed at
            // the front of the queue. Actions [A, B] become [B, A, ...].
            foreach (TXMActionBase Action in cityBonus.Actions)
            {
                game.RoundDescription.EnqueuedActions.Insert(0, Action);
            }
            activeplayer.Stats.CitiesBuilt++;
            messageManager.DisplayCityBonusSelected(activeplayer.Id,game.RoundDescription.SelectedInteger);
            // After a mermaid city, local games (NetworkGameInfos null) and network games newer
            // than v24 clear the flag. They then insert right after the bonus actions either an
            // EndTurnAction, when WaitingForEndTurn is set, or a PlayerTurnAction, when none is
            // queued. Other network games clear the flag and append a PlayerTurnAction at the end.
            if (game.RoundDescription.MermaidCityAction)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > TutelAriVersions.v24)
                {
                    game.RoundDescription.MermaidCityAction = false;

                    if (game.RoundDescription.WaitingForEndTurn) {
                        game.RoundDescription.EnqueuedActions.Insert(cityBonus.Actions.Count, new EndTurnAction());
                    }
                    else if (game.RoundDescription.EnqueuedActions.FindIndex(c => c.Type == ActionType.PlayerTurn) < 0)
                    {
                        game.RoundDescription.EnqueuedActions.Insert(cityBonus.Actions.Count, new PlayerTurnAction { Id = activeplayer.Id });
                    }
                }
                else
                {
                    game.RoundDescription.MermaidCityAction = false;
                    game.RoundDescription.EnqueuedActions.Add(new PlayerTurnAction { Id = activeplayer.Id });
                }
            }
            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, docurrentfollowup: true);
        }

        /// <summary>
        /// Replaces the color held in ColorToColorless with SelectedColor. Keeping the current
        /// color is refused. A color reserved by anything other than the ice and volcano colors is
        /// refused as well.
        /// </summary>
        private static void CompleteChangeColorAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            if (game.ColorToColorless == game.RoundDescription.SelectedColor)
            {
                throw new Exception("Can't change to color already chosen");
            }
            // The check runs on a copy, so removing the ice and volcano colors never touches
            // game.ReservedColors. List.Remove drops only the first copy of each.
            List<FieldColor> ForbiddenColors = new List<FieldColor>(game.ReservedColors);
            ForbiddenColors.Remove(game.ColorToIce);
            ForbiddenColors.Remove(game.ColorToVolcano);
            if (ForbiddenColors.Contains(game.RoundDescription.SelectedColor))
            {
                throw new Exception("Can't change to reserved color");
            }
            // The old color is released and the new one reserved, which keeps ReservedColors in
            // step with ColorToColorless.
            game.ReservedColors.Remove(game.ColorToColorless);
            game.ColorToColorless = game.RoundDescription.SelectedColor;
            game.ReservedColors.Add(game.ColorToColorless);
            messageManager.DisplayHomeColorChanged(activeplayer.Id, activeplayer.Homefield);
            // The change costs 5 power. With fewer than 5 in Power3 the player cannot spend, so 5
            // are removed at once from Power1, then Power2, then Power3, as in the removal path of
            // CompleteSpendOrBurnPowerAction. Otherwise a SpendOrBurnPowerAction of 5 is put at
            // the front of the queue so the player chooses.
            if (activeplayer.Ressources[(int)RessourceType.Power3] < 5)
            {
                int remainingAmount = 5;
                if (activeplayer.Ressources[(int)RessourceType.Power1] >= remainingAmount)
                {
                    activeplayer.Ressources[(int)RessourceType.Power1] -= remainingAmount;
                }
                else
                {
                    remainingAmount -= activeplayer.Ressources[(int)RessourceType.Power1];
                    activeplayer.Ressources[(int)RessourceType.Power1] = 0;
                    if (activeplayer.Ressources[(int)RessourceType.Power2] >= remainingAmount)
                    {
                        activeplayer.Ressources[(int)RessourceType.Power2] -= remainingAmount;
                    }
                    else
                    {
                        remainingAmount -= activeplayer.Ressources[(int)RessourceType.Power2];
                        activeplayer.Ressources[(int)RessourceType.Power2] = 0;
                        if (activeplayer.Ressources[(int)RessourceType.Power3] >= remainingAmount)
                        {
                            activeplayer.Ressources[(int)RessourceType.Power3] -= remainingAmount;
                        }
                        else
                        {
                            throw new Exception("Can't affort to throw away more power");
                        }
                    }
                }
                int[] AmountUsed = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                AmountUsed[(int)RessourceType.Power1] = 5;
                messageManager.DisplayPayedRessources(activeplayer.Id, AmountUsed);
            }
            else
            {
                game.RoundDescription.EnqueuedActions.Insert(0, new SpendOrBurnPowerAction { Amount = 5 });
            }

            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, docurrentfollowup: true);
        }

        /// <summary>
        /// Costs 1 coin, or 2 when SelectedColor is reserved by anything other than the ice and
        /// volcano colors. The coin check comes before the ability is granted.
        /// </summary>
        private static void CompleteAddPlacementSpecialAbilityAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            int Costs = 1;
            if (game.ReservedColors.Contains(game.RoundDescription.SelectedColor) && game.RoundDescription.SelectedColor != game.ColorToIce && game.RoundDescription.SelectedColor != game.ColorToVolcano)
            {
                Costs = 2;
            }

            if (Costs > activeplayer.Ressources[(int)RessourceType.Coin])
            {
                throw new Exception("Cant afford the additional riverwalker cost");
            }

            // Each of the seven terrain colors maps to its CanBuildOn ability, and asking for an
            // ability already owned throws. Other colors add no ability.
            switch (game.RoundDescription.SelectedColor)
            {
                case FieldColor.Desert:
                    if (activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnDesert))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Desert);
                    }
                    activeplayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnDesert);
                    break;
                case FieldColor.Fields:
                    if (activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnFields))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Fields);
                    }
                    activeplayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnFields);
                    break;
                case FieldColor.Forest:
                    if (activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnForest))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Forest);
                    }
                    activeplayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnForest);
                    break;
                case FieldColor.Lake:
                    if (activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnLake))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Lake);
                    }
                    activeplayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnLake);
                    break;
                case FieldColor.Mountain:
                    if (activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnMountain))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Mountain);
                    }
                    activeplayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnMountain);
                    break;
                case FieldColor.Wasteland:
                    if (activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnWasteland))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Wasteland);
                    }
                    activeplayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnWasteland);
                    break;
                case FieldColor.Swamp:
                    if (activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnSwamp))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Swamp);
                    }
                    activeplayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnSwamp);
                    break;
                default:
                    break;
            }
            messageManager.DisplayNewBuildSpecialAbility(activeplayer.Id, game.RoundDescription.SelectedColor);
            // After the coin is paid, PriestsLeft rises by one. Open fields are recomputed because
            // the new ability can change which fields are in range.
            activeplayer.Ressources[(int)RessourceType.Coin] -= Costs;
            int[] AmountUsed = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            AmountUsed[(int)RessourceType.Coin] = Costs;
            activeplayer.Ressources[(int)RessourceType.PriestsLeft]++;
            MapController.SetOpenFieldsInRange(game, activeplayer, false);

            messageManager.DisplayPayedRessources(activeplayer.Id, AmountUsed);
            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, docurrentfollowup: true);
        }

        /// <summary>
        /// Checks that SelectedRessource is one of the four cult types. It then puts an
        /// EarnRessourceAction for Action.Amount on that track, tagged IncomeSource.Cult, at the
        /// front of the queue, so the track rises when that queued action runs.
        /// </summary>
        private static void CompleteEarnChosenCultAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            EarnChosenCultAction Action = (EarnChosenCultAction)game.RoundDescription.ActionToComplete;
            if (game.RoundDescription.SelectedRessource != RessourceType.CultAir && game.RoundDescription.SelectedRessource != RessourceType.CultFire && game.RoundDescription.SelectedRessource != RessourceType.CultEarth && game.RoundDescription.SelectedRessource != RessourceType.CultWater)
            {
                throw new Exception("Player didn't choose a cult");
            }

            EarnRessourceAction action = new EarnRessourceAction { RessourceDict = new Dictionary<RessourceType, int> { { game.RoundDescription.SelectedRessource, Action.Amount } }, IncomeSource = IncomeSource.Cult };
            game.RoundDescription.EnqueuedActions.Insert(0, action);

            DoFollowupAction(Action, game, activeplayer, messageManager, docurrentfollowup: true);
        }
        
    }
}
