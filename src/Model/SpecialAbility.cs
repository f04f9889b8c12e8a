using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for the lasting abilities a player can gain (the CanBuildOn abilities in the order of the land colours)
	/// </summary>
	[Serializable]
	public enum SpecialAbility { CanBuildOnFields, CanBuildOnSwamp, CanBuildOnLake, CanBuildOnForest, CanBuildOnMountain, CanBuildOnWasteland, CanBuildOnDesert,
		/// <summary>
		/// These follow the seven CanBuildOn members, which keep values 0 to 6 in land colour
		/// order.
		/// </summary>
		DiscountedSpecialActions, EarnAdditionalCultWithPriest, UseTakenSpecialActions };
}
