/*
 * Static handlers, each running one kind of game action for the active player. Most apply their
 * effect at once (resources, score, teleport values) and then call DoFollowupAction to move on.
 * The others park the action in game.RoundDescription by setting CurrentPlayerID, ReplyType,
 * ActionToComplete and ActionHappened, then ask the message manager for a player choice; they do
 * not call DoFollowupAction, so the game waits for a reply of the stored type. Some handlers add
 * new actions to RoundDescription.EnqueuedActions: Insert(0, …) makes them run next, while Add
 * puts them behind everything already queued. A few branches depend on the network game version,
 * and local games (NetworkGameInfos null) take the newer path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
		/// Lets the player pick a new terrain color to gain a CanBuildOn ability. This needs a
		/// priest and at least one candidate color the player cannot already build on. If either is
		/// missing, a one-priest EarnRessourceAction with ForceRiverwalkerPriest is queued to run
		/// next (local games and network games above v39 only), and the action ends through
		/// DoFollowupAction.
		/// </summary>
		static void ExecuteAddPlacementSpecialAbilityAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			if (activeplayer.Ressources[(int)RessourceType.Priest] == 0)
			{ 
        if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > TutelAriVersions.v39)
        {
          game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction() { RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Priest, 1 } }, ForceRiverwalkerPriest = true });
        }
        DoFollowupAction(action, game, activeplayer, messageManager, true);
				return;
			}
			//icecolor mit einbeziehen, vulkancolor mit einbeziehn
      bool okay = false;
      var possibleColors = new List<FieldColor>()
      { 
          FieldColor.Forest, FieldColor.Desert, FieldColor.Fields, FieldColor.Lake, FieldColor.Mountain, FieldColor.Swamp, FieldColor.Wasteland
      };
      // With exactly one priest left, reserved colors are dropped as candidates unless they equal
      // ColorToVolcano or ColorToIce. For example, with reserved {Lake, Swamp} and ColorToIce
      // Lake, only Swamp is removed.
      if (activeplayer.Ressources[(int)RessourceType.Priest] == 1)
      {
          foreach (var rc in game.ReservedColors)
          {
              if (rc != game.ColorToVolcano && rc != game.ColorToIce)
                  possibleColors.Remove(rc);
          }

      }
			foreach (var col in possibleColors)
			{
        // The player's home color is skipped because it is already buildable. A colorless player's
        // home is taken to be game.ColorToColorless.
        FieldColor newColor = activeplayer.Homefield;
        if (newColor == FieldColor.Colorless) newColor = game.ColorToColorless;
				if (newColor == col)
				{
					continue;
				}

				// okay becomes true at the first candidate whose CanBuildOn ability the player
				// lacks, and the check after the switch then ends the loop. A candidate with the
				// ability already leaves okay false, so the next color is tried.
				switch (col)
				{
					case FieldColor.Forest:
						if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnForest))
						{
							okay = true;
						   
						}
						break;
					case FieldColor.Desert:
						if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnDesert))
						{
							okay = true;
							
						}
						break;
					case FieldColor.Fields:
						if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnFields))
						{
							okay = true;
							
						}
						break;
					case FieldColor.Lake:
						if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnLake))
						{
							okay = true;
							
						}
						break;
					case FieldColor.Mountain:
						if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnMountain))
						{
							okay = true;
							
						}
						break;
					case FieldColor.Swamp:
						if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnSwamp))
						{
							okay = true;
							
						}
						break;
					case FieldColor.Wasteland:
						if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnWasteland))
						{
							okay = true;
							
						}
						break;
				}
                if(okay)
                    break;
			}

			// Every candidate is either the home color or already buildable, so there is nothing
			// to choose. The handler takes the same priest-and-followup exit as when no priest is
			// held.
			if (!okay)
			{
        if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > TutelAriVersions.v39)
        {
          game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction() { RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Priest, 1 } }, ForceRiverwalkerPriest = true });
        }
        DoFollowupAction(action, game, activeplayer, messageManager, true);
				return;
			}

			// From here the handler only waits. The chosen color comes back as a FieldColorReply
			// for this stored action.
			game.RoundDescription.CurrentPlayerID = activeplayer.Id;
			game.RoundDescription.ReplyType = ReplyType.FieldColorReply;
			game.RoundDescription.ActionToComplete = action;
			game.RoundDescription.ActionHappened = true;

			messageManager.InteractionChooseNewPlacementSpecialAbility(activeplayer.Id);
		}

		/// <summary>
		/// Changes no color itself. It only waits for a FieldColorReply from the active player,
		/// with this action stored as the one to complete.
		/// </summary>
		static void ExecuteChangeColorAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{

			game.RoundDescription.CurrentPlayerID = activeplayer.Id;
			game.RoundDescription.ReplyType = ReplyType.FieldColorReply;
			game.RoundDescription.ActionToComplete = action;
			game.RoundDescription.ActionHappened = true;

			messageManager.InteractionChooseNewHomeColor(activeplayer.Id);
		}

		/// <summary>
		/// The city bonus choice comes back as an integer reply.
		/// </summary>
		static void ExecuteChoseCityBonusAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{

			game.RoundDescription.CurrentPlayerID = activeplayer.Id;
			game.RoundDescription.ReplyType = ReplyType.IntegerReply;
			game.RoundDescription.ActionToComplete = action;
			game.RoundDescription.ActionHappened = true;

			messageManager.InteractionChoseCityBonus(activeplayer.Id);
		}

		static void ExecuteDoubleActionAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			// The counter is set to 2, not added to, so a second double action before it runs out
			// starts it again at 2.
			game.DoubleActionCounter = 2;
			messageManager.DisplayDoubleAction(activeplayer.Id);
			DoFollowupAction(action, game, activeplayer, messageManager, true);
		}

		static void ExecuteEarnNewManaTokenAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (EarnNewManaTokenAction)action;
			// New mana tokens always go into ManaPool1.
			activeplayer.Ressources[(int)RessourceType.ManaPool1] += cmd.Amount;
			messageManager.DisplayEarnNewManaToken(activeplayer.Id, cmd.Amount);
			DoFollowupAction(action, game, activeplayer, messageManager, true);
		}

		static void ExecuteEarnRessourcePerOpponentAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (EarnRessourcePerOpponentAction)action;
			// The reward is built in a copy so that cmd.RessourceDict keeps its base amounts. Each
			// amount is multiplied by game.Players.Count; for example, {Coins: 1} with 4 players
			// in the list gives 4 coins.
			var rewardDict = new Dictionary<RessourceType, int>(cmd.RessourceDict);
			foreach (var kv in cmd.RessourceDict)
			{
				rewardDict[kv.Key] = kv.Value * game.Players.Count;
				activeplayer.Ressources[(int)kv.Key] += rewardDict[kv.Key];
			}
			messageManager.DisplayRessourceEarned(activeplayer.Id, rewardDict, IncomeSource.None);
			DoFollowupAction(action, game, activeplayer, messageManager, true);
		}

		static void ExecuteMiracleTradehouseSpecialAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var score = 0;
			// The score depends on the tradehouse count: 1 gives 2, 2 or 3 give 3, and 4 gives 4.
			// Any other count, including 0 or more than 4, throws.
			switch (activeplayer.Ressources[(int)RessourceType.Tradehouses])
			{
				case 1:
					score = 2;
					break;
				case 2:
				case 3:
					score = 3;
					break;
				case 4:
					score = 4;
					break;
				default:
					throw new System.Exception("Action should not have triggered");
			}
			activeplayer.Score += score;
			messageManager.DisplayEarnScore(activeplayer.Id, score, IncomeSource.Miracle10);

			DoFollowupAction(action, game, activeplayer, messageManager, true);
		}

		static void ExecuteSyphonAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (SyphonAction)action;

			// When mana is already being handed out, Cultists get a cult step to choose (only if a
			// cult can still rise). Shapeshifters get an optional ManaPool3 token that costs 1
			// score. Other factions get nothing, and the action ends here.
			if (game.RoundDescription.AlreadyGettingMana)
			{
				if (activeplayer.Faction == FactionType.Cultists)
				{
					game.RoundDescription.EnqueuedActions.Insert(0, new EarnChosenCultAction { Amount = 1, Preconditions = new List<PreconditionBase> { new CanIncreaseCultPrecondition() } });
				}
				else if (activeplayer.Faction == FactionType.Shapeshifters)
				{
					game.RoundDescription.EnqueuedActions.Insert(0, new OptionalAction
					{
						LocaString = "Optional_EarnSyphonToken",
						Action = new EarnRessourceAction
						{
							//only get a manaToken if you pay 1VP for it
							ScoreCost= 1,
							RessourceDict = new Dictionary<RessourceType, int>
							{
								{ RessourceType.ManaPool3, 1 }
							}
						}
					});

				}
				DoFollowupAction(action, game, activeplayer, messageManager, true);
				return;

			}
			bool hasToContinue = false;
			// Looks for a pending optional "Optional_EarnNeighboringMana" offer in the queue. Such
			// an offer means other players still have to decide first.
			foreach (var futureAction in game.RoundDescription.EnqueuedActions)
			{
				if (futureAction is OptionalAction optionalFutureAction && optionalFutureAction.LocaString == "Optional_EarnNeighboringMana")
				{
					hasToContinue = true;
					break;
				}
			}

			if (!hasToContinue)
      {
        // No neighbour decisions are pending, so the syphon player's 1 ManaPool1 token is queued
        // to run next. For local games and network versions above 40 this happens only if
        // RoundDescription.SomeoneCouldGetMana is set; older network games always get it.
        if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 40)
        {
          if (game.RoundDescription.SomeoneCouldGetMana)
          {
            game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction() { RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, 1 } }, IncomeSource = IncomeSource.Syphon });
          }
        }
        else
        {
          game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction() { RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, 1 } }, IncomeSource = IncomeSource.Syphon });
        }
			}
			else
			{
				//end turn and go back to first player in turnorder
				game.RoundDescription.EnqueuedActions.Add(new EndTurnAction());
				// These actions are appended behind the pending neighbour offers. The turn ends,
				// control returns to this player, and a fresh SyphonAction runs again; by then no
				// offer is pending, so it grants the token. A further EndTurnAction follows only
				// when TakeTurnAfterSyphon is set.
				game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction { NewPlayerId = activeplayer.Id });
				//and end again if needed
				game.RoundDescription.EnqueuedActions.Add(new SyphonAction());
				if (activeplayer.TakeTurnAfterSyphon)
					game.RoundDescription.EnqueuedActions.Add(new EndTurnAction());
			}

			DoFollowupAction(action, game, activeplayer, messageManager, true);
		}

		static void ExecuteTeleportAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			// The teleport choice comes back as an integer reply.
			game.RoundDescription.CurrentPlayerID = activeplayer.Id;
			game.RoundDescription.ReplyType = ReplyType.IntegerReply;
			game.RoundDescription.ActionToComplete = action;
			game.RoundDescription.ActionHappened = true;

			messageManager.InteractionTeleport(activeplayer.Id);
		}

		static void ExecuteEarnChosenCultAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (EarnChosenCultAction)action;
			// The chosen cult comes back as a RessourceReply. cmd.Amount is passed so the prompt
			// can show how many steps are gained.
			game.RoundDescription.CurrentPlayerID = activeplayer.Id;
			game.RoundDescription.ReplyType = ReplyType.RessourceReply;
			game.RoundDescription.ActionToComplete = action;
			game.RoundDescription.ActionHappened = true;

			messageManager.InteractionEarnChosenCult(activeplayer.Id, cmd.Amount);
		}

		static void ExecuteChangeTeleportCostAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (ChangeTeleportCostAction)action;
			// The new cost replaces the old one instead of being added to it.
			activeplayer.TeleportCost = cmd.NewCosts;
			messageManager.DisplayNewTeleportCost(activeplayer.Id,activeplayer.TeleportCost);
			DoFollowupAction(action, game, activeplayer, messageManager, true);
		}

		static void ExecuteIncreaseTeleportRangeAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (IncreaseTeleportRangeAction)action;
			// After the range grows, MapController.SetOpenFieldsInRange recomputes which fields
			// the player can reach.
			activeplayer.TeleportRange = activeplayer.TeleportRange + cmd.RangeIncrease;
			MapController.SetOpenFieldsInRange(game, activeplayer, false);
			messageManager.DisplayNewTeleportRange(activeplayer.Id, activeplayer.TeleportRange);

			DoFollowupAction(action, game, activeplayer, messageManager, true);
		}

		static void ExecuteScoreForRessourceAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (ScoreForRessourceAction)action;
			// Integer division drops any remainder. For example, 7 of the resource with
			// RequiredAmout 3 and GainedScore 2 gives mul 2 and a gain of 4.
			var mul = activeplayer.Ressources[(int)cmd.RessourceType] / cmd.RequiredAmout;
			var gainVal = mul * cmd.GainedScore;
			activeplayer.Score += gainVal;
			messageManager.DisplayScoreForRessource(activeplayer.Id, cmd.RessourceType, cmd.RequiredAmout, cmd.GainedScore, gainVal);

			DoFollowupAction(action, game, activeplayer, messageManager, true);
		}

		static void ExecuteEarnManaPerShovelAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (EarnManaPerShovelAction)action;
			// With Amount 2 and 3 shovels used, 6 ManaPool1 tokens are queued to run next. When no
			// shovel was used, nothing is queued.
			var gainVal = cmd.Amount * game.RoundDescription.ShovelUsed;
			if (gainVal > 0)
			{
				// Workaround for Interaction
				game.RoundDescription.EnqueuedActions.Insert(0, new EarnRessourceAction { RessourceDict = new Dictionary<RessourceType, int> { { RessourceType.ManaPool1, gainVal } } });
			}
			DoFollowupAction(action, game, activeplayer, messageManager, true);

		}
		static void ExecuteEarnScorePerShovelAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (EarnScorePerShovelAction)action;
			// With zero shovels the score is unchanged, and no message is shown because of the
			// check below.
			activeplayer.Score += cmd.Amount * game.RoundDescription.ShovelUsed;
			if (game.RoundDescription.ShovelUsed > 0)
			{
				messageManager.DisplayEarnScore(activeplayer.Id, cmd.Amount * game.RoundDescription.ShovelUsed, cmd.IncomeSource);
			}
			DoFollowupAction(action, game, activeplayer, messageManager, true);

		}
		static void ExecuteEarnScoreAction(TXMActionBase action, Game game, Player activeplayer, ITXMMessageManager messageManager)
		{
			var cmd = (EarnScoreAction)action;
			// Always shows the message, even when cmd.Amount is 0.
			activeplayer.Score += cmd.Amount;
			messageManager.DisplayEarnScore(activeplayer.Id, cmd.Amount, cmd.IncomeSource);
			DoFollowupAction(action, game, activeplayer, messageManager, true);

		}

	}
}
