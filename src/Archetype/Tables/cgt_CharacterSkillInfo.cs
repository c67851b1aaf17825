using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The skill descriptions shown for a character: each Skill* column holds a skill id list or is empty.
	/// Filled from the game data files (Resources GameData/CharacterSkillInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CharacterSkillInfo
	{
		public int CID { get; set; }
		public string SkillA1 { get; set; }
		public string SkillA2 { get; set; }
		public string SkillB { get; set; }
		public string SkillC { get; set; }
		public string SkillD { get; set; }
		public string SkillE { get; set; }
		public string SkillF { get; set; }
		public string SkillG { get; set; }
		public string SkillH { get; set; }
	}
}
