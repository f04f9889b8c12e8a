/*
 * A scripted computer player answers each game prompt by taking the first acceptable option in a
 * fixed priority order and sending it back through the ITXMMessageManager request that matches the
 * prompt. Each method reads the Game and Player state, then sends one request, throws, or in a few
 * cases sends nothing when no candidate turns up. PlayerTurn drives the main turn: it walks a
 * ladder of ship upgrade, shovel upgrade, faction actions, power actions from index 5 onward,
 * building upgrades and terraforming, and takes the first step whose preconditions all evaluate
 * true, passing otherwise. A terraform is then settled in two later prompts, ChooseTerraformField
 * for the target and ChooseTerraformColor for the resulting color. Four of the prompts are not
 * handled and throw NotSupportedException.
 */
using garvoVo.BaseLogic.AI;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.AI
{
    /// <summary>
    /// Implements ItxmAI with first-match rules only, so the same game state always yields the same
    /// answer.
    /// </summary>
    public class TXMTestAI : ItxmAI
    {
        /// <summary>
        /// Picks the first of the seven listed colors that no one has reserved, in list order
        /// Desert, Fields, Forest, Lake, Mountain, Swamp, Wasteland. If all seven are reserved the
        /// list is empty and TempList[0] throws ArgumentOutOfRangeException.
        /// </summary>
        public void ChooseVulcanColor(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<FieldColor> TempList = new List<FieldColor>() { FieldColor.Desert, FieldColor.Fields, FieldColor.Forest, FieldColor.Lake, FieldColor.Mountain, FieldColor.Swamp, FieldColor.Wasteland};
            foreach (FieldColor EachReservedFieldColor in game.ReservedColors)
            {
                // List.Remove deletes one match and simply returns false for a color not in the
                // list, so repeated or foreign entries in ReservedColors do no harm.
                TempList.Remove(EachReservedFieldColor);

            }
            messageManager.RequestCompleteChooseColor(TempList[0], player.Id);
        }
        /// <summary>
        /// Places the house on the first unowned field, in FieldsAsList order, whose color matches
        /// the player's effective home color, and sends that field's Id. If no such field exists,
        /// no request is sent.
        /// </summary>
        public void PlaceHouseFreely(Game game, Player player, ITXMMessageManager messageManager)
        {
            FieldColor TempColor = player.Homefield;
            // Volcano and Ice homes have no map color of their own, so they are swapped for the
            // color the game has assigned to them before the map is searched.
            if (TempColor == FieldColor.Volcano)
                TempColor = game.ColorToVolcano;
            if (TempColor == FieldColor.Ice)
                TempColor = game.ColorToIce;
            foreach (MapField EachMapField in game.Map.FieldsAsList)
            {
                if (EachMapField.Owner == Guid.Empty && EachMapField.Color == TempColor)
                {
                    messageManager.RequestCompleteChooseInteger(EachMapField.Id, player.Id);
                    return;
                }
            }
        }
        /// <summary>
        /// Sends the Id of the first round scroll with no current owner; sends nothing if every
        /// scroll is owned.
        /// </summary>
        public void ExchangeScroll(Game game, Player player, ITXMMessageManager messageManager)
        {
            foreach (RoundScroll EachRoundScroll in game.RoundScrolls)
            {
                if (EachRoundScroll.CurrentOwner == Guid.Empty)
                {
                    messageManager.RequestCompleteChooseInteger(EachRoundScroll.Id, player.Id);
                    return;
                }
            }
        }
        /// <summary>
        /// Sends the key of the first miracle, in the dictionary's enumeration order, that this
        /// player has not claimed and that still has UsageAmount above 0. If none qualifies,
        /// nothing is sent.
        /// </summary>
        public void ChoseMiracle(Game game, Player player, ITXMMessageManager messageManager)
        {
            foreach (KeyValuePair<int, Miracle> EachPair in game.AllMiracles)
            {
                if (!player.ClaimedMiracles.Contains(EachPair.Key) && EachPair.Value.UsageAmount > 0)
                {
                    messageManager.RequestCompleteChooseInteger(EachPair.Key, player.Id);
                    return;
                }
            }
        }
        /// <summary>
        /// Makes exactly one turn decision and returns after the first request it sends. Each
        /// candidate is tested by evaluating its preconditions in order and stopping at the first
        /// one that fails; a candidate with an empty precondition list counts as allowed.
        /// RequestPass is the fallback when nothing qualifies.
        /// </summary>
        public void PlayerTurn(Game game, Player player, ITXMMessageManager messageManager)
        {
            // Guards against being asked for a move after the game is over.
            if (game.MetaGameInfos.GameEnded)
            {
                throw new Exception("Game already ended");
            }

            //Upgrading ship if possible and the is still room
            if (player.UpgradeBoatActions != null && player.UpgradeBoatActions.Count > player.CurrentBoat - player.MinBoat)
            {
                // CurrentBoat - MinBoat is the number of upgrades already taken and indexes the
                // next one. For example, with MinBoat 1 and CurrentBoat 2 it reads
                // UpgradeBoatActions[1]. The Count check just above keeps that index in range once
                // every upgrade is used.
                bool DoUpgradeShip = true;
                foreach (PreconditionBase EachPreCondition in player.UpgradeBoatActions[player.CurrentBoat - player.MinBoat].Preconditions)
                {
                    if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true)){
                        DoUpgradeShip = false;
                        break;
                    }
                }

                if (DoUpgradeShip)
                {
                    messageManager.RequestUpgradeShip(player.Id);
                    return;
                }
            }

            //Upgrading Shovels if possible
            if (player.UpgradeShovelAction != null)
            {
                // A null UpgradeShovelAction skips this step entirely; otherwise the behavior
                // matches the ship upgrade.
                bool DoUpgradeShovel = true;
                foreach (PreconditionBase EachPreCondition in player.UpgradeShovelAction.Preconditions)
                {
                    if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                    {
                        DoUpgradeShovel = false;
                        break;
                    }
                }

                if (DoUpgradeShovel)
                {
                    messageManager.RequestUpgradeShovel(player.Id);
                    return;
                }
            }
            //Stuff from factions
            for(int i = 0;i < player.AdditionalActions.Count;i++) {
                // The loop position i, not an action Id, is what RequestSpecialAction receives, so
                // it must match the order of AdditionalActions. Exhausted actions are skipped
                // before their preconditions are checked.
                TXMActionBase each = player.AdditionalActions[i];
                if (!each.Exhausted)
                {
                    bool doTheAction = true;
                    foreach (PreconditionBase EachPreCondition in each.Preconditions)
                    {
                        if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                        {
                            doTheAction = false;
                            break;
                        }
                    }

                    if (doTheAction)
                    {
                        messageManager.RequestSpecialAction(player.Id, i, false);
                        return;
                    }
                }
            }
            //Power Actions, dont care about anything except Actionse 6-9
            for (int i = 5; i < game.PowerActions.Count; i++)
            {
                // Starting at 5 means zero-based indices 0 to 4 are never considered; index 5 is
                // the sixth action. The index i is sent as the power action's identifier.
                TXMActionBase each = game.PowerActions[i];
                if (!each.Exhausted)
                {
                    bool doTheAction = true;
                    foreach (PreconditionBase EachPreCondition in each.Preconditions)
                    {
                        if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                        {
                            doTheAction = false;
                            break;
                        }
                    }

                    if (doTheAction)
                    {
                        messageManager.RequestPowerAction(player.Id, i);
                        return;
                    }
                }
            }
            //Prioritizing level up structures.
            //Prioritize Castle and Sanctuary, over Tradehouse and Temple
            bool doTheUpgrade = true;

            // The four building upgrades are tried in the fixed order Castle, Sanctuary,
            // Tradehouse, Temple, and the first one whose preconditions all pass is requested.
            foreach (PreconditionBase EachPreCondition in player.BuildCastleAction.Preconditions)
            {
                if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                {
                    doTheUpgrade = false;
                    break;
                }
            }
            if (doTheUpgrade)
            {
                messageManager.RequestUpgradeBuilding(player.Id, BuildingType.Castle);
                return;
            }
            // The flag must be set back to true before each building check, because a failed
            // earlier check leaves it false and would otherwise block every later upgrade.
            doTheUpgrade = true;
            foreach (PreconditionBase EachPreCondition in player.BuildSanctuaryAction.Preconditions)
            {
                if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                {
                    doTheUpgrade = false;
                    break;
                }
            }
            if (doTheUpgrade)
            {
                messageManager.RequestUpgradeBuilding(player.Id, BuildingType.Sanctuary);
                return;
            }
            doTheUpgrade = true;
            foreach (PreconditionBase EachPreCondition in player.BuildTradeHouseAction.Preconditions)
            {
                if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                {
                    doTheUpgrade = false;
                    break;
                }
            }
            if (doTheUpgrade)
            {
                messageManager.RequestUpgradeBuilding(player.Id, BuildingType.Tradehouse);
                return;
            }
            doTheUpgrade = true;
            foreach (PreconditionBase EachPreCondition in player.BuildTempleAction.Preconditions)
            {
                if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                {
                    doTheUpgrade = false;
                    break;
                }
            }
            if (doTheUpgrade)
            {
                messageManager.RequestUpgradeBuilding(player.Id, BuildingType.Temple);
                return;
            }
            // TempBool begins as whether any open field is in range. It stays true only if both
            // the terraform preconditions and the house preconditions also pass.
            bool TempBool = player.OpenFieldsInRange.Count != 0;
            if (player.TerraformAction != null & TempBool)
            {
                foreach (PreconditionBase EachPreCondition in player.TerraformAction.Preconditions)
                {
                    if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                    {
                        TempBool = false;
                        break;
                    }
                }

                // The house checks skip preconditions of type FactionColorAvailaible and apply all
                // others. A terraform is therefore chosen only when a house could be paid for
                // afterwards.
                foreach (PreconditionBase EachPreCondition in player.BuildHouseAction.Preconditions)
                {
                    if (EachPreCondition.Type == PreconditionType.FactionColorAvailaible)
                        continue;

                    if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                    {
                        TempBool = false;
                        break;
                    }
                }
            }
            else
            {
                // A terraform cannot be requested without a terraform action or without an open
                // field in range.
                TempBool = false;
            }
            // The game-ended check is repeated just before the terraform or pass request is sent.
            if (game.MetaGameInfos.GameEnded)
            {
                throw new Exception("Game already ended");
            }
            if (TempBool)
            {
                messageManager.RequestTerraform(player.Id);
                return;
            }
            // Reached only when every earlier candidate failed its checks.
            messageManager.RequestPass(player.Id);
        }
        /// <summary>
        /// When upgrading to a Tradehouse, prefers a field holding fromBuilding that has at least
        /// one neighbor reported by GetForeignNeighbors. Otherwise, or for any other target, it
        /// takes the first owned field holding fromBuilding, and throws if there is none. The value
        /// sent is the OwnedFields entry, the same number used here as an index into FieldsAsList.
        /// </summary>
        public void ChoseBuildingToUpgrade(BuildingType fromBuilding, BuildingType toBuilding, Game game, Player player, ITXMMessageManager messageManager)
        {
            if(toBuilding == BuildingType.Tradehouse)
            {
                foreach (int EachOwnedFieldIndex in player.OwnedFields)
                {
                    MapField EachField = game.Map.FieldsAsList[EachOwnedFieldIndex];
                    if (EachField.Building != fromBuilding)
                        continue;
                    List<Guid> TempList = MapController.GetForeignNeighbors(game, EachField.Id, true);

                    if (TempList.Count > 0)
                    {
                        messageManager.RequestCompleteChooseInteger(EachOwnedFieldIndex, player.Id);
                        return;
                    }
                }
            }
            foreach (int EachOwnedFieldIndex in player.OwnedFields)
            {
                MapField EachField = game.Map.FieldsAsList[EachOwnedFieldIndex];
                if(EachField.Building == fromBuilding) { 
                    messageManager.RequestCompleteChooseInteger(EachOwnedFieldIndex, player.Id);
                    return;
                }
            }
            throw new Exception("AI couldnt find a field with a " + fromBuilding);
        }

        /// <summary>
        /// Always answers yes to an optional effect; the localization text and value are not read.
        /// </summary>
        public void Optional(string locaString, int locaValue, Game game, Player player, ITXMMessageManager messageManager)
        {
            //Just do it
            messageManager.RequestCompleteChooseBoolean(true, player.Id);
        }

        /// <summary>
        /// Scans the priest slots one position at a time across all four cults, in the order Air,
        /// Earth, Fire, Water at slot 0, then slot 1, and so on. For example, if Air slot 0 is
        /// owned and Earth slot 0 is free, it sends CultEarth before looking at any slot 1. Each
        /// slot array needs at least four entries. Once all sixteen checked slots are owned, it
        /// falls back to CultAir.
        /// </summary>
        public void PlacePriestForCult(Game game, Player player, ITXMMessageManager messageManager)
        {
            for(int i = 0;i<4;i++)
            {
                if (game.AirPriestSlots[i].Owner == Guid.Empty)
                {
                    messageManager.RequestCompleteChooseRessource(RessourceType.CultAir, player.Id);
                    return;
                }
                if (game.EarthPriestSlots[i].Owner == Guid.Empty)
                {
                    messageManager.RequestCompleteChooseRessource(RessourceType.CultEarth, player.Id);
                    return;
                }
                if(game.FirePriestSlots[i].Owner == Guid.Empty)
                {
                    messageManager.RequestCompleteChooseRessource(RessourceType.CultFire, player.Id);
                    return;
                }
                if(game.WaterPriestSlots[i].Owner == Guid.Empty)
                {
                    messageManager.RequestCompleteChooseRessource(RessourceType.CultWater, player.Id);
                    return;
                }
            }
            messageManager.RequestCompleteChooseRessource(RessourceType.CultAir, player.Id);
        }

        /// <summary>
        /// Always chooses the Air cult, whatever the player holds.
        /// </summary>
        public void SpendPriestForCult(Game game, Player player, ITXMMessageManager messageManager)
        {
            messageManager.RequestCompleteChooseRessource(RessourceType.CultAir, player.Id);
        }

        /// <summary>
        /// Picks the first owned field, in OwnedFields order, that has a bridge id whose Locked
        /// entry is true, and sends that field's Id together with the bridge id. If none is found,
        /// nothing is sent.
        /// </summary>
        public void PlaceBridge(Game game, Player player, ITXMMessageManager messageManager)
        {
            //Dont really care for this. 
            foreach (var i in player.OwnedFields)
            {
                MapField Items = game.Map.FieldsAsList[i];

                foreach (var j in Items.BridgesIds)
                {
                    if (Items.Locked[j])
                    {
                        messageManager.RequestCompleteChooseInteger2(Items.Id, j, player.Id);
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// Chooses a target in tiers: a home-color field, but only when it is not the end of the
        /// round and a house can be paid for; then fields one terraform step from home; then two;
        /// then three or four. Each tier returns the first match in OpenFieldsInRange order.
        /// </summary>
        public void ChooseTerraformField(Game game, Player player, ITXMMessageManager messageManager, bool EndOfRound)
        {
            List<int> OpenFieldInRangeIds = player.OpenFieldsInRange;
            //We can place in Home Color, if its not the end of the round and we can pay for it
            bool canPayHouse = true;
            // Evaluated once up front so the affordability check is not repeated for every field
            // in the first tier.
            foreach (PreconditionBase EachPreCondition in player.BuildHouseAction.Preconditions)
            {
                if (!PreconditionController.EvaluatePrecondition(EachPreCondition, game, player, true))
                {
                    canPayHouse = false;
                    break;
                }
            }

            foreach (int i in OpenFieldInRangeIds) {

                MapField EachField = game.Map.FieldsAsList[i];
                if (EachField.Color == player.Homefield && !EndOfRound && canPayHouse)
                {
                    messageManager.RequestCompleteChooseInteger(EachField.Id, player.Id);
                    return;
                }
            }
            //Then prioritize a 1 step
            foreach (int i in OpenFieldInRangeIds)
            {

                MapField EachField = game.Map.FieldsAsList[i];
                // GetTerraformSteps measures the distance from the player's home color to the
                // field's current color.
                if (MapController.GetTerraformSteps(player.Homefield, EachField.Color, game) == 1)
                {
                    messageManager.RequestCompleteChooseInteger(EachField.Id, player.Id);
                    return;
                }
            }
            //Then prioritize a 2 step
            foreach (int i in OpenFieldInRangeIds)
            {

                MapField EachField = game.Map.FieldsAsList[i];
                if (MapController.GetTerraformSteps(player.Homefield, EachField.Color, game) == 2)
                {
                    messageManager.RequestCompleteChooseInteger(EachField.Id, player.Id);
                    return;
                }
            }
            //Then prioritize a 3 or 4 step
            foreach (int i in OpenFieldInRangeIds)
            {

                MapField EachField = game.Map.FieldsAsList[i];
                // If no field matches any tier, the fallback sends the first entry of
                // OpenFieldsInRange itself, which throws when the list is empty.
                if (MapController.GetTerraformSteps(player.Homefield, EachField.Color, game) == 3 || MapController.GetTerraformSteps(player.Homefield, EachField.Color, game) == 4)
                {
                    messageManager.RequestCompleteChooseInteger(EachField.Id, player.Id);
                    return;
                }
            }
            //If we reach this, we just take the first we can reach
            messageManager.RequestCompleteChooseInteger(OpenFieldInRangeIds[0], player.Id);
        }

        /// <summary>
        /// Decides which color the chosen field becomes, comparing the steps still to pay against
        /// what the player can afford. Only when the full change to home color can't be afforded
        /// does it ask GetBestTerraformColor for a color reachable with the shovels available.
        /// </summary>
        public void ChooseTerraformColor(Game game, Player player, ITXMMessageManager messageManager, int fieldid, int freeshovels, bool endOfRound)
        {
            MapField TargetField = game.Map.FieldsAsList[fieldid];
            // The steps left after free shovels are applied: a field 3 steps from home with 1 free
            // shovel leaves 2 to pay. Zero or less means the free shovels cover the whole change.
            int TerraformSteps = MapController.GetTerraformSteps(player.Homefield, TargetField.Color, game);
            TerraformSteps -= freeshovels;

            if (TerraformSteps <= 0)
            {
                messageManager.RequestCompleteChooseColor(player.Homefield, player.Id);
                return;
            }

            // At the end of the round only the free shovels are spent, so the best color is chosen
            // with freeshovels alone and no resources are counted.
            if (endOfRound)
            {
                //Get best terraformcolor
                FieldColor BestColor = MapController.GetBestTerraformColor(game, TargetField, player.Homefield, freeshovels);
                messageManager.RequestCompleteChooseColor(BestColor, player.Id);
                return;
            }
            //Otherwise, we get home color if we can pay for it
            if (player.Faction != FactionType.Darklings)
            {
                // For every faction except Darklings, each remaining step costs ShovelWorkerCost
                // workers.
                int cost = TerraformSteps * (player.ShovelWorkerCost);

                // The budget is Workers plus (ManaPool2 / 2 + ManaPool3) / 3, using integer
                // division. Example: Workers 4, ManaPool2 5, ManaPool3 4 gives 5/2 = 2, then
                // (2+4)/3 = 2, so the budget is 6. That covers 2 steps at a ShovelWorkerCost of 3,
                // so home color is chosen.
                if (player.Ressources[(int)RessourceType.Workers] + (player.Ressources[(int)RessourceType.ManaPool2] / 2 + player.Ressources[(int)RessourceType.ManaPool3]) / 3 >= cost)
                {
                    messageManager.RequestCompleteChooseColor(player.Homefield, player.Id);
                    return;
                }
                else
                {
                    // When home color is out of reach, the shovels that can be bought are the
                    // budget divided by ShovelWorkerCost, rounded down, plus the free shovels. For
                    // example, a budget of 5 at cost 3 buys 1, and with 1 free shovel that gives
                    // 2.
                    int freeShovelAmount = freeshovels + ((player.Ressources[(int)RessourceType.Workers] + (player.Ressources[(int)RessourceType.ManaPool2] / 2 + player.Ressources[(int)RessourceType.ManaPool3]) / 3) / (player.ShovelWorkerCost));
                    FieldColor NewColor = MapController.GetBestTerraformColor(game, TargetField, player.Homefield, freeShovelAmount);
                    messageManager.RequestCompleteChooseColor(NewColor, player.Id);
                    return;
                }
            }
            else
            {
                // For Darklings, priests plus (ManaPool2 / 2 + ManaPool3) / 5 are compared
                // directly with the steps, one unit per step. Example: Priest 1, ManaPool2 4,
                // ManaPool3 3 gives 4/2 = 2, then (2+3)/5 = 1, for 2 units, enough for 2 steps.
                if (player.Ressources[(int)RessourceType.Priest] + (player.Ressources[(int)RessourceType.ManaPool2] / 2 + player.Ressources[(int)RessourceType.ManaPool3]) / 5 >= TerraformSteps)
                {
                    messageManager.RequestCompleteChooseColor(player.Homefield, player.Id); 
                    return;
                }
                else
                {
                    // Same budget as the check above, added to the free shovels as the number of
                    // steps GetBestTerraformColor may use.
                    int freeShovelAmount = freeshovels + (player.Ressources[(int)RessourceType.Priest] + (player.Ressources[(int)RessourceType.ManaPool2] / 2 + player.Ressources[(int)RessourceType.ManaPool3]) / 5);
                    FieldColor NewColor = MapController.GetBestTerraformColor(game, TargetField, player.Homefield, freeShovelAmount);
                    messageManager.RequestCompleteChooseColor(NewColor, player.Id);
                    return;
                }
            }
        }

        /// <summary>
        /// Picks the first cult, in the order Air, Earth, Fire, Water, whose current value plus
        /// amount stays below 10. For example, Air at 8 with amount 2 reaches 10, so Earth is
        /// checked next. If all four would reach 10, Air is sent anyway.
        /// </summary>
        public void EarnChosenCult(Game game, Player player, ITXMMessageManager messageManager, int amount)
        {
            //Just prioritize Cult Air, it must never break, until its gone, after that it doesn't matter which one
            if(player.Ressources[(int)RessourceType.CultAir] + amount < 10)
            {
                messageManager.RequestCompleteChooseRessource(RessourceType.CultAir, player.Id);
                return;
            }
            //Earth, priest so soon as possible
            if(player.Ressources[(int)RessourceType.CultEarth] + amount < 10)
            {
                messageManager.RequestCompleteChooseRessource(RessourceType.CultEarth, player.Id);
                return;
            }
            //Cult then doesn't matter
            if(player.Ressources[(int)RessourceType.CultFire] + amount < 10)
            {
                messageManager.RequestCompleteChooseRessource(RessourceType.CultFire, player.Id);
                return;
            }
            if(player.Ressources[(int)RessourceType.CultWater] + amount < 10)
            {
                messageManager.RequestCompleteChooseRessource(RessourceType.CultWater, player.Id);
                return;
            }
            messageManager.RequestCompleteChooseRessource(RessourceType.CultAir, player.Id);
        }

        /// <summary>
        /// Returns the color of the first CanBuildOn ability the player already holds, checked from
        /// Desert through Wasteland, and throws if the player holds none of the seven.
        /// </summary>
        public void ChooseNewPlacementSpecialAbility(Game game, Player player, ITXMMessageManager messageManager)
        {
            if (player.SpecialAbilities.Contains(SpecialAbility.CanBuildOnDesert))
            {
                messageManager.RequestCompleteChooseColor(FieldColor.Desert, player.Id);
                return;
            }
            if (player.SpecialAbilities.Contains(SpecialAbility.CanBuildOnFields))
            {
                messageManager.RequestCompleteChooseColor(FieldColor.Fields, player.Id);
                return;
            }
            if (player.SpecialAbilities.Contains(SpecialAbility.CanBuildOnForest))
            {
                messageManager.RequestCompleteChooseColor(FieldColor.Forest, player.Id);
                return;
            }
            if (player.SpecialAbilities.Contains(SpecialAbility.CanBuildOnLake))
            {
                messageManager.RequestCompleteChooseColor(FieldColor.Lake, player.Id);
                return;
            }
            if (player.SpecialAbilities.Contains(SpecialAbility.CanBuildOnMountain))
            {
                messageManager.RequestCompleteChooseColor(FieldColor.Mountain, player.Id);
                return;
            }
            if (player.SpecialAbilities.Contains(SpecialAbility.CanBuildOnSwamp))
            {
                messageManager.RequestCompleteChooseColor(FieldColor.Swamp, player.Id);
                return;
            }
            if (player.SpecialAbilities.Contains(SpecialAbility.CanBuildOnWasteland))
            {
                messageManager.RequestCompleteChooseColor(FieldColor.Wasteland, player.Id);
                return;
            }
            throw new Exception("No more special abilities to get");
        }

        /// <summary>
        /// The first field in range with a color other than the current home color decides the new
        /// home color; with no such field the method throws.
        /// </summary>
        public void ChooseNewHomeColor(Game game, Player player, ITXMMessageManager messageManager)
        {
            //Choose whatever colors is open here that isnt its home color
            foreach (int i in player.OpenFieldsInRange)
            {

                MapField EachField = game.Map.FieldsAsList[i];
                if (EachField.Color != player.Homefield)
                {
                    messageManager.RequestCompleteChooseColor(EachField.Color, player.Id);
                    return;
                }
            }
            throw new Exception("Don't know what color to chose");
        }
        /// <summary>
        /// Sends the list position of the first city bonus with BonusLeft above 0, and throws when
        /// every bonus is used up.
        /// </summary>
        public void ChoseCityBonus(Game game, Player player, ITXMMessageManager messageManager)
        {
            for (int i = 0; i < game.AllCityBoni.Count; i++)
            {
                if (game.AllCityBoni[i].BonusLeft > 0)
                {
                    messageManager.RequestCompleteChooseInteger(i, player.Id);
                    return;
                }
            }
            throw new Exception("Didn't find a city bonus to take");
        }
        public void ChooseFaction(Game game, Player player, ITXMMessageManager messageManager)
        {
            //We make Halflings the preferable, because they are complicated to code, and we want the full experience
            //In the exception of forest ofc. Because no forest
            if(game.ReservedColors.Contains(FieldColor.Forest))
            {
                // Only ReservedColors is consulted here; the choice does not look at which
                // factions other players hold.
                messageManager.RequestCompleteChooseFaction(FactionType.Halflings, player.Id);
                return;
            }
            else
            {
                messageManager.RequestCompleteChooseFaction(FactionType.Witches, player.Id);
                return;
            }
        }
        /// <summary>
        /// Sends the first entry of FieldsInTeleportRange, and throws when the list is empty.
        /// </summary>
        public void Teleport(Game game, Player player, ITXMMessageManager messageManager)
        {
            if(player.FieldsInTeleportRange.Count > 0)
            {
                messageManager.RequestCompleteChooseInteger(player.FieldsInTeleportRange[0], player.Id);
                return;
            }
            throw new Exception("Couldn't find a field to teleport to");
        }

        /// <summary>
        /// Nothing is done when the game ends.
        /// </summary>
        public void GameEnded()
        {
            return;
        }

        /// <summary>
        /// This prompt is not handled; any call throws NotSupportedException.
        /// </summary>
        public void MermaidCityConnection(Game game, Player player, ITXMMessageManager messageManager)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Choosing a faction color is not handled; any call throws.
        /// </summary>
        public void ChooseFactionColor(Game game, Player player, ITXMMessageManager messageManager)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Paying into a chosen cult is not handled; any call throws.
        /// </summary>
        public void PayChosenCult(Game game, Player player, ITXMMessageManager messageManager)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This house placement prompt is not handled; any call throws.
        /// </summary>
        public void RiverwalkerPlaceHouse(Game game, Player player, ITXMMessageManager messageManager)
        {
            throw new NotSupportedException();
        }
    }
}
