using System;

namespace garvoVo.Logic.TXM.Model.Map
{
	/// <summary>
	/// Enum for the colours of map fields: the seven land colours in the order of the terraform wheel,
	/// then the colours a field or a home can have beside them (Ocean is the River).
	/// </summary>
	[Serializable]
	public enum FieldColor { Fields, Swamp, Lake, Forest, Mountain, Wasteland, Desert, NUM_FIELD_COLORS,
		/// <summary>
		/// Ice equals NUM_FIELD_COLORS and Ocean equals River; a switch cannot case both of a pair.
		/// </summary>
		Ice = NUM_FIELD_COLORS, River, Ocean = River, Volcano, Colorless, None };
}
