namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The Motion column of the projectile and skill tables: how a projectile flies.
	/// </summary>
	public enum ProjectileMotionType
	{
		None = 0,
		Linear = 1,
		Parabola = 2,
		Parabolic = 3,
		ParabolicDiagonalL = 4,
		ParabolicDiagonalR = 5,
		ParabolicDiagonalRL = 6,
		Vertical = 7,
	}
}
