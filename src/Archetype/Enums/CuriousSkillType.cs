namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The CuriousType columns of the skill table: the kind of status effect a skill applies
	/// (the curious skill class mapping table names the class that carries it out).
	/// </summary>
	public enum CuriousSkillType
	{
		None = 0,
		Effect = 1,
		Recover = 2,
		Berserk = 3,
	}
}
