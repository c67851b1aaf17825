using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A named constant of the game (max currencies, charge times, slot counts...).
	/// Filled from the game data files (Resources GameData/GameFixedData.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_GameFixedData
	{
		public string FixedDataKey { get; set; }
		public int IntValue { get; set; }
		public float FloatValue { get; set; }
		public string StringValue { get; set; }
	}
}
