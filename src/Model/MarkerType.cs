using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for the markers that show an action is taken
	/// </summary>
	[Serializable]
	public enum MarkerType { FactionAction, MiracleAction, ScrollAction };
}
