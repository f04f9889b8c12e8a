using System;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Enum for the kind of answer a pending choice waits for
	/// </summary>
	[Serializable]
	public enum ReplyType { None, BoolReply, FactionReply, FieldColorReply, IntegerReply, Integer2Reply, RessourceReply };
}
