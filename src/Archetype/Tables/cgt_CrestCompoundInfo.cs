using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Compound rules of crests per stat and grade: enchant levels needed and the charge.
	/// Filled from the game data files (Resources GameData/CrestCompoundInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CrestCompoundInfo
	{
		public int StatType { get; set; }
		public int ItemGrade { get; set; }
		public int T_EnchantLv { get; set; }
		public int M_EnchantLv { get; set; }
		public int Charge { get; set; }
	}
}
