namespace Telnolor.Engine
{
	/// <summary>
	/// How a projectile moves, as the projectile table stores it (the archetype's int Motion): it stays
	/// where it is spawned (an effect that hits in place), flies in a line, or flies in an arc.
	/// </summary>
	public static class EProjectileMotion
	{
		public const int EPM_Static = 0;
		public const int EPM_Linear = 1;
		public const int EPM_Parabola = 2;
	}
}
