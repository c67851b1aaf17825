using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// An actor's collision: an upright cylinder of CollisionRadius and CollisionHeight standing on the
	/// actor's location, shifted by Center on the x-y plane.
	/// </summary>
	[System.Serializable]
	public class NxCollisionCylinder
	{
		public float CollisionRadius;
		public float CollisionHeight;
		public Vector2 Center;

		[System.NonSerialized]
		public Transform Owner;

		public NxCollisionCylinder() { }
		public NxCollisionCylinder(float radius, float height)
		{
			CollisionRadius = radius;
			CollisionHeight = height;
		}

		/// <summary>The box around the cylinder, in world space (centred on the owner, or the origin without one).</summary>
		public void GetBounds(ref Bounds bounds)
		{
			Vector3 origin = Owner != null ? Owner.position : Vector3.zero;
			bounds.center = origin + new Vector3(Center.x, Center.y + CollisionHeight * 0.5f, 0f);
			bounds.size = new Vector3(CollisionRadius * 2f, CollisionHeight, CollisionRadius * 2f);
		}
	}
}
