using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Soul stones (EID) and charge needed to promote a character to a grade.
	/// Filled from the game data files (Resources GameData/CharacterPromotionInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CharacterPromotionInfo
	{
		public int CID { get; set; }
		public string CharCode { get; set; }
		public int Grade { get; set; }
		public string Soul_EID { get; set; }
		public int Soul_Count { get; set; }
		public int Soul_Charge { get; set; }
	}
}
