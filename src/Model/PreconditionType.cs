/*
 * Lists the precondition kinds in alphabetical order with implicit values 0 to 29, so adding a
 * name in its alphabetical place shifts the value of every name after it.
 */
using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for the preconditions the PreconditionController evaluates
	/// </summary>
	[Serializable]
	public enum PreconditionType { AffordTeleportAndHouse, AvailableMiracle, BoatUpdateLeft, BuildableFieldOnRiverInReach, CanAffordHouse,
		CanAffordShovelOrHouse, CanBuildBridge, CanIncreaseCult, ColorFromOtherPlayerTotalCost, CurrentPhase, DontHaveSpecialAbility,
		EmptyFieldInreach, FactionColorAvailaible, FactionType, FieldColorInReach, FieldWithNeighborInReach, FieldWithoutNeighborInReach,
		FreeDirectNeighborField, LogicalOr, MaxRessources, MermaidCityConnection, MinRessources, MinScore, NoNeighborToHouse,
		OwnFieldInReach, OwnFieldInTeleportRange, OwnFieldLeft, PlacementSpecialAbilityLeft, PriestSlotLeft, ShovelLeftToUpgrade };
}
