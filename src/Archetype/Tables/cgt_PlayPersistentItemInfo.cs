using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// An item that stays in the inventory (soul stones, form change items, crystals...).
	/// Filled from the game data files (Resources GameData/PlayPersistentItemInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_PlayPersistentItemInfo
	{
		public int Idx { get; set; }
		public string ItemCode { get; set; }
		public string ItemName { get; set; }
		public int EtcType { get; set; }
		public int ItemGrade { get; set; }
		public int Sell { get; set; }
		public string ThumbImg { get; set; }
		public string Descriptions { get; set; }
	}
}
