using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A user portrait or portrait border.
	/// Filled from the game data files (Resources GameData/UserPortraitInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_UserPortraitInfo
	{
		public int UID { get; set; }
		public int UserPortraitType { get; set; }
		public string ThumbImg { get; set; }
		public int LevelQualify { get; set; }
	}
}
