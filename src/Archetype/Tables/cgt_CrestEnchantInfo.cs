using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A crest's stat gain and enchant points per main stat, grade and enchant level.
	/// Filled from the game data files (Resources GameData/CrestEnchantInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CrestEnchantInfo
	{
		public int StatType { get; set; }
		public int ItemGrade { get; set; }
		public int EnchantLv { get; set; }
		public int STR { get; set; }
		public int DEX { get; set; }
		public int WIS { get; set; }
		public int EnchantMaxPoint { get; set; }
		public int EnchantAccumulatePoint { get; set; }
	}
}
