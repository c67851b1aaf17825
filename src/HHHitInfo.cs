using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// What a hit of the game carries to its victim, in NxActor.NxHitInfo.OptionObject: the skill
	/// that hit (null for a plain weapon hit) and the impact effects to play where it hit, the
	/// critical one when the hit was critical (HHGamePawn.PlayTakeHitEffects falls back to
	/// ImpactEffect when it is null).
	/// </summary>
	public struct HHHitInfo
	{
		public HHSkillInventoryArchetype thisSkillInventoryArchetype;
		public HHMaterialImpactEffect ImpactEffect;
		public HHMaterialImpactEffect CriticalImpactEffect;
	}
}
