using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// What a character gains at each level above its base level.
	/// Filled from the game data files (Resources GameData/CharacterLevelGrowthStat.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CharacterLevelGrowthStat
	{
		public int CID { get; set; }
		public int Level { get; set; }
		public int AddHP { get; set; }
		public float AddATK { get; set; }
	}
}
