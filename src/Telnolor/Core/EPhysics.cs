namespace Telnolor.Core
{
	/// <summary>
	/// How an actor moves (its PhysicsState): not at all, walking on the ground, falling under
	/// gravity (parabolic projectiles), or flying straight as a projectile. The short names are the
	/// same values under the names the pawn code uses.
	/// </summary>
	public enum EPhysics
	{
		PHYS_None = 0,
		PHYS_Walking = 1,
		PHYS_Falling = 2,
		PHYS_Projectile = 3,

		None = PHYS_None,
		Walking = PHYS_Walking,
		Projectile = PHYS_Projectile,
	}
}
