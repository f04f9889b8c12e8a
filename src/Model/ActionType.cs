/*
 * Names the action kinds as one serializable enum; Invalid comes first, so an ActionType field
 * that is never set holds Invalid, value 0.
 */
using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for the types of actions the controllers execute
	/// </summary>
	[Serializable]
	public enum ActionType { Invalid, PlayerTurn, EndTurn, ChangeActivePlayer, UpdateMap, CleanupRoundAction, Optional,
		/// <summary>
		/// Members take their numbers from their position, so inserting one in the middle shifts
		/// every later value and changes what any stored number means.
		/// </summary>
		ChoseFaction, SetVulcanColor, PlaceHouseFreely, ExchangeRoundScroll, ChoseMiracle, ChoseCityBonus, AddCoinToUnusedScrolls,
		Terraform, TerraformToColor, PlaceHouse, UpgradeBuilding, UpgradeToTradeHouse, UpgradeToTemple, UpgradeToCastle, UpgradeToSanctuary,
		UpgradeBoat, NextUpgradeBoat, UpgradeShovel, PlaceBridge, PlacePriestForCult, SpendPriestForCult, Pass, SpendOrBurnPower,
		EarnRessource, EarnRessourcePerRessource, EarnRessourcePerOpponent, EarnScore, EarnScorePerRessource, EarnScorePerShipLevel,
		EarnScorePerShovel, EarnCoinPerPlacedPriest, EarnManaPerShovel, EarnNeighboringMana, EarnNewManaToken, EarnChosenCult, PayChosenCult,
		ScoreForRessource, AddActionTypeTriggerAction, AddIncomeAction, AddPlayerAction, AddSpecialAbility, AddPlacementSpecialAbility,
		AddShipBonus, ChangeCityCost, ChangeColor, ChangeTeleportCost, IncreaseTeleportRange, Teleport, DoubleAction, Syphon,
		/// <summary>
		/// New kinds go after RiverwalkerPlaceHouse so that the numbers of the existing members
		/// stay the same.
		/// </summary>
		MiracleTradehouseSpecial, MermaidCityConnection, RiverwalkerPlaceHouse };
}
