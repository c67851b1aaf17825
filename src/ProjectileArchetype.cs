namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The values of a projectile archetype's int columns (HHProjectileArchetype.Motion and
	/// IsPenetration, as the projectile table stores them), to compare them by name:
	/// (int)ProjectileArchetype.EMotion.EMotion_FlyByCurve == archetype.Motion.
	/// </summary>
	public static class ProjectileArchetype
	{
		/// <summary>How the projectile flies (the same numbers as ProjectileMotionType).</summary>
		public enum EMotion
		{
			EMotion_None = 0,
			/// <summary>In a straight line.</summary>
			EMotion_FlyStraight = 1,
			/// <summary>In an arc (tossed up by TossY).</summary>
			EMotion_FlyByCurve = 2,
		}

		/// <summary>Whether the projectile goes through what it hits.</summary>
		public enum EIsPenetration
		{
			/// <summary>It stops at the first target it hits.</summary>
			EIsPenetration_No = 0,
			/// <summary>It flies on through every target.</summary>
			EIsPenetration_Yes = 1,
		}
	}
}
