using System.Collections.Generic;

namespace Telnolor.HiddenHeart.Level
{
	/// <summary>
	/// A stage's level map as the server sends it when a match is entered (the GridMapData of the
	/// Enter responses, read by HHProtocolExtensions.DeserializeGridMapData): its battle zones in
	/// the order they are played, each with its pawns, waves, PlayMaker objects and areas.
	/// </summary>
	public class HHGridMapData2
	{
		public List<ZoneInfos> BattleZoneInfos;
	}
}
