using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Experience needed to pass each level, for the player and for characters (-1: the last level).
	/// Filled from the game data files (Resources GameData/GamePlayLevelExp.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_GamePlayLevelExp
	{
		public int Level { get; set; }
		public int PlayerExp { get; set; }
		public int CharacterExp { get; set; }
	}
}
