namespace Telnolor.Level
{
	/// <summary>Where a player of a team comes into the level (see NxGameInfo.FindPlayerStart).</summary>
	public class NxPlayerStart : NxNavigationPoint
	{
		/// <summary>The team whose players start here.</summary>
		public byte TeamIndex;
		/// <summary>Whether players may start here.</summary>
		public bool bEnabled = true;

		public NxPlayerStart()
		{
		}
	}
}
