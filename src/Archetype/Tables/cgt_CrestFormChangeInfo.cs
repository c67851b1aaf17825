using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Count of form change items (EID) needed per crest grade and item.
	/// Filled from the game data files (Resources GameData/CrestFormChangeInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CrestFormChangeInfo
	{
		public int ItemGrade { get; set; }
		public string EID { get; set; }
		public int EID_Count { get; set; }
		public int ShortenTime { get; set; }
		public int Charge { get; set; }
	}
}
