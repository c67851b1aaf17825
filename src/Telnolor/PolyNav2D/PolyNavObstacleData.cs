using UnityEngine;

namespace Telnolor.PolyNav2D
{
	/// <summary>
	/// One obstacle of a PolyNav2DData: where it stands (local to the map), its polygons (local to
	/// it), whether its polygon is turned inside out, its shape kind and how much it is grown.
	/// </summary>
	public class PolyNavObstacleData
	{
		public Vector3 localPosition;
		public bool invertPolygon;
		public int shapeType;
		public float extraOffset;
		public Vector2[][] polyColliders;
	}
}
