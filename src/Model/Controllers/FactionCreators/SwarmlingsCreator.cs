/*
 * Configures a Player as the Swarmlings faction on the Lake home terrain. After the base setup, a
 * fresh setup gets a large starting stock, including 8 workers and 20 coins. The method then
 * assigns Swarmlings versions of house placement and of the tradehouse, temple, castle and
 * sanctuary upgrades. It also assigns income tables for houses, tradehouses, sanctuaries and
 * castles. Two extras close it out: the castle follow-up grants a faction action that upgrades a
 * house to a tradehouse for the house alone, and a ChoseCityBonus trigger pays 3 workers.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
	public static class SwarmlingsCreator
	{
		/// <summary>
		/// With refit true, the existing resources and boat range are kept, and everything assigned
		/// after the if block is rebuilt in both cases with fresh objects.
		/// </summary>
		public static void Create(Player player, bool refit)
		{
			PlayerController.CreateBasePlayerInfo(player);
			player.Faction = FactionType.Swarmlings;
			player.Homefield = FieldColor.Lake;

			if (!refit)
			{
				player.Ressources[(int)RessourceType.Worker] = 8;
				player.Ressources[(int)RessourceType.Coin] = 20;
				player.Ressources[(int)RessourceType.Water] = 1;
				player.Ressources[(int)RessourceType.Air] = 1;
				player.Ressources[(int)RessourceType.Fire] = 1;
				player.Ressources[(int)RessourceType.Earth] = 1;
				player.Ressources[(int)RessourceType.ManaPool1] = 3;
				player.Ressources[(int)RessourceType.ManaPool2] = 9;

				player.MinBoat = 0;
				player.MaxBoat = 3;
			}

			// House placement needs a field for which FactionColorAvailaiblePrecondition holds,
			// plus 2 workers and 3 coins, paid in full. It uses the same MaxRessources convention
			// as the upgrade checks, here with Houses at 7.
			player.BuildHouseAction = new PlaceHouseAction
			{
				Preconditions = new List<PreconditionBase>
				{
					new FactionColorAvailaiblePrecondition(),
					new MinRessourcesPrecondition
					{
						MinRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Worker, 2},
							{RessourceType.Coin, 3}
						}
					},
					new MaxRessourcesPrecondition
					{
						MaxRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Houses, 7}
						}
					}
				},
				PaymentDict = new Dictionary<RessourceType, int>
				{
					{RessourceType.Worker, 2},
					{RessourceType.Coin, 3}
				}
			};
			// The tradehouse upgrade pays 3 workers, 4 coins and the house. TotalCoinCost 8 equals
			// the 4-coin payment plus NoNeighborCoinCost 4, so these three values have to be
			// changed together.
			player.BuildTradeHouseAction = new UpgradeBuildingAction
			{
				Preconditions = new List<PreconditionBase>
				{
					new NoNeighborToHouseCoinPrecondition {TotalCoinCost = 8},
					new MaxRessourcesPrecondition
					{
						MaxRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Tradehouses, 3}
						}
					},
					new MinRessourcesPrecondition
					{
						MinRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Houses, 1},
							{RessourceType.Worker, 3},
							{RessourceType.Coin, 4}
						}
					}
				},
				PaymentDict = new Dictionary<RessourceType, int>
				{
					{RessourceType.Worker, 3},
					{RessourceType.Coin, 4},
					{RessourceType.Houses, 1}
				},
				NoNeighborCoinCost = 4,
				FromBuilding = BuildingType.House,
				ToBuilding = BuildingType.Tradehouse,
                FollowUpTriggerType = ActionType.UpgradeToTradeHouse
			};
			// The temple upgrade from a tradehouse is capped by the Temples 2 maximum and costs 3
			// workers, 6 coins and the tradehouse. It is followed by a miracle choice when
			// AvailableMiraclePrecondition holds.
			player.BuildTempleAction = new UpgradeBuildingAction
			{
				Preconditions = new List<PreconditionBase>
				{
					new MaxRessourcesPrecondition
					{
						MaxRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Temples, 2}
						}
					},
					new MinRessourcesPrecondition
					{
						MinRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Tradehouses, 1},
							{RessourceType.Worker, 3},
							{RessourceType.Coin, 6}
						}
					},
				},
				PaymentDict = new Dictionary<RessourceType, int>
				{
					{RessourceType.Worker, 3},
					{RessourceType.Coin, 6},
					{RessourceType.Tradehouses, 1}
				},
				FromBuilding = BuildingType.Tradehouse,
				ToBuilding = BuildingType.Temple,
				FollowUpActions = new List<TXMActionBase>
				{
					new ChoseMiracleAction
					{
						Preconditions = new List<PreconditionBase>
						{
							new AvailableMiraclePrecondition()
						}
					}
				},
				FollowUpTriggerType = ActionType.UpgradeToTemple
			};
			// House income has nine entries granting 2 through 9 workers. The last two both grant
			// 9, so the final entry adds no worker over the one before it.
			player.HouseIncomeActions = new List<EarnRessourceAction>
			{
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Worker, 2}
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Worker, 3}
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Worker, 4}
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Worker, 5}
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Worker, 6}
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Worker, 7}
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Worker, 8}
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Worker, 9}
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Worker, 9}
					}
				}
			};
			// Tradehouse income has five entries with an empty first one. Coins go 2, 4, 6, 9 and
			// ManaPool1 goes 2, 4, 6, 8.
			player.TradeHouseIncomeActions = new List<EarnRessourceAction>
			{
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Coin, 2},
						{RessourceType.ManaPool1, 2}
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Coin, 4},
						{RessourceType.ManaPool1, 4},
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Coin, 6},
						{RessourceType.ManaPool1, 6},
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Coin, 9},
						{RessourceType.ManaPool1, 8},
					}
				}
			};
			// Sanctuary income: the empty first entry grants nothing, the second grants 2 priests.
			player.SanctuaryIncomeActions = new List<EarnRessourceAction>
			{
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
					}
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.Priest, 2}
					}
				}
			};
			// Castle income has the same two-entry shape: empty, then 4 ManaPool1.
			player.CastleIncomeActions = new List<EarnRessourceAction>
			{
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>()
				},
				new EarnRessourceAction
				{
					RessourceDict = new Dictionary<RessourceType, int>
					{
						{RessourceType.ManaPool1, 4 }
					}
				},
			};
			// The castle upgrade is allowed only with no castle and costs 5 workers, 8 coins and
			// the converted tradehouse.
			player.BuildCastleAction = new UpgradeBuildingAction
			{
				Preconditions = new List<PreconditionBase>
				{
					new MaxRessourcesPrecondition
					{
						MaxRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Castles, 0}
						}
					},
					new MinRessourcesPrecondition
					{
						MinRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Tradehouses, 1},
							{RessourceType.Worker, 5},
							{RessourceType.Coin, 8}
						}
					}
				},
				PaymentDict = new Dictionary<RessourceType, int>
				{
					{RessourceType.Worker, 5},
					{RessourceType.Coin, 8},
					{RessourceType.Tradehouses, 1}
				},
				FromBuilding = BuildingType.Tradehouse,
				ToBuilding = BuildingType.Castle,
				FollowUpTriggerType = ActionType.UpgradeToCastle,
				FollowUpActions = new List<TXMActionBase>
				{
					new AddPlayerActionAction
					{
						// The castle follow-up adds a faction action that upgrades a house to a
						// tradehouse while paying only the house. No workers or coins are checked
						// or paid, but the Tradehouses 3 maximum still applies, and the action
						// fires the UpgradeToTradeHouse trigger like the regular upgrade.
						NewAction = new UpgradeBuildingAction
						{
							Preconditions = new List<PreconditionBase>
							{
								new MaxRessourcesPrecondition
								{
									MaxRessources = new Dictionary<RessourceType, int>
									{
										{RessourceType.Tradehouses, 3}
									}
								},
								new MinRessourcesPrecondition
								{
									MinRessources = new Dictionary<RessourceType, int>
									{
										{RessourceType.Houses, 1}
									}
								}
							},
							PaymentDict = new Dictionary<RessourceType, int>
							{
								{RessourceType.Houses, 1}
							},
							Marker = MarkerType.FactionAction,
							FromBuilding = BuildingType.House,
							ToBuilding = BuildingType.Tradehouse,
							FollowUpTriggerType = ActionType.UpgradeToTradeHouse
						}
					}
				}
			};
			// The sanctuary upgrade costs 5 workers, 8 coins and the temple, is allowed only with
			// no sanctuary, and offers a miracle choice afterwards.
			player.BuildSanctuaryAction = new UpgradeBuildingAction
			{
				Preconditions = new List<PreconditionBase>
				{
					new MaxRessourcesPrecondition
					{
						MaxRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Sanctuaries, 0}
						}
					},
					new MinRessourcesPrecondition
					{
						MinRessources = new Dictionary<RessourceType, int>
						{
							{RessourceType.Temples, 1},
							{RessourceType.Worker, 5},
							{RessourceType.Coin, 8}
						}
					}
				},
				PaymentDict = new Dictionary<RessourceType, int>
				{
					{RessourceType.Worker, 5},
					{RessourceType.Coin, 8},
					{RessourceType.Temples, 1}
				},
				FromBuilding = BuildingType.Temple,
				ToBuilding = BuildingType.Sanctuary,
				FollowUpActions = new List<TXMActionBase>
				{
					new ChoseMiracleAction
					{
						Preconditions = new List<PreconditionBase>
						{
							new AvailableMiraclePrecondition()
						}
					}
				},
                FollowUpTriggerType = ActionType.UpgradeToSanctuary
			};

			// Assigning a new list drops any ChoseCityBonus entries stored earlier, so after this
			// line the trigger holds only the worker bonus added next.
			player.ActionTypeTriggers[ActionType.ChoseCityBonus] = new List<TXMActionBase>();
			// Choosing a city bonus then also earns 3 workers.
			player.ActionTypeTriggers[ActionType.ChoseCityBonus].Add(new EarnRessourceAction
			{
				RessourceDict = new Dictionary<RessourceType, int>
				{
					{RessourceType.Worker, 3}
				}
			});
		}
	}
}
