namespace Telnolor.Core
{
	/// <summary>Something with a collision size: the engine's actors (their collision cylinder).</summary>
	public interface ICollider
	{
		float GetCollisionRadius();
		float GetCollisionHeight();
	}
}
