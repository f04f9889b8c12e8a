using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for defining the current game phase
	/// </summary>
	[Serializable]
	 public enum GamePhases {VulcanCultureColorPicking, FirstBuildingPlacement, EndofRound, BeforeFirstRound, AfterFactionChoice, AfterPassing, End, FirstScrollSelection, Income, Action, FactionSelection};
}
