using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for the 20 slots of Player.Ressources (and of the int[20] cost arrays).
	/// Names standing on one line name the same slot.
	/// </summary>
	[Serializable]
	public enum RessourceType
	{
		/// <summary>
		/// Names on one line share a slot number, so either name indexes the same entry of a cost
		/// or Ressources array.
		/// </summary>
		Coin = 0, Coins = Coin,
		Worker = 1, Workers = Worker,
		Priest = 2,
		CultFire = 3, FireCult = CultFire, Fire = CultFire,
		CultWater = 4, WaterCult = CultWater, Water = CultWater,
		CultEarth = 5, EarthCult = CultEarth, Earth = CultEarth,
		CultAir = 6, AirCult = CultAir, Air = CultAir,
		ManaPool1 = 7, Power1 = ManaPool1,
		ManaPool2 = 8, Power2 = ManaPool2,
		ManaPool3 = 9, Power3 = ManaPool3,
		Bridge = 10,
		Houses = 11, House = Houses,
		Tradehouses = 12, TradeHouse = Tradehouses, Tradehouse = Tradehouses,
		Castles = 13, Castle = Castles,
		Temples = 14, Temple = Temples,
		Sanctuaries = 15, Sanctuary = Sanctuaries,
		AnyCult = 16,
		Shovel = 17,
		PriestsLeft = 18, PriestPool = PriestsLeft, PriestSupply = PriestsLeft,
		Key = 19,
		/// <summary>
		/// This is the slot count and array length, not a slot, so no real resource may use 20.
		/// </summary>
		NUM_RESOURCE_TYPES = 20
	};
}
