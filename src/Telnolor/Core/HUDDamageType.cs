namespace Telnolor.Core
{
	/// <summary>
	/// How the HUD shows a hit number.
	/// </summary>
	public static class HUDDamageType
	{
		/// <summary>
		/// The kinds of floating hit numbers. Normal, Critical, Skill and SkillCritical are hits on
		/// the other team; the Whipped ones are the same hits taken by the player's own team
		/// (shown in red and wine). The controller names its notifications NormalDamage,
		/// SkillDamage, ... and the "FromSibling" forms for hits on its own team: those are the
		/// same values as the display kinds, so each notification shows as its kind.
		/// Recovery is a heal, Evade an evaded hit (no number).
		/// </summary>
		public enum EHUDDamageType
		{
			Normal = 0,
			Critical,
			Skill,
			SkillCritical,
			WhippedNormal,
			WhippedCritical,
			WhippedSkill,
			WhippedSkillCritical,
			Recovery,
			Evade,

			NormalDamage = Normal,
			SkillDamage = Skill,
			NormalDamageFromSibling = WhippedNormal,
			CriticalFromSibling = WhippedCritical,
			SkillDamageFromSibling = WhippedSkill,
			SkillCriticalFromSibling = WhippedSkillCritical,
		}
	}
}
