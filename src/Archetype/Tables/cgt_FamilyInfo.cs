using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A creature family: the Spine model and '&'-separated behaviour options.
	/// Filled from the game data files (Resources GameData/FamilyInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_FamilyInfo
	{
		public int Idx { get; set; }
		public string FamilyInfoUID { get; set; }
		public string HumanReadableText { get; set; }
		public string SpineModelName { get; set; }
		public string OptionObject { get; set; }
	}
}
