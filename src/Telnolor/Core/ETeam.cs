namespace Telnolor.Core
{
	/// <summary>The team indices of a match (255: no team).</summary>
	public enum ETeam : byte
	{
		E_One = 0,
		E_Two = 1,
		E_Three = 2,
		E_Four = 3,
		E_None = 255,
	}
}
