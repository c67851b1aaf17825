namespace Telnolor.Core
{
	/// <summary>
	/// How a skill is used, as the skill table stores it: a basic skill, an active one that the player
	/// triggers, a passive one that works by itself, or the character's special attack.
	/// </summary>
	public enum SkillType
	{
		BASIC = 0,
		ACTIVE = 1,
		PASSIVE = 2,
		SpecialAttack = 3,

		ST_Basic = BASIC,
		ST_Active = ACTIVE,
		ST_Passive = PASSIVE,
	}
}
