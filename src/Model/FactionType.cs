/*
 * Serializable list of twenty factions plus a final None. Members take implicit values 0 to 20 in
 * order, so inserting one shifts every later value.
 */
using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for available factions
	/// </summary>
	[Serializable]
	public enum FactionType { Auren, Witches, Alchemists, Darklings, Halflings, Cultists, Engineers, Dwarves, Mermaids, Swarmlings,
								ChaosMagicians, Giants, Fakirs, Nomads, IceMaidens, Yetis, Dragonlords, Acolytes, Riverwalkers, Shapeshifters,None};
}
