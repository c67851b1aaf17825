// Stand-in for VoxelBusters NativePlugins Leaderboard and eLeaderboardTimeScope: a game-services leaderboard, which the game's copy of the demos only holds fields of.
namespace VoxelBusters.NativePlugins
{
	/// <summary>The time span of a leaderboard's scores (the demo keeps one in a serialized field).</summary>
	public enum eLeaderboardTimeScope
	{
	}

	public class Leaderboard
	{
	}
}
