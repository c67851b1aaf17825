using UnityEngine;

namespace Telnolor.PolyNav2D
{
	/// <summary>
	/// A level's navigation as data (saved as JSON by HHExtension): where the map stands, how far
	/// obstacles are inflated, the walkable area's polygons (local to position) and its obstacles.
	/// </summary>
	public class PolyNav2DData
	{
		public Vector3 position;
		public float inflateRadius;
		public Vector2[][] polyColliders;
		public PolyNavObstacleData[] PolyNavObstacleDatum;
	}
}
