using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum numbering the shared power and exchange actions (the AI encodes the ranges Ex1Coin1Worker..Ex5Power7ToMana and Up1For2..Up1For0)
	/// </summary>
	[Serializable]
	public enum EnumerableActions { NONE, PowerActionBridge, PowerActionPriest, PowerActionWorker, PowerActionCoin, PowerAction1Shovel, PowerAction2Shovels, BurnPower,
		PowerForPriest, Ex1Coin1Worker = PowerForPriest, PowerForWorker, PowerForCoin, PriestForWorker, WorkerForCoin, Ex5Power7ToMana = WorkerForCoin,
		CoinForScore, Up1For2 = CoinForScore, ScoreForCoin, Up1For0 = ScoreForCoin };
}
