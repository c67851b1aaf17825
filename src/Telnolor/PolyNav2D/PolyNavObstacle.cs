using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.PolyNav2D
{
	/// <summary>
	/// An area that paths go around: its outline is the PolygonCollider2D on its object (or the
	/// polygons set from data), grown by extraOffset. The map takes the enabled obstacles in when it
	/// is generated, and is generated again when one is enabled or disabled.
	/// </summary>
	public class PolyNavObstacle : MonoBehaviour
	{
		public enum ShapeType
		{
			Polygon,
			Box,
		}

		static readonly List<PolyNavObstacle> s_Obstacles = new List<PolyNavObstacle>();

		/// <summary>Every enabled obstacle.</summary>
		public static IList<PolyNavObstacle> AllObstacles { get { return s_Obstacles; } }

		public bool invertPolygon;
		public ShapeType shapeType = ShapeType.Polygon;
		public float extraOffset;
		/// <summary>Polygons (local to the obstacle) used when there is no collider.</summary>
		public Vector2[][] polyColliders;

		protected virtual void OnEnable()
		{
			if (!s_Obstacles.Contains(this))
				s_Obstacles.Add(this);
			if (PolyNav2D.current != null)
				PolyNav2D.current.SetDirty();
		}

		protected virtual void OnDisable()
		{
			s_Obstacles.Remove(this);
			if (PolyNav2D.current != null)
				PolyNav2D.current.SetDirty();
		}

		/// <summary>The obstacle's outlines in world units (x, y).</summary>
		public List<Vector2[]> GetWorldPolygons()
		{
			var result = new List<Vector2[]>();
			PolygonCollider2D poly = GetComponent<PolygonCollider2D>();
			if (poly != null)
			{
				for (int i = 0; i < poly.pathCount; ++i)
					AddLocal(result, poly.GetPath(i), poly.offset);
			}
			else if (polyColliders != null)
			{
				for (int i = 0; i < polyColliders.Length; ++i)
					AddLocal(result, polyColliders[i], Vector2.zero);
			}
			return result;
		}

		void AddLocal(List<Vector2[]> result, Vector2[] local, Vector2 offset)
		{
			if (local == null || local.Length < 3)
				return;
			var world = new Vector2[local.Length];
			for (int i = 0; i < local.Length; ++i)
				world[i] = transform.TransformPoint(local[i] + offset);
			result.Add(world);
		}

		/// <summary>Sets the obstacle from its data (relative to the map's object).</summary>
		public void SetFromData(PolyNavObstacleData data)
		{
			if (data == null)
				return;
			transform.localPosition = data.localPosition;
			invertPolygon = data.invertPolygon;
			shapeType = (ShapeType)data.shapeType;
			extraOffset = data.extraOffset;
			polyColliders = data.polyColliders;
		}
	}
}
