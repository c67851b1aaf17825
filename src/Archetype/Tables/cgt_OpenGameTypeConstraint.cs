using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The player level that opens a game mode (match type).
	/// Filled from the game data files (Resources GameData/OpenGameTypeConstraint.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_OpenGameTypeConstraint
	{
		public int MatchType { get; set; }
		public int MinUserLevel { get; set; }
	}
}
