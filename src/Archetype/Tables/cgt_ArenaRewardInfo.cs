using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The arena reward per league and rank range.
	/// Filled from the game data files (Resources GameData/ArenaRewardInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_ArenaRewardInfo
	{
		public int League { get; set; }
		public int Rank_Min { get; set; }
		public int Rank_Max { get; set; }
		public int Reward_Gold_Count { get; set; }
		public int Reward_Crystal_Count { get; set; }
	}
}
