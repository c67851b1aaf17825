namespace Telnolor.Core
{
	/// <summary>Anything that belongs to a team: the team itself, or an actor on one.</summary>
	public interface ITeamInfo
	{
		/// <summary>The team's index (255: no team).</summary>
		byte GetTeamNum();
	}
}
