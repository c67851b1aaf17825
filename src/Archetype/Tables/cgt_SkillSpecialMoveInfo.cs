using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The special move a skill plays: its class, animation, notify times and projectile.
	/// Filled from the game data files (Resources GameData/SkillSpecialMoveInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_SkillSpecialMoveInfo
	{
		public string SID { get; set; }
		public string SpecialMoveClass { get; set; }
		public string SpecialMoveAnimName { get; set; }
		public string SkillAnimNotifyEvents { get; set; }
		public int ProjectileIdx { get; set; }
		public int bDisableMovement { get; set; }
		public int bIgnoreCollision { get; set; }
		public string OptionObject { get; set; }
	}
}
