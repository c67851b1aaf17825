using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Maps a curious skill type to the inventory (buff/debuff) or damage type class that carries it out.
	/// Filled from the game data files (Resources GameData/CuriousSkillClassMappingInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CuriousSkillClassMappingInfo
	{
		public int CuriousType { get; set; }
		public string MappingClass { get; set; }
		public string Description { get; set; }
		public string OverlayEffect { get; set; }
		public string AttachmentSocketName { get; set; }
		public string BuffEnforceEffect { get; set; }
	}
}
