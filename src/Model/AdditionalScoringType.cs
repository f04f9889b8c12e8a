using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for available types of additional scoring
	/// </summary>
	public enum AdditionalScoringType {BiggestDistance, SanctuaryCastleDistance, Outposts, Settlements, None};
}
