using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for available buildings
	/// </summary>
	[Serializable]
	 public enum BuildingType{House, Tradehouse, Castle, Temple, Sanctuary, None};
}
