/*
 * Decides whether a player may take a game action by testing the action's list of precondition
 * objects against the current game and player state. CheckAllPreconditions walks an action's
 * preconditions and hands each one to EvaluatePrecondition, which dispatches on the precondition
 * type to a private evaluator and then applies inversion and blocking. Many evaluators end in
 * CheckRessourceAndPowerCosts, which treats missing priests, workers and coins as payable with
 * power. It records that power in game.RoundDescription.AdditionalActionCostAsArray, which is
 * shared, so the order of checks and which ones reset that array changes the result. Some
 * evaluators also write to RoundDescription, setting CanAffordShovel or queueing actions, even
 * when only checking.
 */
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Controller
{
    /// <summary>
    /// Stateless entry point for precondition checks; all results are read from, and all side
    /// effects written to, the Game and Player passed in.
    /// </summary>
    public static class PreconditionController
    {
        /// <summary>
        /// Returns true only when every precondition of the action passes, stopping at the first
        /// failure; an action with no preconditions passes. Each precondition is evaluated with
        /// justchecking set, so a failing one returns false here instead of throwing.
        /// </summary>
        public static bool CheckAllPreconditions(TXMActionBase action, Game game, Player player)
        {
            // Starts each full check with no power reserved, so reservations made by earlier
            // checks do not count against this action. A nested call, such as the one
            // EvaluateCanAffordHousePrecondition makes, clears the array too and so drops power an
            // outer check had already reserved.
            Array.Clear(game.RoundDescription.AdditionalActionCostAsArray, 0, (int)RessourceType.NUM_RESOURCE_TYPES);
            foreach (PreconditionBase precon in action.Preconditions)
            {
                // A Terraform action that comes with free shovels does not have to pay for a
                // shovel or a house, so the affordability precondition is skipped for it. The next
                // check does the same for TerraformToColor when it carries free shovels.
                if (action.Type == ActionType.Terraform && (action as TerraformAction).FreeAmount > 0 && precon.Type == PreconditionType.CanAffordShovelOrHouse)
                {
                    continue;
                }
                if (action.Type == ActionType.TerraformToColor && (action as TerraformToColorAction).FreeShovels > 0 && precon.Type == PreconditionType.CanAffordShovelOrHouse)
                {
                    continue;
                }

                // The first precondition that fails ends the loop with false, so preconditions
                // later in the list are never evaluated and their side effects never happen.
                if (!EvaluatePrecondition(precon, game, player, true))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Evaluates one precondition by its Type, flips the result when Inverted is set, and then
        /// decides whether a failure is fatal. With justchecking false, a failed precondition that
        /// is not marked Unblocked throws instead of returning false. An unknown type always
        /// throws, whatever justchecking is.
        /// </summary>
        public static bool EvaluatePrecondition(PreconditionBase precondition, Game game, Player activePlayer, bool justchecking)
        {
            bool result = false;
            // Every case only picks the evaluator for the type, and the evaluator reads its own
            // settings by casting the precondition to the matching subclass, so the Type value and
            // the object's class have to agree.
            switch (precondition.Type)
            {
                case PreconditionType.AvailableMiracle:
                    result = EvaluateAvailableMiraclePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.BoatUpdateLeft:
                    result = EvaluateBoatUpdateLeftPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.CanAffordHouse:
                    result = EvaluateCanAffordHousePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.CanAffordShovelOrHouse:
                    result = EvaluateCanAffordShovelOrHousePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.CanBuildBridge:
                    result = EvaluateCanBuildBridgePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.CanIncreaseCult:
                    result = EvaluateCanIncreaseCultPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.CurrentPhase:
                    result = EvaluateCurrentPhasePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.DontHaveSpecialAbility:
                    result = EvaluateDontHaveSpecialAbilityPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.EmptyFieldInreach:
                    result = EvaluateEmptyFieldInreachPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.FactionColorAvailaible:
                    result = EvaluateFactionColorAvailablePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.FieldColorInReach:
                    result = EvaluateFieldColorInReachPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.FieldWithNeighborInReach:
                    result = EvaluateFieldWithNeighborInReachPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.FieldWithoutNeighborInReach:
                    result = EvaluateFieldWithoutNeighborInReachPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.FreeDirectNeighborField:
                    result = EvaluateFreeDirectNeighborFieldPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.MaxRessources:
                    result = EvaluateMaxRessourcesPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.MinRessources:
                    result = EvaluateMinRessourcesPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.MinScore:
                    result = EvaluateMinScorePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.NoNeighborToHouse:
                    result = EvaluateNoNeighborToHousePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.OwnFieldInReach:
                    result = EvaluateOwnFieldInReachPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.OwnFieldInTeleportRange:
                    result = EvaluateOwnFieldInTeleportRangePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.OwnFieldLeft:
                    result = EvaluateOwnFieldLeftPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.PriestSlotLeft:
                    result = EvaluatePriestSlotLeftPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.ShovelLeftToUpgrade:
                    result = EvaluateShovelLeftToUpgradePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.PlacementSpecialAbilityLeft:
                    result = EvaluatePlacementSpecialAbilityLeftPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.FactionType:
                    result = EvaluateFactionTypePrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.MermaidCityConnection:
                    result = EvaluateMermaidCityConnectionPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.ColorFromOtherPlayerTotalCost:
                    result = EvaluateColorFromOtherPlayerTotalCostPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.LogicalOr:
                    result = EvaluateLogicalOrPrecondition(precondition, game, activePlayer);
                    break;
                case PreconditionType.BuildableFieldOnRiverInReach:
                    result = EvaluateBuildableFieldOnRiverInReachPrecondition(precondition, game, activePlayer);
                    break;
                default:
                    throw new Exception("Unknown Precondition:" + precondition.Type);
            }
            // Inversion is applied after the evaluator and before the blocking check, so an
            // inverted precondition that evaluates true counts as a failure and can throw.
            if (precondition.Inverted)
            {
                result = !result;
            }
            // Example: a MinScore precondition that fails, with justchecking false and Unblocked
            // false, throws; with Unblocked true it just returns false and leaves the caller to
            // handle it.
            if (!result && !justchecking && !precondition.Unblocked)
            {
                throw new Exception("Precondition: " + precondition.Type + " Blocked!");
            }
            return result;
        }

        /// <summary>
        /// Passes when MapController lists at least one field for the player from
        /// GetOpenFieldsInRiverwalkerRange, with the flag set to true.
        /// </summary>
        private static bool EvaluateBuildableFieldOnRiverInReachPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            List<int> fields = MapController.GetOpenFieldsInRiverwalkerRange(game, activePlayer, true);
            return fields.Count > 0;
        }

        /// <summary>
        /// Passes if either sub-precondition passes, and the second is evaluated only when the
        /// first fails. This matters because some evaluators have side effects, such as reserving
        /// power or queueing a priest. Both are evaluated with justchecking set, so neither throws,
        /// and each one's own Inverted flag is applied before the OR.
        /// </summary>
        private static bool EvaluateLogicalOrPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            LogicalOrPrecondition Pre = precondition as LogicalOrPrecondition;
            if (EvaluatePrecondition(Pre.Precondition1, game, activePlayer, true))
            {
                return true;
            }
            if (EvaluatePrecondition(Pre.Precondition2, game, activePlayer, true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks which cost to test from the player's neighbouring field colours. If
        /// HasNeighboringFieldOfFreeColor returns true and reports free fields through the ref
        /// flag, the ordinary house check decides. If it returns true but the flag stays false, the
        /// player must meet NotOwnedCost, or else have a Volcano-coloured neighbour and be able to
        /// build a house. If it returns false, only TotalCost is tested.
        /// </summary>
        private static bool EvaluateColorFromOtherPlayerTotalCostPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            ColorFromOtherPlayerTotalCostPrecondition Pre = precondition as ColorFromOtherPlayerTotalCostPrecondition;
            // Written only through the ref argument; the value it holds after the call picks the
            // branch below.
            bool hasfieldsfree = false;
            if (MapController.HasNeighboringFieldOfFreeColor(game, activePlayer, ref hasfieldsfree))
            {
                if (hasfieldsfree)
                {
                    return EvaluateCanAffordHousePrecondition(new CanAffordHousePrecondition(), game, activePlayer);
                }
                else
                {
                    // Built as a temporary MinRessources precondition so the same power-aware
                    // check applies; DisallowPower keeps whatever default the class gives it.
                    MinRessourcesPrecondition MinPre = new MinRessourcesPrecondition();
                    MinPre.MinRessources = Pre.NotOwnedCost;
                    bool canpoorlyBuild = EvaluateMinRessourcesPrecondition(MinPre, game, activePlayer);
                    return canpoorlyBuild || (MapController.HasNeighboringFieldOfColor(game, activePlayer, FieldColor.Volcano) && EvaluateCanAffordHousePrecondition(new CanAffordHousePrecondition(), game, activePlayer));
                }
            }
            else
            {
                // These resource checks pass resetcosts false, so power they reserve adds to power
                // already reserved earlier in the same CheckAllPreconditions pass.
                MinRessourcesPrecondition MinPre = new MinRessourcesPrecondition();
                MinPre.MinRessources = Pre.TotalCost;
                return EvaluateMinRessourcesPrecondition(MinPre, game, activePlayer);
            }

        }

        /// <summary>
        /// Passes when GetMermaidRiverConnectionFields returns at least one field for the player.
        /// </summary>
        private static bool EvaluateMermaidCityConnectionPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            List<int> fields = MapController.GetMermaidRiverConnectionFields(game, activePlayer, true);
            return fields.Count > 0;
        }

        /// <summary>
        /// Passes only for a player whose Faction equals the one the precondition names.
        /// </summary>
        private static bool EvaluateFactionTypePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            FactionTypePrecondition Pre = precondition as FactionTypePrecondition;
            return activePlayer.Faction == Pre.FactionType;
        }

        /// <summary>
        /// Passes when the player has at least one coin and at least one candidate colour for which
        /// they do not yet hold the matching CanBuildOn ability. When it fails and GivePriestOnFail
        /// is set, a one-priest EarnRessourceAction is put at the front of the enqueued actions.
        /// That happens even during a check that would not throw, and happens again each time this
        /// precondition is evaluated and fails.
        /// </summary>
        private static bool EvaluatePlacementSpecialAbilityLeftPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            PlacementSpecialAbilityLeftPrecondition Pre = precondition as PlacementSpecialAbilityLeftPrecondition;
            // With no coins the precondition fails before any colour is looked at.
            if (activePlayer.Ressources[(int)RessourceType.Coin] == 0)
            {
                if (Pre.GivePriestOnFail)
                {
                    // Inserting at index 0 puts this earn-priest action ahead of every action
                    // already queued.
                    game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction() { RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Priest, 1 } },ForceRiverwalkerPriest = true });
                }
                return false;
            }
            bool gotone = false;
            // These seven colours are the only ones ever considered; any other field colour can
            // never satisfy this precondition.
            List<FieldColor> colors = new List<FieldColor> { FieldColor.Forest, FieldColor.Desert, FieldColor.Fields, FieldColor.Lake, FieldColor.Mountain, FieldColor.Swamp, FieldColor.Wasteland };
            // With exactly one coin, reserved colours drop out of the candidates, but a reserved
            // colour equal to ColorToVolcano or ColorToIce stays. Example: reserved colours Forest
            // and Lake with ColorToVolcano equal to Lake removes only Forest. With two or more
            // coins nothing is removed.
            if (activePlayer.Ressources[(int)RessourceType.Coin] == 1)
            {
                foreach (FieldColor color in game.ReservedColors)
                {
                    if (color != game.ColorToVolcano && color != game.ColorToIce)
                    {
                        colors.Remove(color);
                    }
                }
            }
            // Each case compares one colour with its CanBuildOn ability; the first colour whose
            // ability the player lacks sets gotone and stops the loop.
            foreach (FieldColor color in colors)
            {
                switch (color)
                {
                    case FieldColor.Forest:
                        if (!activePlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnForest))
                        {
                            gotone = true;
                        }
                        break;
                    case FieldColor.Desert:
                        if (!activePlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnDesert))
                        {
                            gotone = true;
                        }
                        break;
                    case FieldColor.Fields:
                        if (!activePlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnFields))
                        {
                            gotone = true;
                        }
                        break;
                    case FieldColor.Lake:
                        if (!activePlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnLake))
                        {
                            gotone = true;
                        }
                        break;
                    case FieldColor.Mountain:
                        if (!activePlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnMountain))
                        {
                            gotone = true;
                        }
                        break;
                    case FieldColor.Swamp:
                        if (!activePlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnSwamp))
                        {
                            gotone = true;
                        }
                        break;
                    case FieldColor.Wasteland:
                        if (!activePlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnWasteland))
                        {
                            gotone = true;
                        }
                        break;
                    default:
                        break;
                }
                if (gotone)
                {
                    break;
                }
            }
            // Every candidate colour is already covered by an ability, or the list became empty,
            // so the precondition fails. As with zero coins, a priest may be queued.
            if (!gotone)
            {
                if (Pre.GivePriestOnFail)
                {
                    game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction() { RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Priest, 1 } },ForceRiverwalkerPriest = true });
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether the player can pay a cost set, letting priest, worker and coin
        /// shortfalls and missing top-pool power be covered by power, and reserves that power.
        /// Available power is the third pool plus half the second pool. Power is needed at 5 per
        /// missing priest, 3 per missing worker, 1 per missing coin, and the full ManaPool3 amount
        /// when the third pool holds less than that. With resetcosts false, power already reserved
        /// in AdditionalActionCostAsArray counts as spent, so repeated calls add up.
        /// </summary>
        public static bool CheckRessourceAndPowerCosts(Game game, Player activePlayer, Dictionary<RessourceType, int> costs, bool resetcosts)
        {
            if (resetcosts)
            {
                Array.Clear(game.RoundDescription.AdditionalActionCostAsArray, 0, (int)RessourceType.NUM_RESOURCE_TYPES);
            }
            int powerNeeded = 0;
            // Turns the existing reservation back into power units: the reserved third-pool
            // amount, plus the reserved second-pool amount halved. Second-pool power is reserved
            // two units at a time.
            powerNeeded = game.RoundDescription.AdditionalActionCostAsArray[(int)RessourceType.ManaPool3];
            powerNeeded += game.RoundDescription.AdditionalActionCostAsArray[(int)RessourceType.ManaPool2] / 2;
            // Integer division drops an odd leftover: a player with 3 in the second pool and 1 in
            // the third has 1 + 1 = 2 power available.
            int powerAvailable = activePlayer.Ressources[(int)RessourceType.ManaPool3] + (activePlayer.Ressources[(int)RessourceType.ManaPool2] / 2);
            foreach (KeyValuePair<RessourceType, int> cost in costs)
            {
                // AnyCult is met when any single cult track reaches the amount; no power is used
                // and the value is only compared.
                if (cost.Key == RessourceType.AnyCult)
                {
                    if (activePlayer.Ressources[(int)RessourceType.FireCult] >= cost.Value || activePlayer.Ressources[(int)RessourceType.WaterCult] >= cost.Value
                        || activePlayer.Ressources[(int)RessourceType.AirCult] >= cost.Value || activePlayer.Ressources[(int)RessourceType.EarthCult] >= cost.Value)
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (cost.Key == RessourceType.ManaPool1)
                {
                    // A first-pool cost counts power in all three pools together and never
                    // reserves anything.
                    if (activePlayer.Ressources[(int)RessourceType.ManaPool1] + activePlayer.Ressources[(int)RessourceType.ManaPool2] + activePlayer.Ressources[(int)RessourceType.ManaPool3] >= cost.Value)
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Any other resource the player holds enough of needs nothing more; only a
                // shortfall goes on to the power rules below.
                if (activePlayer.Ressources[(int)cost.Key] < cost.Value)
                {
                    int diff = cost.Value - activePlayer.Ressources[(int)cost.Key];
                    if (cost.Key == RessourceType.Priest)
                    {
                        // Example: needing 2 priests while holding 1 gives diff 1 and 5 power;
                        // with 2 already reserved and 6 available, 5 + 2 exceeds 6 and the check
                        // fails.
                        int tocheck = diff * 5;
                        if (tocheck + powerNeeded > powerAvailable)
                        {
                            return false;
                        }
                        // Even with enough power, a missing priest can only be covered while
                        // PriestsLeft is nonzero.
                        if (activePlayer.Ressources[(int)RessourceType.PriestsLeft] == 0)
                        {
                            return false;
                        }
                        powerNeeded += tocheck;
                    }
                    else if (cost.Key == RessourceType.Worker)
                    {
                        int tocheck = diff * 3;
                        if (tocheck + powerNeeded > powerAvailable)
                        {
                            return false;
                        }
                        powerNeeded += tocheck;
                    }
                    else if (cost.Key == RessourceType.Coin)
                    {
                        int tocheck = diff;
                        if (tocheck + powerNeeded > powerAvailable)
                        {
                            return false;
                        }
                        powerNeeded += tocheck;
                    }
                    else if (cost.Key == RessourceType.ManaPool3)
                    {
                        // A third-pool cost the player cannot meet directly is charged in full
                        // against power available, not just the difference.
                        if (cost.Value + powerNeeded > powerAvailable)
                        {
                            return false;
                        }
                        powerNeeded += cost.Value;
                    }
                    else if ((game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 51) && activePlayer.Faction == FactionType.Riverwalkers && cost.Key == RessourceType.PriestsLeft)
                    {

                    }
                    else
                    {
                        // Any other shortfall fails outright. The Riverwalkers PriestsLeft case
                        // just above falls through with nothing charged, when there is no network
                        // info or its Version exceeds 51.
                        return false;
                    }
                }
            }

            // Splits the total power into a reservation: the third pool first, then two
            // second-pool units for each power still missing. Example: third pool 2, second pool
            // 6, total need 3 gives ManaPool3 = 2 and ManaPool2 = (3 - 2) * 2 = 2, which a later
            // call reads back as 2 + 2 / 2 = 3.
            if (powerNeeded > 0)
            {
                int inneedfrom2 = Math.Max(0, powerNeeded - activePlayer.Ressources[(int)RessourceType.ManaPool3]) * 2;
                if (activePlayer.Ressources[(int)RessourceType.ManaPool3] > 0)
                {
                    // Written only when the third pool holds something, so a player with an empty
                    // third pool leaves whatever value was already there.
                    game.RoundDescription.AdditionalActionCostAsArray[(int)RessourceType.ManaPool3] = Math.Min(powerNeeded, activePlayer.Ressources[(int)RessourceType.ManaPool3]);
                }
                if (inneedfrom2 > 0)
                {
                    game.RoundDescription.AdditionalActionCostAsArray[(int)RessourceType.ManaPool2] = inneedfrom2;
                }
            }
            return true;
        }

        /// <summary>
        /// Tests whether a Dwarves or Fakirs style player could teleport and then build, the way
        /// EvaluateEmptyFieldInreachPrecondition calls it. A home-coloured field in teleport range
        /// needs the teleport cost plus 1 worker and 2 coins, and AnyCult below 8. Any other field
        /// needs the teleport cost plus the shovel worker cost, or the teleport cost alone when
        /// freeshovel is set. The precondition argument is not read, and callers may pass null.
        /// </summary>
        public static bool EvaluateAffordTeleportAndHouseOrShovelPrecondition(PreconditionBase precondition, Game game, Player activePlayer, bool freeshovel)
        {
            bool teleportandbuildworks = false;
            bool justteleport = false;
            // The Dictionary copy constructor copies the player's TeleportCost, so the additions
            // below do not change the player's own costs.
            Dictionary<RessourceType, int> extraCosts = new Dictionary<RessourceType, int>(activePlayer.TeleportCost);
            if (!extraCosts.ContainsKey(RessourceType.Worker))
            {
                extraCosts[RessourceType.Worker] = 0;
            }
            extraCosts[RessourceType.Worker] += 1;
            if (!extraCosts.ContainsKey(RessourceType.Coin))
            {
                extraCosts[RessourceType.Coin] = 0;
            }
            extraCosts[RessourceType.Coin] += 2;
            // Both affordability checks pass resetcosts true, so each one starts from no reserved
            // power and the second one overwrites whatever reservation the first made.
            if (PreconditionController.CheckRessourceAndPowerCosts(game, activePlayer, extraCosts, true)
                && activePlayer.Ressources[(int)RessourceType.AnyCult] < 8)
            {
                teleportandbuildworks = true;
            }
            extraCosts = new Dictionary<RessourceType, int>(activePlayer.TeleportCost);
            if (!freeshovel)
            {
                if (!extraCosts.ContainsKey(RessourceType.Worker))
                {
                    extraCosts[RessourceType.Worker] = 0;
                }

                extraCosts[RessourceType.Worker] += activePlayer.ShovelWorkerCost;
            }

            if (PreconditionController.CheckRessourceAndPowerCosts(game, activePlayer, extraCosts, true))
            {
                justteleport = true;
            }

            if (teleportandbuildworks || justteleport)
            {
                // Returns on the first field in teleport range whose colour matches a scenario
                // that turned out affordable. Home-coloured fields need the build scenario and all
                // other colours need the shovel scenario.
                foreach (int x in activePlayer.FieldsInTeleportRange)
                {
                    MapField field = game.Map.FieldsAsList[x];
                    if (field.Color == activePlayer.Homefield && teleportandbuildworks)
                    {
                        return true;
                    }
                    else if (field.Color != activePlayer.Homefield && justteleport)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Passes when at least one of the four cult tracks can still rise: it is below 9, or it is
        /// exactly 9 and the player holds a Key. A track above 9 counts as not raisable.
        /// </summary>
        private static bool EvaluateCanIncreaseCultPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            if ((activePlayer.Ressources[(int)RessourceType.FireCult] < 9) || (activePlayer.Ressources[(int)RessourceType.FireCult] == 9 && activePlayer.Ressources[(int)RessourceType.Key] > 0))
            {
                return true;
            }
            if ((activePlayer.Ressources[(int)RessourceType.EarthCult] < 9) || (activePlayer.Ressources[(int)RessourceType.EarthCult] == 9 && activePlayer.Ressources[(int)RessourceType.Key] > 0))
            {
                return true;
            }
            if ((activePlayer.Ressources[(int)RessourceType.AirCult] < 9) || (activePlayer.Ressources[(int)RessourceType.AirCult] == 9 && activePlayer.Ressources[(int)RessourceType.Key] > 0))
            {
                return true;
            }
            if ((activePlayer.Ressources[(int)RessourceType.WaterCult] < 9) || (activePlayer.Ressources[(int)RessourceType.WaterCult] == 9 && activePlayer.Ressources[(int)RessourceType.Key] > 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes only while the game is in the phase the precondition names.
        /// </summary>
        private static bool EvaluateCurrentPhasePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            CurrentPhasePrecondition p = precondition as CurrentPhasePrecondition;
            return game.GamePhase == p.Phase;
        }

        /// <summary>
        /// Passes when the player lacks the named ability; an empty ability list always passes.
        /// </summary>
        private static bool EvaluateDontHaveSpecialAbilityPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            DontHaveSpecialAbilityPrecondition p = precondition as DontHaveSpecialAbilityPrecondition;
            return !activePlayer.SpecialAbilities.Contains(p.SpecialAbility);
        }

        /// <summary>
        /// Passes when MapController finds any field of the precondition's colour in the player's
        /// range.
        /// </summary>
        private static bool EvaluateFieldColorInReachPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            FieldColorInReachPrecondition p = precondition as FieldColorInReachPrecondition;
            return MapController.AnyFieldOfColorInRange(game, activePlayer, p.Color);
        }

        private static bool EvaluateFieldWithNeighborInReachPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            return MapController.AnyOpenFieldsWithNeighborsInRange(game, activePlayer);
        }

        private static bool EvaluateFieldWithoutNeighborInReachPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            return MapController.AnyOpenFieldsWithoutNeighborsInRange(game, activePlayer);
        }

        /// <summary>
        /// The score may equal Amount; only a score below it fails.
        /// </summary>
        private static bool EvaluateMinScorePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            MinScorePrecondition p = precondition as MinScorePrecondition;
            if (p.Amount > activePlayer.Score)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the player's Homefield as it is, without replacing Colorless the way the
        /// faction-colour checks do.
        /// </summary>
        private static bool EvaluateOwnFieldInReachPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            return MapController.AnyFieldOfColorInRange(game, activePlayer, activePlayer.Homefield);
        }

        /// <summary>
        /// Passes when the player's teleport range holds any field at all, whatever its colour or
        /// owner.
        /// </summary>
        private static bool EvaluateOwnFieldInTeleportRangePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            return activePlayer.FieldsInTeleportRange.Count > 0;
        }

        /// <summary>
        /// Scans the whole map for an unowned field of the player's home colour, whether or not it
        /// is in range.
        /// </summary>
        private static bool EvaluateOwnFieldLeftPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            foreach (MapField field in game.Map.FieldsAsList)
            {
                if (field.Color == activePlayer.Homefield && field.Owner == Guid.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passes if any priest slot on any of the four cult tracks has no owner, checking the air,
        /// earth, fire and water slots in that order.
        /// </summary>
        private static bool EvaluatePriestSlotLeftPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            foreach (PriestSlot slot in game.AirPriestSlots)
            {
                if (slot.Owner == Guid.Empty)
                {
                    return true;
                }
            }
            foreach (PriestSlot slot in game.EarthPriestSlots)
            {
                if (slot.Owner == Guid.Empty)
                {
                    return true;
                }
            }
            foreach (PriestSlot slot in game.FirePriestSlots)
            {
                if (slot.Owner == Guid.Empty)
                {
                    return true;
                }
            }
            foreach (PriestSlot slot in game.WaterPriestSlots)
            {
                if (slot.Owner == Guid.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool EvaluateEmptyFieldInreachPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            EmptyFieldInreachPrecondition p = precondition as EmptyFieldInreachPrecondition;
            // The third argument is true at end of round or when the player's AnyCult value is
            // above 7. Finding a field, or being any faction other than Dwarves or Fakirs, ends
            // the check here.
            bool isfieldin = MapController.AnyOpenFieldsInRange(game, activePlayer, p.EndOfRound || activePlayer.Ressources[(int)RessourceType.AnyCult] > 7);
            if (isfieldin || (activePlayer.Faction != FactionType.Dwarves && activePlayer.Faction != FactionType.Fakirs))
            {
                return isfieldin;
            }

            // At end of round those two factions get no teleport fallback.
            if (p.EndOfRound)
            {
                return false;
            }
            return EvaluateAffordTeleportAndHouseOrShovelPrecondition(null, game, activePlayer, p.FreeShovel);
        }

        /// <summary>
        /// Runs the player's whole BuildHouseAction precondition list, which clears the shared
        /// power reservation before evaluating it.
        /// </summary>
        private static bool EvaluateCanAffordHousePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            return PreconditionController.CheckAllPreconditions(activePlayer.BuildHouseAction, game, activePlayer);
        }

        /// <summary>
        /// Passes when some field the player owns borders a field that is not River and has no
        /// owner; the inner break leaves the neighbour loop and the outer break leaves the
        /// owned-field loop.
        /// </summary>
        private static bool EvaluateFreeDirectNeighborFieldPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            bool found = false;
            foreach (int fieldId in activePlayer.OwnedFields)
            {
                foreach (int neighborId in game.Map.FieldsAsList[fieldId].NeighborIds)
                {
                    MapField checkfield = game.Map.FieldsAsList[neighborId];
                    if (checkfield.Color != FieldColor.River && checkfield.Owner == Guid.Empty)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Passes while the player's ShovelWorkerCost is still above MinShovelWorkerCost.
        /// </summary>
        private static bool EvaluateShovelLeftToUpgradePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            return (activePlayer.ShovelWorkerCost > activePlayer.MinShovelWorkerCost);
        }

        /// <summary>
        /// Passes if some miracle the player has not claimed still has a UsageAmount above zero.
        /// </summary>
        private static bool EvaluateAvailableMiraclePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            foreach (KeyValuePair<int, Miracle> claimable in game.AllMiracles)
            {
                if (!activePlayer.ClaimedMiracles.Contains(claimable.Key) && claimable.Value.UsageAmount > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs at least one Bridge resource, plus an owned field where Locked is true for one of
        /// its BridgesIds.
        /// </summary>
        private static bool EvaluateCanBuildBridgePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            if (activePlayer.Ressources[(int)RessourceType.Bridge] < 1)
            {
                return false;
            }
            foreach (int Id in activePlayer.OwnedFields)
            {
                MapField field = game.Map.FieldsAsList[Id];
                foreach (int bridgeid in field.BridgesIds)
                {
                    if (field.Locked[bridgeid])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Passes while CurrentBoat is below MaxBoat.
        /// </summary>
        private static bool EvaluateBoatUpdateLeftPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            return activePlayer.CurrentBoat < activePlayer.MaxBoat;
        }

        /// <summary>
        /// Looks at owned fields with no building and flags any of them whose direct neighbour, or
        /// field reached through an unlocked bridge, belongs to another player. Finding such a
        /// field passes at once with no cost. Otherwise the player must afford TotalCoinCost coins,
        /// with coin shortfalls payable by power added to the existing reservation.
        /// </summary>
        private static bool EvaluateNoNeighborToHousePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            // The cast result is used only on the cost path, after the neighbour scan finds no
            // other player's field next to the player's empty fields.
            NoNeighborToHouseCoinPrecondition coinPrecondition = precondition as NoNeighborToHouseCoinPrecondition;
            bool hasFreeColorNeighbors = true;
            foreach (int Id in activePlayer.OwnedFields)
            {
                MapField activeField = game.Map.FieldsAsList[Id];
                if (activeField.Building == BuildingType.None)
                {
                    foreach (int neighborid in activeField.NeighborIds)
                    {
                        MapField neighborfield = game.Map.FieldsAsList[neighborid];
                        if (neighborfield.Owner != Guid.Empty && neighborfield.Owner != activePlayer.Id)
                        {
                            hasFreeColorNeighbors = false;
                        }
                    }
                    foreach (int bridgeId in activeField.BridgesIds)
                    {
                        if (!activeField.Locked[bridgeId])
                        {
                            MapField bridgeField = game.Map.FieldsAsList[bridgeId];
                            if (bridgeField.Owner != Guid.Empty && bridgeField.Owner != activePlayer.Id)
                            {
                                hasFreeColorNeighbors = false;
                            }
                        }
                    }
                }
            }
            if (!hasFreeColorNeighbors)
            {
                return true;
            }

            Dictionary<RessourceType, int> totalCost = new Dictionary<RessourceType, int>() { { RessourceType.Coin, coinPrecondition.TotalCoinCost } };
            return PreconditionController.CheckRessourceAndPowerCosts(game,activePlayer, totalCost, false);
        }

        /// <summary>
        /// Each listed resource must be at or below its limit; an empty dictionary passes.
        /// </summary>
        private static bool EvaluateMaxRessourcesPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            MaxRessourcesPrecondition Pre = precondition as MaxRessourcesPrecondition;
            foreach (KeyValuePair<RessourceType, int> cost in Pre.MaxRessources)
            {
                if (activePlayer.Ressources[(int)cost.Key] > cost.Value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When power is allowed, the dictionary goes to CheckRessourceAndPowerCosts without a
        /// reset, so it adds to power already reserved. With DisallowPower every listed resource
        /// must be held outright, except the Riverwalkers PriestsLeft entry, which is skipped under
        /// the same version condition as the power check.
        /// </summary>
        private static bool EvaluateMinRessourcesPrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            MinRessourcesPrecondition Pre = precondition as MinRessourcesPrecondition;
            if (!Pre.DisallowPower)
            {
                return PreconditionController.CheckRessourceAndPowerCosts(game, activePlayer, Pre.MinRessources, false);
            }
            foreach (KeyValuePair<RessourceType, int> cost in Pre.MinRessources)
            {
                if ((game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 51) && activePlayer.Faction == FactionType.Riverwalkers && cost.Key == RessourceType.PriestsLeft)
                {

                }
                else
                {
                    if (activePlayer.Ressources[(int)cost.Key] < cost.Value)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Passes if a field of the player's own colour is in range, where Colorless stands for
        /// game.ColorToColorless. Failing that, it passes for any colour the player holds a
        /// CanBuildOn ability for that is in range. Abilities without a colour case are ignored.
        /// </summary>
        private static bool EvaluateFactionColorAvailablePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            FieldColor color = activePlayer.Homefield;
            if (color == FieldColor.Colorless)
            {
                color = game.ColorToColorless;
            }
            if (MapController.AnyFieldOfColorInRange(game, activePlayer, color))
            {
                return true;
            }

            foreach (SpecialAbility ability in activePlayer.SpecialAbilities)
            {
                switch (ability)
                {
                    case SpecialAbility.CanBuildOnDesert:
                        if (MapController.AnyFieldOfColorInRange(game, activePlayer, FieldColor.Desert))
                        {
                            return true;
                        }
                        break;
                    case SpecialAbility.CanBuildOnFields:
                        if (MapController.AnyFieldOfColorInRange(game, activePlayer, FieldColor.Fields))
                        {
                            return true;
                        }
                        break;
                    case SpecialAbility.CanBuildOnForest:
                        if (MapController.AnyFieldOfColorInRange(game, activePlayer, FieldColor.Forest))
                        {
                            return true;
                        }
                        break;
                    case SpecialAbility.CanBuildOnLake:
                        if (MapController.AnyFieldOfColorInRange(game, activePlayer, FieldColor.Lake))
                        {
                            return true;
                        }
                        break;
                    case SpecialAbility.CanBuildOnMountain:
                        if (MapController.AnyFieldOfColorInRange(game, activePlayer, FieldColor.Mountain))
                        {
                            return true;
                        }
                        break;
                    case SpecialAbility.CanBuildOnSwamp:
                        if (MapController.AnyFieldOfColorInRange(game, activePlayer, FieldColor.Swamp))
                        {
                            return true;
                        }
                        break;
                    case SpecialAbility.CanBuildOnWasteland:
                        if (MapController.AnyFieldOfColorInRange(game, activePlayer, FieldColor.Wasteland))
                        {
                            return true;
                        }
                        break;
                    default:
                        break;
                }

            }
            return false;
        }

        /// <summary>
        /// Passes when the player can pay Amount shovels, or can build a house on an in-range
        /// home-colour field, or, for Dwarves and Fakirs, can teleport to do either. The shovel
        /// result is always written to RoundDescription.CanAffordShovel before any fallback is
        /// tried.
        /// </summary>
        private static bool EvaluateCanAffordShovelOrHousePrecondition(PreconditionBase precondition, Game game, Player activePlayer)
        {
            CanAffordShovelOrHousePrecondition Pre = precondition as CanAffordShovelOrHousePrecondition;
            bool canAffordShovel = false;
            if (activePlayer.Faction != FactionType.Darklings)
            {
                // Example: Amount 2 and a ShovelWorkerCost of 3 needs 6 workers; holding 5 leaves
                // 1 missing worker, which costs 3 power.
                int totalWorkersOverNeed = Pre.Amount * activePlayer.ShovelWorkerCost;
                Dictionary<RessourceType, int> check = new Dictionary<RessourceType, int>() { { RessourceType.Worker, totalWorkersOverNeed } };
                canAffordShovel = CheckRessourceAndPowerCosts(game, activePlayer, check, false);
            }
            else
            {
                // Darklings pay one priest per shovel instead of workers.
                Dictionary<RessourceType, int> check = new Dictionary<RessourceType, int>() { { RessourceType.Priest, Pre.Amount } };
                canAffordShovel = CheckRessourceAndPowerCosts(game, activePlayer, check, false);
            }
            game.RoundDescription.CanAffordShovel = canAffordShovel;
            if (canAffordShovel)
            {
                return true;
            }

            // Once the house preconditions pass, the home-colour range check alone decides and the
            // teleport fallback below is never reached.
            if (CheckAllPreconditions(activePlayer.BuildHouseAction, game, activePlayer))
            {
                FieldColor color = activePlayer.Homefield;
                if (color == FieldColor.Colorless)
                {
                    color = game.ColorToColorless;
                }
                return MapController.AnyFieldOfColorInRange(game, activePlayer, color);
            }

            // The teleport fallback applies only outside the EndofRound phase and while AnyCult is
            // below 8. It is tested by building on a home-coloured field in teleport range, or by
            // shovelling any field in range; unlike
            // EvaluateAffordTeleportAndHouseOrShovelPrecondition, it has no free-shovel case.
            if (activePlayer.Faction == FactionType.Dwarves || activePlayer.Faction == FactionType.Fakirs)
            {
                if (game.GamePhase != GamePhases.EndofRound && activePlayer.Ressources[(int)RessourceType.AnyCult] < 8)
                {
                    Dictionary<RessourceType, int> extraCosts = new Dictionary<RessourceType, int>(activePlayer.TeleportCost);
                    if (!extraCosts.ContainsKey(RessourceType.Worker))
                    {
                        extraCosts[RessourceType.Worker] = 0;
                    }
                    extraCosts[RessourceType.Worker] += 1;
                    if (!extraCosts.ContainsKey(RessourceType.Coin))
                    {
                        extraCosts[RessourceType.Coin] = 0;
                    }
                    extraCosts[RessourceType.Coin] += 2;
                    if (PreconditionController.CheckRessourceAndPowerCosts(game, activePlayer, extraCosts, true))
                    {
                        foreach (int x in activePlayer.FieldsInTeleportRange)
                        {
                            MapField field = game.Map.FieldsAsList[x];
                            if (field.Color == activePlayer.Homefield)
                            {
                                return true;
                            }
                        }
                    }
                    extraCosts = new Dictionary<RessourceType, int>(activePlayer.TeleportCost);
                    if (!extraCosts.ContainsKey(RessourceType.Worker))
                    {
                        extraCosts[RessourceType.Worker] = 0;
                    }

                    extraCosts[RessourceType.Worker] += activePlayer.ShovelWorkerCost;
                    if (PreconditionController.CheckRessourceAndPowerCosts(game, activePlayer, extraCosts, true))
                    {
                        if (activePlayer.FieldsInTeleportRange.Count > 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The shovel-only half of EvaluateCanAffordShovelOrHousePrecondition, with no house or
        /// teleport fallback. It records its result in RoundDescription.CanAffordShovel, and its
        /// power reservation adds to the existing one because resetcosts is false.
        /// </summary>
        public static bool EvaluateCanAffordShovelPrecondition(CanAffordShovelOrHousePrecondition precondition, Game game, Player activePlayer)
        {
            bool canAffordShovel = false;
            if (activePlayer.Faction != FactionType.Darklings)
            {
                int totalWorkersOverNeed = precondition.Amount * activePlayer.ShovelWorkerCost;
                Dictionary<RessourceType, int> check = new Dictionary<RessourceType, int>() { { RessourceType.Worker, totalWorkersOverNeed } };
                canAffordShovel = CheckRessourceAndPowerCosts(game, activePlayer, check, false);
            }
            else
            {
                Dictionary<RessourceType, int> check = new Dictionary<RessourceType, int>() { { RessourceType.Priest, precondition.Amount } };
                canAffordShovel = CheckRessourceAndPowerCosts(game, activePlayer, check, false);
            }
            game.RoundDescription.CanAffordShovel = canAffordShovel;
            return canAffordShovel;
        }
    }
}
