namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// How a match ended, sent to the server when a match is left (MatchResultType) and written,
	/// by name, in the HUD's EndGameReason. MRT_Win, MRT_Killed_Boss and MRT_Killed_All_Enemy are
	/// wins; FAIL_DRAW (8, the arena's Draw) is a draw; the others are losses. Each name has its own value, so ToString() gives it back.
	/// </summary>
	public enum MatchResultType
	{
		MRT_None = 0,
		MRT_Win = 1,
		MRT_Killed_Boss = 2,
		MRT_Killed_All_Enemy = 3,
		MRT_Surrender = 4,
		MRT_TimeOut = 5,
		MRT_KilledBySquadKill = 6,
		MRT_KilledByNoLife = 7,
		FAIL_DRAW = 8,
		TIMETOVER_DEFENSE_LIMIT_FAIL = 9,
		TIMETOVER_HP_FAIL = 10,
		ARENA_HP_LOSE = 11,
		SURRENDER = 12,
	}
}
