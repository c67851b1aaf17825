using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// An item used up in a match.
	/// Filled from the game data files (Resources GameData/PlayConsumableItemInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_PlayConsumableItemInfo
	{
		public int Idx { get; set; }
		public string ItemCode { get; set; }
		public string ItemName { get; set; }
		public int Sell { get; set; }
		public string ThumbImg { get; set; }
		public string Descriptions { get; set; }
	}
}
