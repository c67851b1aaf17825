namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// How the effect of a damage-at-source skill (HHDamageActor: the hit that falls where the
	/// target stands) flies, read from its projectile archetype's int Motion.
	/// </summary>
	public static class HHDamageAtSourceProjFlightType
	{
		/// <summary>The effect plays in place.</summary>
		public const int STATIC = 0;
		/// <summary>The effect sweeps across the spot (a straight flight); it is drawn mirrored on x.</summary>
		public const int PASSBY = 1;
	}
}
