using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for the lasting abilities a player can gain
	/// </summary>
	[Serializable]
	public enum SpecialAbility { CanBuildOnFields, CanBuildOnSwamp, CanBuildOnLake, CanBuildOnForest, CanBuildOnMountain, CanBuildOnWasteland, CanBuildOnDesert,
		DiscountedSpecialActions, EarnAdditionalCultWithPriest, UseTakenSpecialActions };
}
