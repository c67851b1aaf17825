using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Where an item (or a character's soul stone) can be found: stage lists and shop flags.
	/// Filled from the game data files (Resources GameData/ItemNavigationInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_ItemNavigationInfo
	{
		public string ItemCode { get; set; }
		public int CID { get; set; }
		public string Soul_EID { get; set; }
		public string Descriptions { get; set; }
		public string Scenario { get; set; }
		public string COOP { get; set; }
		public int Ruin { get; set; }
		public int WaveDefense { get; set; }
		public int Arena { get; set; }
		public int ArenaShop { get; set; }
		public int ItemShop { get; set; }
		public int GachaShop { get; set; }
	}
}
