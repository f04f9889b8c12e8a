using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum numbering the shared power and exchange actions (the AI encodes the ranges PowerForPriest..WorkerForCoin and CoinForScore..ScoreForCoin)
	/// </summary>
	[Serializable]
	public enum EnumerableActions { NONE, PowerActionBridge, PowerActionPriest, PowerActionWorker, PowerActionCoin, PowerAction1Shovel, PowerAction2Shovels, BurnPower,
		/// <summary>
		/// The AI encodes PowerForPriest..WorkerForCoin and CoinForScore..ScoreForCoin as ranges.
		/// Inserting or reordering members inside them shifts those ranges and the numeric values
		/// stored for this serializable enum.
		/// </summary>
		PowerForPriest, PowerForWorker, PowerForCoin, PriestForWorker, WorkerForCoin,
		CoinForScore, ScoreForCoin };
}
