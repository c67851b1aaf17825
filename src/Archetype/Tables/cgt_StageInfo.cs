using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A stage of a match mode: type (theme/chapter), sequence, difficulty, tickets, limits and rewards.
	/// Filled from the game data files (Resources GameData/StageInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_StageInfo
	{
		public int Idx { get; set; }
		public int MatchType { get; set; }
		public int StageType { get; set; }
		public int StageSeq { get; set; }
		public int GameDifficulty { get; set; }
		public int StageDivision { get; set; }
		public string StageName { get; set; }
		public string StageNameEn { get; set; }
		public int PlayTicketType { get; set; }
		public int TicketCount { get; set; }
		public int PlayLimit { get; set; }
		public int BossCID { get; set; }
		public string RewardList { get; set; }
	}
}
