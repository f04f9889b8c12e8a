/*
 * Tags earned ressources and score with their source. None is 0, so an unset value reads as None,
 * and the numbered groups run City0 to City7, Exchange0 to Exchange7, Miracle0 to Miracle11 and
 * RoundBonus0 to RoundBonus8.
 */
using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for where earned ressources and score come from
	/// </summary>
	[Serializable]
	public enum IncomeSource { None, GeneralIncome, BonusCoin, Cult, FactionFeat, Scroll, Syphon,
		City0, City1, City2, City3, City4, City5, City6, City7,
		Exchange0, Exchange1, Exchange2, Exchange3, Exchange4, Exchange5, Exchange6, Exchange7,
		Miracle0, Miracle1, Miracle2, Miracle3, Miracle4, Miracle5, Miracle6, Miracle7, Miracle8, Miracle9, Miracle10, Miracle11,
		RoundBonus0, RoundBonus1, RoundBonus2, RoundBonus3, RoundBonus4, RoundBonus5, RoundBonus6, RoundBonus7, RoundBonus8 };
}
