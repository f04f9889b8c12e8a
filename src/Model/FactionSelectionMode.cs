using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for the modes on how to select the factions
	/// </summary>
	[Serializable]
	public enum FactionSelectionMode {Random, Linear, Auction, Defined};
}
