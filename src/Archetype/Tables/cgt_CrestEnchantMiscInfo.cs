using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Enchant points a crest gives as material, its enchant charge and sell price, per grade and enchant level.
	/// Filled from the game data files (Resources GameData/CrestEnchantMiscInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CrestEnchantMiscInfo
	{
		public int ItemGrade { get; set; }
		public int EnchantLv { get; set; }
		public int EnchantPoint { get; set; }
		public int Charge { get; set; }
		public int SellPrice { get; set; }
	}
}
