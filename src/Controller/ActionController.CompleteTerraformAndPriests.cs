/*
 * Resolves the map and priest actions that the round engine hands over once a player has replied:
 * terraforming to a fixed or a chosen color, bridge placement, priest cult moves and yes/no
 * optional actions. Each method reads the pending action from
 * game.RoundDescription.ActionToComplete and the player's reply from its Selected* fields. It then
 * changes Game and Player state, reports payments and map changes through the message manager, and
 * pushes further work into RoundDescription.EnqueuedActions. Items inserted at index 0 go ahead of
 * everything already queued, so a later insert ends up in front of an earlier one. Every method
 * that finishes calls DoFollowupAction, and broken rules are raised as plain exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Controller
{
    public static partial class ActionController
    {
        /// <summary>
        /// Terraforms the field picked by SelectedInteger to the action's fixed TargetColor, or
        /// accepts a field that already has that color, then queues a house placement and prunes
        /// other players' range lists. Shovels are paid from workers first, then from power at 3
        /// per missing worker, then from priests. A field that actually changes color can also
        /// carry AdditionalUnownedCost and AdditionalOwnedCost charges. If the field already had
        /// TargetColor, no shovels are paid and the house becomes mandatory.
        /// </summary>
        private static void CompleteTerraformToColorAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            // The cast assumes the pending action is a TerraformToColorAction.
            TerraformToColorAction action = (TerraformToColorAction)game.RoundDescription.ActionToComplete;

            // SelectedInteger is used as an index into FieldsAsList, so it must be within the
            // bounds of that list.
            MapField field = game.Map.FieldsAsList[game.RoundDescription.SelectedInteger];

            // Owner is Guid.Empty for an unclaimed field; any other value makes the field
            // ineligible.
            if (field.Owner != Guid.Empty)
            {
                throw new Exception("Cant terraform a field that already belongs to someone");
            }
            // Ice and Volcano fields may only be worked by a player whose Homefield is that same
            // color.
            if ((field.Color == FieldColor.Ice && activeplayer.Homefield != FieldColor.Ice)
                || (field.Color == FieldColor.Volcano && activeplayer.Homefield != FieldColor.Volcano))
            {
                throw new Exception("Cant terraform away from Ice or Volcano");
            }

            // River fields can never be recolored, whatever the faction.
            if (field.Color == FieldColor.River)
                throw new Exception("Can't terraform river");

            // Stays true when the field already shows TargetColor. That decides later whether the
            // house is forced or optional and whether the additional costs apply.
            bool isUnchangedField = true;
            // Captured before the recolor because the reserved-color cost and the mountain and
            // ocean range clearing below need the color the field had.
            FieldColor prevColor = field.Color; //for reserved color placement

            if (field.Color != action.TargetColor) //didn't already terraform this
            {

                isUnchangedField = false; //did stuff
                #region spend ressources for shovels
                // Records the full ShovelCost, before free shovels are deducted.
                game.RoundDescription.ShovelUsed = action.ShovelCost;
                // Free shovels cover part of the cost. The result is clamped to zero so surplus
                // free shovels never turn into a refund. Example: ShovelCost 2 and FreeShovels 3
                // give -1, which is clamped to 0.
                int paidShovelCount = action.ShovelCost - action.FreeShovels;
                if (paidShovelCount < 0)
                    paidShovelCount = 0;
                int shovelWorkersNeeded = paidShovelCount * activeplayer.ShovelWorkerCost;
                // The player lacks workers, so the missing ones are converted to power at 3 each.
                // Example: 4 workers needed and 1 held leaves 3 missing, so powerNeeded is 9.
                if (activeplayer.Ressources[(int)RessourceType.Worker] < shovelWorkersNeeded)
                {
                    shovelWorkersNeeded -= activeplayer.Ressources[(int)RessourceType.Worker];
                    int powerNeeded = shovelWorkersNeeded * 3;
                    // Power3 + Power2/2 is the most power that can be spent this turn. Power2
                    // counts at half because 2 tokens are burned for each usable one, and integer
                    // division drops an odd token.
                    if (activeplayer.Ressources[(int)RessourceType.Power3] + activeplayer.Ressources[(int)RessourceType.Power2] / 2 >= powerNeeded)
                    {
                        // All workers are used up in this branch, since power covers the
                        // shortfall.
                        activeplayer.Ressources[(int)RessourceType.Worker] = 0;
                        if (activeplayer.Ressources[(int)RessourceType.Power3] >= powerNeeded)
                        {
                            // Power3 is enough on its own: the spent tokens move from Power3 back
                            // to Power1.
                            int payedWithAdvancedPower = powerNeeded;
                            activeplayer.Ressources[(int)RessourceType.Power3] -= payedWithAdvancedPower;
                            activeplayer.Ressources[(int)RessourceType.Power1] += payedWithAdvancedPower;
                            int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                            // paidShovelCount * ShovelWorkerCost minus the shortfall equals the
                            // workers the player held, which is what was actually paid in workers.
                            payedArr[(int)RessourceType.Worker] = paidShovelCount * activeplayer.ShovelWorkerCost - shovelWorkersNeeded;
                            payedArr[(int)RessourceType.Power3] = payedWithAdvancedPower;
                            messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                        }
                        else
                        {
                            // Power3 is not enough, so all of it is spent and the rest is burned
                            // from Power2. Each remaining unit takes 2 from Power2, and only 1 of
                            // them reaches Power1. Example: powerNeeded 9 and Power3 5 leave 4
                            // remaining, so Power2 loses 8 and Power1 gains 5 + 4 = 9.
                            int payedWithAdvancedPower = activeplayer.Ressources[(int)RessourceType.Power3];
                            powerNeeded -= payedWithAdvancedPower;
                            int burnedPower = powerNeeded * 2;
                            activeplayer.Ressources[(int)RessourceType.Power3] -= payedWithAdvancedPower;
                            activeplayer.Ressources[(int)RessourceType.Power2] -= burnedPower;
                            activeplayer.Ressources[(int)RessourceType.Power1] += payedWithAdvancedPower + powerNeeded;
                            int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                            payedArr[(int)RessourceType.Worker] = paidShovelCount * activeplayer.ShovelWorkerCost - shovelWorkersNeeded;
                            payedArr[(int)RessourceType.Power3] = payedWithAdvancedPower;
                            payedArr[(int)RessourceType.Power2] = burnedPower;
                            messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                        }
                    }
                    else if (((activeplayer.Ressources[(int)RessourceType.Power3] + activeplayer.Ressources[(int)RessourceType.Power2] / 2) / 3 + activeplayer.Ressources[(int)RessourceType.Priest]) >= shovelWorkersNeeded)
                    {
                        activeplayer.Ressources[(int)RessourceType.Worker] = 0;
                        // Fallback: power covers as many whole workers as it can, (Power3 +
                        // Power2/2)/3, and priests cover the rest at one per worker. This branch
                        // is reached only when that quotient is below the shortfall, so at least
                        // one priest is spent. Example: shortfall 3, Power3 4 and Power2 3 give
                        // (4+1)/3 = 1 worker from power and 2 priests.
                        int payedWithAdvancedPower = (activeplayer.Ressources[(int)RessourceType.Power3] + activeplayer.Ressources[(int)RessourceType.Power2] / 2) / 3;
                        int payedWithPriests = shovelWorkersNeeded - payedWithAdvancedPower;
                        int power3PayWorkerAmount = 0;
                        int power2PayWorkerAmount = 0;
                        // Converts the power-covered workers back into power units. Power3 is
                        // drained first and any remainder is burned from Power2 at 2 to 1, as in
                        // the branch above.
                        powerNeeded = payedWithAdvancedPower * 3;
                        if (activeplayer.Ressources[(int)RessourceType.Power3] >= powerNeeded)
                        {
                            power3PayWorkerAmount = powerNeeded;
                            powerNeeded = 0;
                        }
                        else
                        {
                            power3PayWorkerAmount = activeplayer.Ressources[(int)RessourceType.Power3];
                            powerNeeded -= activeplayer.Ressources[(int)RessourceType.Power3];
                        }
                        power2PayWorkerAmount = powerNeeded * 2;
                        // The spent priests are only removed from Priest; nothing is added to
                        // PriestSupply here.
                        activeplayer.Ressources[(int)RessourceType.Priest] -= payedWithPriests;
                        activeplayer.Ressources[(int)RessourceType.Power3] -= power3PayWorkerAmount;
                        activeplayer.Ressources[(int)RessourceType.Power2] -= power2PayWorkerAmount;
                        activeplayer.Ressources[(int)RessourceType.Power1] += power3PayWorkerAmount + powerNeeded;
                        int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                        payedArr[(int)RessourceType.Worker] = paidShovelCount * activeplayer.ShovelWorkerCost - shovelWorkersNeeded;
                        payedArr[(int)RessourceType.Power3] = power3PayWorkerAmount;
                        payedArr[(int)RessourceType.Power2] = power2PayWorkerAmount;
                        payedArr[(int)RessourceType.Priest] = payedWithPriests;
                        messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                    }
                    else
                        throw new System.Exception("Can't afford the " + paidShovelCount + " shovels.");
                }
                else
                {
                    // Workers cover the whole cost. A zero cost sends no payment message.
                    activeplayer.Ressources[(int)RessourceType.Worker] -= shovelWorkersNeeded;
                    if (activeplayer.Ressources[(int)RessourceType.Worker] < 0)
                        throw new Exception("Cant have negative ressources");
                    if (shovelWorkersNeeded > 0)
                    {
                        int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                        payedArr[(int)RessourceType.Worker] = shovelWorkersNeeded;
                        messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                    }
                }
                #endregion

                #region change terraform
                // FieldIdsByColor indexes field ids per color. The id is removed from the old
                // color's list before the recolor and added to the new one afterwards, which keeps
                // the index in step with field.Color.
                game.Map.FieldIdsByColor[field.Color].Remove(field.Id);
                field.Color = action.TargetColor;
                game.Map.FieldIdsByColor[field.Color].Add(field.Id);
                messageManager.DisplayTerraformField(field.Id, field.Color);
                #endregion
            } 

            #region additional cost for reserved color placement
            // Extra costs apply only when the color actually changed; a field already of
            // TargetColor is exempt.
            if (action.AdditionalUnownedCost != null && !isUnchangedField)
            {
                // Flattened into an array indexed by RessourceType so that both cost dictionaries
                // can be summed per resource.
                int[] additionalCost = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                foreach (KeyValuePair<RessourceType,int> kv in action.AdditionalUnownedCost)
                {
                    additionalCost[(int)kv.Key] = kv.Value;
                }
                // Works on a copy so that the removals below leave game.ReservedColors untouched.
                List<FieldColor> reservedColors = new List<FieldColor>(game.ReservedColors);
                reservedColors.Remove(game.ColorToIce);
                reservedColors.Remove(game.ColorToVolcano);
                // AdditionalOwnedCost is added only when the old color is a reserved faction
                // color. Excluded are colors mapped to ice or volcano, Volcano itself, and the
                // colorless mapping unless shapeshifters are in play.
                if (reservedColors.Contains(prevColor) && prevColor != FieldColor.Volcano && game.ColorToIce != prevColor
                    && (game.ColorToColorless != prevColor || game.HasShapeshifters)) //not ashamans or shapeshifters on colorless
                {
                    foreach (KeyValuePair<RessourceType, int> kv in action.AdditionalOwnedCost)
                    {
                        additionalCost[(int)kv.Key] += kv.Value;
                    }
                }
                // Walks the summed costs; this loop acts on the Power1 and AnyCult entries.
                for (int i = 0; i < (int)RessourceType.NUM_RESOURCE_TYPES;i++ )
                {
                    if (additionalCost[i] == 0)
                        continue;
                    // A Power1 cost removes power tokens from the bowls, lowest first: Power1,
                    // then Power2, then Power3. It throws if all three together fall short.
                    // Example: cost 5 with Power1 2, Power2 1 and Power3 4 sets Power1 and Power2
                    // to 0 and lowers Power3 by 2.
                    if (i == (int)RessourceType.Power1)
                    {
                        int amountLeft = additionalCost[i];
                        if (activeplayer.Ressources[(int)RessourceType.Power1] >= amountLeft)
                        {
                            activeplayer.Ressources[(int)RessourceType.Power1] -= amountLeft;
                        }
                        else
                        {
                            amountLeft -= activeplayer.Ressources[(int)RessourceType.Power1];
                            activeplayer.Ressources[(int)RessourceType.Power1] = 0;
                            if (activeplayer.Ressources[(int)RessourceType.Power2] >= amountLeft)
                            {
                                activeplayer.Ressources[(int)RessourceType.Power2] -= amountLeft;
                            }
                            else
                            {
                                amountLeft -= activeplayer.Ressources[(int)RessourceType.Power2];
                                activeplayer.Ressources[(int)RessourceType.Power2] = 0;
                                if (activeplayer.Ressources[(int)RessourceType.Power3] >= amountLeft)
                                {
                                    activeplayer.Ressources[(int)RessourceType.Power3] -= amountLeft;
                                }
                                else
                                    throw new Exception("Can't affort to throw away more power");
                            }
                        }
                        // The message carries the whole additionalCost array, not just the Power1
                        // entry.
                        messageManager.DisplayPayedRessources(activeplayer.Id, additionalCost);
                        continue;
                    }
                    // A cult cost can't be settled here because the player must choose a track, so
                    // a PayChosenCultAction for the amount is queued instead.
                    if (i == (int)RessourceType.AnyCult)
                    {
                        PayChosenCultAction followUpAction = new PayChosenCultAction()
                        {
                            Amount = additionalCost[i],
                        };
                        // Inserted at the front of the queue. The house placement below is also
                        // inserted at index 0, so it ends up ahead of this payment.
                        game.RoundDescription.EnqueuedActions.Insert(0, followUpAction);
                        continue;
                    }
                }
            }
            #endregion

            #region place houses
            // Works on a copy so that clearing preconditions and setting the target leave the
            // player's template BuildHouseAction unchanged.
            PlaceHouseAction placeH = (PlaceHouseAction)TXMActionBase.CopyAction(activeplayer.BuildHouseAction);
            // A house is offered only outside end-of-round terraforms, only when the build cost is
            // affordable, and only while the Houses count is below 8.
            if (!action.EndOfRound && PreconditionController.CheckRessourceAndPowerCosts(game, activeplayer, placeH.PaymentDict,true)
                && activeplayer.Ressources[(int)RessourceType.Houses] < 8)
            {
                // Preconditions are emptied on the copy so that the queued placement runs without
                // re-checking them; cost and house count were checked just above.
                placeH.Preconditions.Clear();
                placeH.TargetFieldId = field.Id;
                // An untouched field gets a mandatory house. A freshly terraformed field gets an
                // OptionalAction keyed "OptionalPlaceHouse", which CompleteOptionalAction
                // resolves. When no house can be had, only the untouched case throws.
                if (isUnchangedField)
                    game.RoundDescription.EnqueuedActions.Insert(0, placeH);
                else
                {
                    game.RoundDescription.EnqueuedActions.Insert(0, new OptionalAction()
                    {
                        Action = placeH,
                        LocaString="OptionalPlaceHouse"
                    });
                }
            }
            else if (isUnchangedField)
                throw new Exception("Must be able to build a house but can't afford one");
            #endregion

            #region ice/lava open field over range clear
            // Ice and Volcano fields can only be worked by players of that home color, so the
            // field is dropped from every other player's open and teleport range lists.
            if (action.TargetColor == FieldColor.Ice || action.TargetColor == FieldColor.Volcano)
            {
                for (int i = 0; i < game.PlayerGuidsSorted.Count;i++ )
                {
                    Guid player = game.PlayerGuidsSorted[i];
                    if (player == activeplayer.Id)
                        continue;
                    game.Players[player].OpenFieldsInRange.Remove(field.Id);
                    game.Players[player].FieldsInTeleportRange.Remove(field.Id);
                }
            }
            #endregion

            #region mountain clear
            // A field that was Mountain no longer belongs in the teleport range of other Dwarves
            // players.
            if (prevColor == FieldColor.Mountain)
            {
                for (int i = 0; i < game.PlayerGuidsSorted.Count; i++)
                {
                    Guid player = game.PlayerGuidsSorted[i];
                    if (game.Players[player].Faction == FactionType.Dwarves && player != activeplayer.Id)
                    {
                        game.Players[player].FieldsInTeleportRange.Remove(field.Id);
                    }
                }
            }
            #endregion

            #region ocean clear
            // In the same way, a former Ocean field leaves the teleport range of other Fakirs
            // players.
            if (prevColor == FieldColor.Ocean)
            {
                for (int i = 0; i < game.PlayerGuidsSorted.Count; i++)
                {
                    Guid player = game.PlayerGuidsSorted[i];
                    if (game.Players[player].Faction == FactionType.Fakirs && player != activeplayer.Id)
                    {
                        game.Players[player].FieldsInTeleportRange.Remove(field.Id);
                    }
                }
            }
            #endregion
            
            DoFollowupAction(action, game, activeplayer, messageManager, true);

        }

        /// <summary>
        /// Terraforms in two replies. The first call, with ReplyType IntegerReply, takes the chosen
        /// field, charges teleport cost for Fakirs or Dwarves when the field is in
        /// FieldsInTeleportRange, and asks for a color while leaving ActionToComplete in place. The
        /// second call, with FieldColorReply, pays shovels and recolors the field, or accepts an
        /// unchanged home-colored field and forces a house; it then queues optional follow-ups and
        /// prunes other players' range lists. Darklings pay with priests or with power at 5 per
        /// shovel and score 2 points per paid shovel; every other faction pays with workers or
        /// power.
        /// </summary>
        private static void CompleteTerraformAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            TerraformAction action = (TerraformAction)game.RoundDescription.ActionToComplete;
            // The field checks run on both calls, so SelectedInteger must still point at the same
            // field when the color reply arrives.
            MapField field = game.Map.FieldsAsList[game.RoundDescription.SelectedInteger];

            if (field.Owner != Guid.Empty)
            {
                throw new Exception("Cant terraform a field that already belongs to someone");
            }
            if ((field.Color == FieldColor.Ice || field.Color == FieldColor.Volcano) && field.Color != activeplayer.Homefield)
            {
                throw new Exception("Cant terraform away from Ice or Volcano");
            }

            if (field.Color == FieldColor.River)
                throw new Exception("Can't terraform river");

            FieldColor newColor;
            // A colorless home faction uses game.ColorToColorless as its effective home color for
            // the house and free-shovel checks below.
            FieldColor homeColor = activeplayer.Homefield;
            if (homeColor == FieldColor.Colorless)
            {
                homeColor = game.ColorToColorless;
            }
                

            if (game.RoundDescription.ReplyType == ReplyType.IntegerReply)
            {
                // Teleport cost is charged now, before the color is chosen. IsTeleporting carries
                // that fact into the second call; fields outside FieldsInTeleportRange cost
                // nothing here.
                if (activeplayer.Faction == FactionType.Fakirs || activeplayer.Faction == FactionType.Dwarves)
                {
                    if (activeplayer.FieldsInTeleportRange.Contains(field.Id))
                    {
                        ExecutePayment(activeplayer.TeleportCost, game, activeplayer, messageManager);
                        game.RoundDescription.IsTeleporting = true;
                    }
                }
                // Sets up RoundDescription so that the next reply routes back into this method
                // with a color.
                game.RoundDescription.CurrentPlayerID = activeplayer.Id;
                game.RoundDescription.ReplyType = ReplyType.FieldColorReply;
                game.RoundDescription.ActionToComplete = action;
                messageManager.InteractionChooseTerraformColor(activeplayer.Id, field.Id, action.FreeAmount,action.EndOfRound);
                return;
            }
            else if (game.RoundDescription.ReplyType == ReplyType.FieldColorReply)
            {
                // Kept for the mountain and ocean range clearing after the recolor.
                FieldColor oldColor = field.Color;

                newColor = game.RoundDescription.SelectedColor;
                if (newColor == FieldColor.Colorless)
                    throw new Exception("Can't terraform to colorless");
                // Choosing the current color means no terraform. That is allowed only on the home
                // color outside end of round, and a house is then mandatory.
                if (field.Color == newColor) //No terraform changes
                {
                    #region place house
                    // ShovelUsed is 0 because nothing was dug.
                    game.RoundDescription.ShovelUsed = 0;
                    if (field.Color != homeColor || action.EndOfRound) //had to really change color
                        throw new Exception("Didn't change the color of the field even though you can't build on it. It's forbidden to take actions and not fulfill them");
                    // TargetFieldId is written to the player's own BuildHouseAction; the queued
                    // action is a copy with its preconditions emptied.
                    PlaceHouseAction placeH = (PlaceHouseAction)activeplayer.BuildHouseAction;
                    if (PreconditionController.CheckRessourceAndPowerCosts(game, activeplayer, placeH.PaymentDict, true)
                        && activeplayer.Ressources[(int)RessourceType.Houses] < 8 && !action.EndOfRound)
                    {
                        placeH.TargetFieldId = field.Id;
                        TXMActionBase placeHnopreq = TXMActionBase.CopyAction(placeH);
                        placeHnopreq.Preconditions.Clear();
                        game.RoundDescription.EnqueuedActions.Insert(0, placeHnopreq); //force to place house, instead of optional ords preconditions checks can break the func
                    }
                    else
                    {
                        throw new Exception("Must be able to build a house but can't afford one");
                    }
                    #endregion
                }
                else  //change terraform
                {
                    #region shovels for terraform
                    // Number of steps between the current and the chosen color, as counted by
                    // MapController.GetTerraformSteps.
                    int shovelsNeeded = MapController.GetTerraformSteps(newColor, field.Color, game);
                    int unpaidShovels = shovelsNeeded;
                    // ShovelUsed records all the steps, free ones included.
                    game.RoundDescription.ShovelUsed = unpaidShovels;
                    // Free shovels are deducted and the result is clamped at zero. Example: 3
                    // steps with FreeAmount 1 leave 2 to pay; 1 step with FreeAmount 2 leaves 0.
                    unpaidShovels -= action.FreeAmount;
                    if (unpaidShovels < 0)
                        unpaidShovels = 0;
                    // End-of-round terraforms may run on free shovels only.
                    if (action.EndOfRound && unpaidShovels > 0)
                        throw new Exception("Can't buy additional shovels at the end of a round"); //this shouldnt happen, since not considered in preconditions
                    if (activeplayer.Faction != FactionType.Darklings)
                    { //don't have this opportunity as darkling, although this is inconsistent with how priests are handled
                        #region pay shovel worker
                        // Same worker-then-power scheme as in CompleteTerraformToColorAction, but
                        // with no priest fallback: if Power3 + Power2/2 can't cover 3 power per
                        // missing worker, it throws.
                        int payedShovelsCount = unpaidShovels;
                        int shovelWorkersNeeded = payedShovelsCount * activeplayer.ShovelWorkerCost;
                        // Stops before paying if the worker count is already negative.
                        if (activeplayer.Ressources[(int)RessourceType.Worker] < 0)
                            throw new Exception("Somewhere worker gets negative");
                        if (activeplayer.Ressources[(int)RessourceType.Worker] < shovelWorkersNeeded)
                        {
                            shovelWorkersNeeded -= activeplayer.Ressources[(int)RessourceType.Worker];
                            int powerNeeded = shovelWorkersNeeded * 3;
                            if (activeplayer.Ressources[(int)RessourceType.Power3] + activeplayer.Ressources[(int)RessourceType.Power2] / 2 >= powerNeeded)
                            {
                                if (activeplayer.Ressources[(int)RessourceType.Power3] >= powerNeeded)
                                {
                                    int payedWithAdvancedPower = powerNeeded;
                                    activeplayer.Ressources[(int)RessourceType.Worker] = 0;
                                    activeplayer.Ressources[(int)RessourceType.Power3] -= payedWithAdvancedPower;
                                    activeplayer.Ressources[(int)RessourceType.Power1] += payedWithAdvancedPower;
                                    int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                                    payedArr[(int)RessourceType.Worker] = payedShovelsCount * activeplayer.ShovelWorkerCost - shovelWorkersNeeded;
                                    payedArr[(int)RessourceType.Power3] = payedWithAdvancedPower;
                                    messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                                }
                                else
                                {
                                    // Example: 2 missing workers need 6 power. With Power3 2 and
                                    // Power2 10, 2 come from Power3, the remaining 4 are burned as
                                    // 8 from Power2, and Power1 gains 6.
                                    int payedWithAdvancedPower = activeplayer.Ressources[(int)RessourceType.Power3];
                                    powerNeeded -= payedWithAdvancedPower;
                                    int burnedPower = powerNeeded * 2;
                                    activeplayer.Ressources[(int)RessourceType.Worker] = 0;
                                    activeplayer.Ressources[(int)RessourceType.Power3] -= payedWithAdvancedPower;
                                    activeplayer.Ressources[(int)RessourceType.Power2] -= burnedPower;
                                    activeplayer.Ressources[(int)RessourceType.Power1] += payedWithAdvancedPower + powerNeeded;
                                    int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                                    payedArr[(int)RessourceType.Worker] = payedShovelsCount * activeplayer.ShovelWorkerCost - shovelWorkersNeeded;
                                    payedArr[(int)RessourceType.Power3] = payedWithAdvancedPower;
                                    payedArr[(int)RessourceType.Power2] = burnedPower;
                                    messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                                }
                            }
                            else
                                throw new System.Exception("Can't afford the " + unpaidShovels + " shovels.");
                        }
                        else
                        {
                            // Workers cover the cost. A zero cost sends no message.
                            activeplayer.Ressources[(int)RessourceType.Worker] -= shovelWorkersNeeded;

                            if (shovelWorkersNeeded > 0)
                            {
                                int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                                payedArr[(int)RessourceType.Worker] = shovelWorkersNeeded;
                                messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region pay shovel priest
                        // Darklings pay one priest per shovel, and the spent priests go back to
                        // PriestSupply.
                        int payedShovelsCount = unpaidShovels;
                        if (activeplayer.Ressources[(int)RessourceType.Priest] < payedShovelsCount)
                        { //not enough priests
                            // The shortfall left after using every priest; each missing shovel
                            // costs 5 power, with Power2 again counting at half. Example: 3
                            // shovels and 1 priest leave 2 missing, so powerNeeded is 10.
                            payedShovelsCount -= activeplayer.Ressources[(int)RessourceType.Priest];
                            int powerNeeded = payedShovelsCount * 5;
                            if (activeplayer.Ressources[(int)RessourceType.Power3] + activeplayer.Ressources[(int)RessourceType.Power2] / 2 >= powerNeeded)
                            {//got enough power
                                if (activeplayer.Ressources[(int)RessourceType.Power3] >= powerNeeded)
                                { //have enough level 3 power
                                    int payedWithAdvancedPower = powerNeeded;
                                    // Every priest held is spent in this branch and returned to
                                    // PriestSupply.
                                    activeplayer.Ressources[(int)RessourceType.PriestSupply] += activeplayer.Ressources[(int)RessourceType.Priest];
                                    activeplayer.Ressources[(int)RessourceType.Priest] = 0;
                                    activeplayer.Ressources[(int)RessourceType.Power3] -= payedWithAdvancedPower;
                                    activeplayer.Ressources[(int)RessourceType.Power1] += payedWithAdvancedPower;
                                    int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                                    // unpaidShovels minus the count still missing equals the
                                    // number of priests spent.
                                    payedArr[(int)RessourceType.Priest] = unpaidShovels - payedShovelsCount;
                                    payedArr[(int)RessourceType.Power3] = payedWithAdvancedPower;
                                    messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                                }
                                else
                                { //have to burn level 2
                                    // Continuing the example: with Power3 6 and Power2 10, 6 come
                                    // from Power3, the remaining 4 are burned as 8 from Power2,
                                    // and Power1 gains 10.
                                    int payedWithAdvancedPower = activeplayer.Ressources[(int)RessourceType.Power3];
                                    powerNeeded -= payedWithAdvancedPower;
                                    int burnedPower = powerNeeded * 2;
                                    activeplayer.Ressources[(int)RessourceType.PriestSupply] += activeplayer.Ressources[(int)RessourceType.Priest];
                                    activeplayer.Ressources[(int)RessourceType.Priest] = 0;
                                    activeplayer.Ressources[(int)RessourceType.Power3] -= payedWithAdvancedPower;
                                    activeplayer.Ressources[(int)RessourceType.Power2] -= burnedPower;
                                    activeplayer.Ressources[(int)RessourceType.Power1] += payedWithAdvancedPower + powerNeeded;
                                    int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                                    payedArr[(int)RessourceType.Priest] = unpaidShovels - payedShovelsCount;
                                    payedArr[(int)RessourceType.Power3] = payedWithAdvancedPower;
                                    payedArr[(int)RessourceType.Power2] = burnedPower;
                                    messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                                }

                            }
                            else
                                throw new System.Exception("Can't afford the " + unpaidShovels + " shovels.");
                        }
                        else //can pay with priest
                        {
                            // Enough priests: exactly one per shovel moves to PriestSupply.
                            int payedwithpriest = payedShovelsCount;
                            activeplayer.Ressources[(int)RessourceType.PriestSupply] += payedwithpriest;
                            activeplayer.Ressources[(int)RessourceType.Priest] -= payedwithpriest;
                            if (payedwithpriest > 0)
                            {
                                int[] payedArr = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
                                payedArr[(int)RessourceType.Priest] = payedwithpriest;
                                messageManager.DisplayPayedRessources(activeplayer.Id, payedArr);
                            }
                        }
                        // Score is queued for every paid shovel, whether priests or power paid for
                        // it. At 2 points each, 3 shovels give 6.
                        if (unpaidShovels > 0)
                        { //2 points for terraform
                            game.RoundDescription.EnqueuedActions.Insert(0, new EarnScoreAction()
                            {
                                Amount = 2 * unpaidShovels,
                                IncomeSource = IncomeSource.None
                            });
                        }
                        #endregion
                    }

                    #endregion
                    #region terraform
                    // Keeps FieldIdsByColor in step with the new color, as in the fixed-color
                    // terraform.
                    game.Map.FieldIdsByColor[field.Color].Remove(field.Id);
                    field.Color = newColor;
                    game.Map.FieldIdsByColor[field.Color].Add(field.Id);
                    messageManager.DisplayTerraformField(field.Id, field.Color);
                    #endregion
                    #region optionals
                    // Unused free shovels can be offered as a further optional terraform. Without
                    // network info, or with a network version above 35, the field must also now
                    // match the home color; otherwise only the leftover count matters.
                    if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 35)
                    {
                        if (shovelsNeeded < action.FreeAmount && field.Color == homeColor) //didn't use free shovels
                        {
                            // The follow-up is marked EndOfRound, so it can neither buy shovels
                            // nor place a house, and it carries only the unused free shovels.
                            // Example: FreeAmount 2 with 1 step used leaves 1.
                            TerraformAction oaction = new TerraformAction()
                            {
                                EndOfRound = true,
                                FreeAmount = action.FreeAmount - shovelsNeeded,
                            };
                            // Offered only if MapController.AnyOpenFieldsInRange finds a candidate
                            // field.
                            if (MapController.AnyOpenFieldsInRange(game, activeplayer, true)) //is there a field to terraform?
                                game.RoundDescription.EnqueuedActions.Insert(0, new OptionalAction
                                {
                                    Action = oaction,
                                    LocaString = "OptionalAdditionalTerraform"
                                });
                        }
                    }
                    else if (shovelsNeeded < action.FreeAmount)
                    {
                        TerraformAction oaction = new TerraformAction()
                        {
                            EndOfRound = true,
                            FreeAmount = action.FreeAmount - shovelsNeeded,
                        };
                        if (MapController.AnyOpenFieldsInRange(game, activeplayer, true)) //is there a field to terraform?
                            game.RoundDescription.EnqueuedActions.Insert(0, new OptionalAction
                            {
                                Action = oaction,
                                LocaString = "OptionalAdditionalTerraform"
                            });
                    }
                    // A field recolored to the home color outside end of round gets a house
                    // offered as an OptionalAction. If the cost can't be paid or the Houses count
                    // has reached 8, nothing is queued.
                    if (homeColor == newColor && !action.EndOfRound)
                    {
                        PlaceHouseAction placeH = (PlaceHouseAction)activeplayer.BuildHouseAction;
                        if (PreconditionController.CheckRessourceAndPowerCosts(game, activeplayer, placeH.PaymentDict, true)
                            && activeplayer.Ressources[(int)RessourceType.Houses] < 8) //if can't afford sell houses ignore
                        {
                            // Copied before any change so that the player's template
                            // BuildHouseAction stays untouched.
                            placeH = (PlaceHouseAction)TXMActionBase.CopyAction(placeH);
                            placeH.Preconditions.Clear();
                            placeH.TargetFieldId = field.Id;
                            game.RoundDescription.EnqueuedActions.Insert(0, new OptionalAction
                            {
                                Action = placeH,
                                LocaString = "OptionalPlaceHouse"
                            });
                        }
                    }
                    #endregion
                }

                #region ice/lava open field over range clear
                // Same pruning as in CompleteTerraformToColorAction. It also runs when the color
                // was kept, comparing newColor and oldColor.
                if (newColor == FieldColor.Ice || newColor == FieldColor.Volcano)
                {
                    for (int i = 0; i < game.PlayerGuidsSorted.Count; i++)
                    {
                        Guid player = game.PlayerGuidsSorted[i];
                        if (player == activeplayer.Id)
                            continue;
                        game.Players[player].OpenFieldsInRange.Remove(field.Id);
                        game.Players[player].FieldsInTeleportRange.Remove(field.Id);
                    }
                }
                #endregion
                #region mountain clear
                if (oldColor == FieldColor.Mountain)
                {
                    for (int i = 0; i < game.PlayerGuidsSorted.Count; i++)
                    {
                        Guid player = game.PlayerGuidsSorted[i];
                        if (game.Players[player].Faction == FactionType.Dwarves && player != activeplayer.Id)
                        {
                            game.Players[player].FieldsInTeleportRange.Remove(field.Id);
                        }
                    }
                }
                #endregion
                #region ocean clear
                if (oldColor == FieldColor.Ocean)
                {
                    for (int i = 0; i < game.PlayerGuidsSorted.Count; i++)
                    {
                        Guid player = game.PlayerGuidsSorted[i];
                        if (game.Players[player].Faction == FactionType.Fakirs && player != activeplayer.Id)
                        {
                            game.Players[player].FieldsInTeleportRange.Remove(field.Id);
                        }
                    }
                }
                #endregion
            }
            // IsTeleporting was set on the first call. It is cleared here, and the action is
            // copied so that only the copy has FollowUpTriggerType set to Teleport when
            // DoFollowupAction sees it.
            if (game.RoundDescription.IsTeleporting)
            {
                game.RoundDescription.IsTeleporting = false;
                action = (TerraformAction)TXMActionBase.CopyAction(action);
                action.FollowUpTriggerType = ActionType.Teleport;
            }
            DoFollowupAction(action, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Builds a bridge between the field at SelectedInteger, which the player must own, and the
        /// field at SelectedInteger2. Each field keeps BridgesIds and a Locked map keyed by
        /// neighbour id. The bridge must be listed and locked on both sides, and building it means
        /// unlocking both sides. Afterwards city detection and the player's open fields are
        /// recomputed so that they account for the new link.
        /// </summary>
        private static void CompletePlaceBridge(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            MapField field1 = game.Map.FieldsAsList[game.RoundDescription.SelectedInteger];
            if (field1.Owner != activeplayer.Id)
                throw new Exception("Fromfield doesn't belong to the player for bridgebuilding.");
            MapField field2 = game.Map.FieldsAsList[game.RoundDescription.SelectedInteger2];
            bool found = false;
            // Looks for field2 among field1's possible bridges. A Locked value of false there
            // means the bridge already stands, and the method throws.
            for (int i = 0; i < field1.BridgesIds.Count; i++)
            {
                if (field1.BridgesIds[i] == field2.Id)
                {
                    found = true;
                    if (!field1.Locked[field1.BridgesIds[i]])
                        throw new Exception("Bridge already built between fields " + field1.Id + " and " + field2.Id);
                    // Unlocking is the built state: Locked false marks an existing bridge.
                    field1.Locked[field1.BridgesIds[i]] = false;
                    break;
                }
            }
            if (!found)
                throw new Exception("Cant find bridge between "+field1.Id+" and "+field2.Id);

            found = false;
            // Mirror check on field2's side, so both directions end up unlocked.
            for (int i = 0; i < field2.BridgesIds.Count; i++)
            {
                if (field2.BridgesIds[i] == field1.Id)
                {
                    found = true;
                    if (!field2.Locked[field2.BridgesIds[i]])
                        throw new Exception("Bridge already built between fields " + field1.Id + " and " + field2.Id);
                    field2.Locked[field2.BridgesIds[i]] = false;
                    break;
                }
            }
            if (!found)
                throw new Exception("Cant find bridge between " + field1.Id + " and " + field2.Id);

            messageManager.DisplayBridgePlaced(activeplayer.Id,field1.Id,field2.Id);

            MapController.CheckForCity(game.Map, game, activeplayer, field1.Id, false); //recheck building city
            MapController.SetOpenFieldsInRange(game, activeplayer, false); //recheck open fields for house building
            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, true);

        }

        /// <summary>
        /// Moves the player on the cult track chosen in SelectedRessource by 1, or by 2 with
        /// EarnAdditionalCultWithPriest, through a queued EarnRessourceAction with IncomeSource
        /// Cult. The priest itself is not deducted in this method.
        /// </summary>
        private static void CompleteSpendPriestForCultAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            RessourceType cultType = game.RoundDescription.SelectedRessource;
            int cultEarned = 1;
            if (activeplayer.SpecialAbilities.Contains(SpecialAbility.EarnAdditionalCultWithPriest)) //darkling
                cultEarned++;
            game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction()
            {
                RessourceDict = new Dictionary<RessourceType, int>() { { cultType, cultEarned } },
                IncomeSource = IncomeSource.Cult
            });
            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Claims the first free priest slot on the chosen cult track and queues the cult gain that
        /// slot gives, plus 1 with EarnAdditionalCultWithPriest.
        /// </summary>
        private static void CompletePlacePriestForCultAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            RessourceType cultType = game.RoundDescription.SelectedRessource;
            int cultEarned = 0;
            // Each case scans its slot list in order and stops at the first slot whose Owner is
            // Guid.Empty. It takes that slot for the player and reports the slot's index.
            switch (cultType)
            {
                case RessourceType.CultAir:
                    for (int i = 0; i < game.AirPriestSlots.Count;i++ )
                    {
                        if (game.AirPriestSlots[i].Owner == Guid.Empty)
                        {
                            cultEarned = game.AirPriestSlots[i].CultEarned;
                            if (activeplayer.SpecialAbilities.Contains(SpecialAbility.EarnAdditionalCultWithPriest)) //darkling
                                cultEarned++;
                            game.AirPriestSlots[i].Owner = activeplayer.Id;
                            messageManager.DisplayPriestPlaced(activeplayer.Id, cultType, i);
                            break;
                        }
                    }
                    break;
                case RessourceType.CultFire:
                    for (int i = 0; i < game.FirePriestSlots.Count; i++)
                    {
                        if (game.FirePriestSlots[i].Owner == Guid.Empty)
                        {
                            cultEarned = game.FirePriestSlots[i].CultEarned;
                            if (activeplayer.SpecialAbilities.Contains(SpecialAbility.EarnAdditionalCultWithPriest)) //darkling
                                cultEarned++;
                            game.FirePriestSlots[i].Owner = activeplayer.Id;
                            messageManager.DisplayPriestPlaced(activeplayer.Id, cultType, i);
                            break;
                        }
                    }
                    break;
                case RessourceType.CultEarth:
                    for (int i = 0; i < game.EarthPriestSlots.Count; i++)
                    {
                        if (game.EarthPriestSlots[i].Owner == Guid.Empty)
                        {
                            cultEarned = game.EarthPriestSlots[i].CultEarned;
                            if (activeplayer.SpecialAbilities.Contains(SpecialAbility.EarnAdditionalCultWithPriest)) //darkling
                                cultEarned++;
                            game.EarthPriestSlots[i].Owner = activeplayer.Id;
                            messageManager.DisplayPriestPlaced(activeplayer.Id, cultType, i);
                            break;
                        }
                    }
                    break;
                case RessourceType.CultWater:
                    for (int i = 0; i < game.WaterPriestSlots.Count; i++)
                    {
                        if (game.WaterPriestSlots[i].Owner == Guid.Empty)
                        {
                            cultEarned = game.WaterPriestSlots[i].CultEarned;
                            if (activeplayer.SpecialAbilities.Contains(SpecialAbility.EarnAdditionalCultWithPriest)) //darkling
                                cultEarned++;
                            game.WaterPriestSlots[i].Owner = activeplayer.Id;
                            messageManager.DisplayPriestPlaced(activeplayer.Id, cultType, i);
                            break;
                        }
                    }
                    break;
            }
            // cultEarned stays 0 when every slot is taken or when SelectedRessource is none of the
            // four cult tracks, so either case throws.
            if (cultEarned == 0)
                throw new Exception("No priest slot free for "+cultType);
            // Inserted at the front of the queue, so the cult gain comes before anything queued
            // earlier.
            game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction()
            {
                RessourceDict = new Dictionary<RessourceType, int>() { { cultType, cultEarned} },
                IncomeSource = IncomeSource.Cult
            });
            DoFollowupAction(game.RoundDescription.ActionToComplete, game, activeplayer, messageManager, true);
        }

        /// <summary>
        /// Applies the player's yes/no reply to an OptionalAction. On yes, the wrapped action is
        /// queued. On no, only the "Optional_AddPlacementSpecialAbility" offer has a consequence:
        /// it grants one priest.
        /// </summary>
        private static void CompleteOptionalAction(Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            OptionalAction action = (OptionalAction)game.RoundDescription.ActionToComplete;
            if (game.RoundDescription.SelectedBool)
            {
                // An accepted house goes to the end of the queue rather than the front. Its field
                // leaves OpenFieldsInRange at once, so it no longer counts as open while the
                // placement waits.
                if (action.LocaString == "OptionalPlaceHouse")
                {
                    PlaceHouseAction placeH = (PlaceHouseAction)action.Action;
                    activeplayer.OpenFieldsInRange.Remove(placeH.TargetFieldId);
                    game.RoundDescription.EnqueuedActions.Add(action.Action); //better to end of round if briding boosters or fakir teleport
                    //having more resources might give room for better decisions
                    //as a tradeoff someone could use additional resources + tools for a large result
                }
                else
                {
                    // Any other accepted option runs next.
                    game.RoundDescription.EnqueuedActions.Insert(0, action.Action);
                }

            } else if (action.LocaString == "Optional_AddPlacementSpecialAbility")
            {
                // Declining this offer gives one priest, with ForceRiverwalkerPriest set.
                game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction()
                {
                    RessourceDict = new Dictionary<RessourceType, int>() {{ RessourceType.Priest, 1} },
                    ForceRiverwalkerPriest = true, 
                });
            }
            // Called for both answers, with the OptionalAction itself rather than the wrapped
            // action.
            DoFollowupAction(action, game, activeplayer, messageManager, true);

        }
    }
}
