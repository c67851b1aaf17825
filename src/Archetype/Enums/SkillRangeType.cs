namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// How far a skill reaches: the RangeType column of the skill table. The special moves name
	/// the same values in their own words, so each value has several names:
	/// 0 the caster itself (or the place it starts from), 1 one target in a line, 2 an area
	/// around a target, 3 the whole field, 4 a small area or a spread in front, 5 every direction.
	/// </summary>
	public enum SkillRangeType
	{
		SELF = 0,
		SRT_Self = SELF,
		Start = SELF,

		PROJECTILE = 1,
		SRT_Line = PROJECTILE,
		Line = PROJECTILE,
		Melee = PROJECTILE,
		SkillMoveStraight = PROJECTILE,
		SKRT_SingleTarget = PROJECTILE,

		RADIUS = 2,
		SRT_Area = RADIUS,
		Area = RADIUS,
		SR_AROUND = RADIUS,
		Radial = RADIUS,
		SkillMoveTarget = RADIUS,

		WHOIE_RANGE = 3,
		SRT_All = WHOIE_RANGE,
		Whole = WHOIE_RANGE,
		Global = WHOIE_RANGE,

		LocalArea = 4,
		AreaOfFront = LocalArea,
		MeleeArc = LocalArea,
		SR_SPREAD = LocalArea,
		SkillMoveRandomPosition = LocalArea,

		SR_EXPLOSIVE = 5,
		SkillMove360rad = SR_EXPLOSIVE,
	}
}
