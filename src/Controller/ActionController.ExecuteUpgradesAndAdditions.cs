/*
 * Carries out actions that give the active player mana from a neighbour, upgrade a building,
 * shovel or boat, add abilities, triggers, income or player actions, or change city cost. Most
 * handlers cast the generic action to its concrete type, change the player or game state, tell the
 * message manager, and then call DoFollowupAction to go on. The building upgrade instead stores
 * the action in RoundDescription and waits for an integer reply. The neighbouring-mana handler
 * either queues an earn action at once, queues an optional offer, skips it, or calls itself again
 * with AlreadyAccepted set.
 */
using garvoVo.BaseLogic;
using BaseModel = garvoVo.BaseLogic.BaseModel;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Preconditions;
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Controller
{
    public static partial class ActionController
    {
        #region private

        /// <summary>
        /// Decides whether the active player takes mana for a neighbour's field at act.TargetField,
        /// where taking a gain of n costs n - 1 score.
        /// </summary>
        private static void ExecuteEarnNeighboringManaAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            EarnNeighboringManaAction act = (EarnNeighboringManaAction)action;

            int manaGain = 0;
            // Network games below version 11 use GetManaGain, while local games (NetworkGameInfos
            // null) and later versions use GetManaGainNew.
            if (game.NetworkGameInfos != null && game.NetworkGameInfos.Version < 11)
            {
                manaGain = MapController.GetManaGain(game.Map, act.TargetField, activeplayer, false);
            }
            else
            {
                manaGain = MapController.GetManaGainNew(game.Map, act.TargetField, activeplayer, false);
            }
            // Caps the gain at score + 1 so the cost never exceeds the score, e.g. score 2 and
            // gain 5 gives gain 3 at cost 2; this applies only to local games and versions above
            // 31.
            if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 31)
            {
                if (manaGain > activeplayer.Score + 1)
                {
                    manaGain = (int)activeplayer.Score + 1;
                }
            }
            // With nothing to gain, the handler moves on and leaves SomeoneCouldGetMana unset.
            if (manaGain == 0)
            {
                DoFollowupAction(action, game, activeplayer, messageManager);
                return;
            }
            game.RoundDescription.SomeoneCouldGetMana = true;

            // The target field's Owner is used directly as an index into game.Players.
            Player neighboringPlayer = game.Players[game.Map.FieldsAsList[act.TargetField].Owner];
            // Accepts at once if act.AlreadyAccepted is set, or if the gain is 1 (free),
            // alwaysAskForManaAcceptance is off, and the neighbour is not Shapeshifters or
            // Cultists or mana is already being taken this round.
            if (manaGain == 1 && (((neighboringPlayer.Faction != FactionType.Shapeshifters && neighboringPlayer.Faction != FactionType.Cultists) || game.RoundDescription.AlreadyGettingMana) && game.alwaysAskForManaAcceptance == false) || act.AlreadyAccepted)
            {
                game.RoundDescription.AlreadyGettingMana = true;
                // The cost is taken from the player's ScoreSacrificeForPower budget, and the earn
                // is inserted at index 0 so it runs before anything already queued.
                int scoreCost = manaGain - 1;
                activeplayer.ScoreSacrificeForPower -= scoreCost;
                game.RoundDescription.EnqueuedActions.Insert(0,
                    new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, manaGain } },
                        ScoreCost = scoreCost,
                        IncomeSource = IncomeSource.Syphon
                    }
                   );
            }
            else if (game.MetaGameInfos.GameType == BaseModel.GameType.Multiplayer || game.Copy) // if multiplayer we need to have the same number output
            {
                // Accepting the offer re-runs this handler with AlreadyAccepted true, which then
                // takes the first branch; MinScorePrecondition requires a score of at least gain -
                // 1.
                game.RoundDescription.EnqueuedActions.Insert(0,
                    new OptionalAction()
                    {
                        LocaString = "Optional_EarnNeighboringMana",
                        LocaValue = act.TargetField,
                        Action = new EarnNeighboringManaAction() { AlreadyAccepted = true, TargetField = act.TargetField },
                        Preconditions= new List<PreconditionBase>() { new MinScorePrecondition() { Amount = manaGain - 1} }
                    }
                   );
            }
            else
            {
                // Counts as having tokens when pool 1 or pool 2 is above zero.
                bool hasPowerTokens = activeplayer.Ressources[(int)RessourceType.ManaPool1] > 0 || activeplayer.Ressources[(int)RessourceType.ManaPool2] > 0;
                int scoreCost = manaGain - 1;
                // Declines automatic acceptance when the player wants manual choices, has no
                // tokens in pools 1 or 2, or the cost is over the remaining
                // ScoreSacrificeForPower. It also declines when the player rejects power from a
                // Shapeshifters or Cultists neighbour and no mana is being taken yet this round.
                if (((activeplayer.ManualPower == true || hasPowerTokens == false  || scoreCost > activeplayer.ScoreSacrificeForPower) || (neighboringPlayer.Faction == FactionType.Shapeshifters && activeplayer.RejectPowerFromShapeshifters == true && game.RoundDescription.AlreadyGettingMana == false) || (neighboringPlayer.Faction == FactionType.Cultists && activeplayer.RejectPowerFromCultist == true && game.RoundDescription.AlreadyGettingMana == false)))
                {
                    // Only a manual player with tokens is asked. The turn ends, control comes back
                    // to this player, and the offer follows; all three are appended, so they run
                    // after what is already queued. In every other declined case the mana is
                    // silently skipped.
                    if(activeplayer.ManualPower && hasPowerTokens)
                    {
                        game.RoundDescription.EnqueuedActions.Add(new EndTurnAction());
                        game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction() { NewPlayerId = activeplayer.Id });
                        game.RoundDescription.EnqueuedActions.Add(
                        new OptionalAction()
                        {
                            LocaString = "Optional_EarnNeighboringMana",
                            LocaValue = act.TargetField,
                            Action = new EarnNeighboringManaAction() { AlreadyAccepted = true, TargetField = act.TargetField },
                            Preconditions = new List<PreconditionBase>() { new MinScorePrecondition() { Amount = manaGain - 1 } }
                        });
                    }
                    DoFollowupAction(action, game, activeplayer, messageManager);
                    return;
                }
                else
                {
                    // Automatic acceptance works by recursing with AlreadyAccepted set. The inner
                    // call enqueues the earn and calls DoFollowupAction itself, so returning here
                    // avoids a second followup.
                    act.AlreadyAccepted = true;
                    ExecuteEarnNeighboringManaAction(act, game, activeplayer, messageManager);
                    return;
                }
            }
            // Only the accept and multiplayer branches reach this call.
            DoFollowupAction(action, game, activeplayer, messageManager);
        }

        /// <summary>
        /// Does not complete the upgrade here; it sets up an integer reply with this action as
        /// ActionToComplete, asks the player which building to upgrade, and calls no followup.
        /// </summary>
        private static void ExecuteUpgradeBuildingAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            UpgradeBuildingAction act = (UpgradeBuildingAction)action;
            game.RoundDescription.CurrentPlayerID = activeplayer.Id;
            game.RoundDescription.ReplyType = ReplyType.IntegerReply;
            game.RoundDescription.ActionToComplete = action;
            game.RoundDescription.ActionHappened = true;
            messageManager.InteractionChoseBuildingToUpgrade(activeplayer.Id, act.FromBuilding, act.ToBuilding);
        }

        private static void ExecuteUpgradeShovelAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            // Each shovel upgrade lowers the worker cost by one.
            activeplayer.ShovelWorkerCost -= 1;
            messageManager.DisplayShovelUpgraded(activeplayer.Id, activeplayer.ShovelWorkerCost);
            DoFollowupAction(action, game, activeplayer, messageManager);
        }
        private static void ExecuteUpgradeBoatAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            activeplayer.CurrentBoat += 1;
            messageManager.DisplayBoatUpgraded(activeplayer.Id, activeplayer.CurrentBoat);
            // A bigger boat widens reach, so the open fields in range are worked out again.
            MapController.SetOpenFieldsInRange(game, activeplayer, false);
            DoFollowupAction(action, game, activeplayer, messageManager);
        }
        private static void ExecuteAddSpecialAbilityAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            AddSpecialAbilityAction act = (AddSpecialAbilityAction)action;
            activeplayer.SpecialAbilities.Add(act.NewAbility);
            messageManager.DisplayAddSpecialAbility(activeplayer.Id, act.NewAbility);
            DoFollowupAction(action, game, activeplayer, messageManager);
        }

        private static void ExecuteAddActionTypeTriggerAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            AddActionTypeTriggerActionAction act = (AddActionTypeTriggerActionAction)action;
            // The list for an action type is created on first use, so repeated triggers for the
            // same type pile up in order.
            if (!activeplayer.ActionTypeTriggers.ContainsKey(act.ActionType))
            {
                activeplayer.ActionTypeTriggers[act.ActionType] = new List<TXMActionBase>();
            }
            activeplayer.ActionTypeTriggers[act.ActionType].Add(act.NewAction);
            messageManager.DisplayAddActionTypeTrigger(activeplayer.Id, act.ActionType, act.NewAction);
            DoFollowupAction(action, game, activeplayer, messageManager);

        }

        private static void ExecuteAddIncomeActionAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            AddIncomeActionAction act = (AddIncomeActionAction)action;
            activeplayer.AdditionalIncomeActions.Add(act.IncomeAction);
            messageManager.DisplayAddIncomeAction(activeplayer.Id, act.IncomeAction);
            DoFollowupAction(action, game, activeplayer, messageManager);

        }

        private static void ExecuteAddPlayerActionAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            AddPlayerActionAction act = (AddPlayerActionAction)action;
            // Faction actions go to the front of AdditionalActions and others to the end; the
            // result of CopyAction is stored rather than act.NewAction itself.
            if (act.NewAction.Marker == MarkerType.FactionAction)
            {
                activeplayer.AdditionalActions.Insert(0, TXMActionBase.CopyAction(act.NewAction));
            }
            else
            {
                activeplayer.AdditionalActions.Add(TXMActionBase.CopyAction(act.NewAction));
            }
            messageManager.DisplayAddPlayerAction(activeplayer.Id, act.NewAction);
            DoFollowupAction(action, game, activeplayer, messageManager);
        }

        private static void ExecuteChangeCityCostAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
        {
            ChangeCityCostAction act = (ChangeCityCostAction)action;
            activeplayer.CityPowerCost = act.NewCost;
            messageManager.DisplayChangeCityCost(activeplayer.Id, act.NewCost);

            //check for new city
            foreach (int id in activeplayer.OwnedFields)
            {
                // Fields with CityIndex <= 0 are not yet in a city, so each is checked again under
                // the new cost.
                if (game.Map.FieldsAsList[id].CityIndex <= 0)
                {
                    MapController.CheckForCity(game.Map, game, activeplayer, id);
                }
            }
            DoFollowupAction(action, game, activeplayer, messageManager);

        }


        #endregion

    }
}
