/*
 * Answers every query from cached polygons and a corner graph, and rebuilds them only through
 * EnsureMap when the dirty flag is set (at start, on OnEnable or on SetDirty). GenerateMap fills
 * m_areas and m_holes in world x, y. It then places nodes just inside the areas and just outside
 * the holes, and links every pair of nodes that SegmentIsClear accepts. FindPath keeps that graph
 * fixed and adds start and end as two extra indices for the one search. IsValid, SegmentIsClear
 * and Offset are the geometry shared by every step, so changing any of them changes both graph
 * building and queries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.PolyNav2D
{
	/// <summary>
	/// The level's 2D navigation (x, y; the game keeps a pawn's depth z equal to its y): the
	/// walkable area is the masterCollider's polygon shrunk by inflateRadius, less the enabled
	/// obstacles grown by inflateRadius (and their extraOffset). GenerateMap builds the visibility
	/// graph of the corners of those polygons; FindPath finds the shortest way on it (A*) and
	/// CheckLOS tells whether a straight walk stays in the walkable area. The last map enabled is
	/// PolyNav2D.current.
	/// </summary>
	public class PolyNav2D : MonoBehaviour
	{
		/// <summary>
		/// Nodes and edge candidates sit this far off the inflated outlines, so that IsValid holds
		/// for them and they do not lie exactly on a border, where the even-odd test can go either
		/// way.
		/// </summary>
		const float kNodeOffset = 0.01f;

		/// <summary>
		/// Awake and OnEnable set this, so with several maps the one enabled last wins; OnDestroy
		/// clears it only while it still points at this map.
		/// </summary>
		public static PolyNav2D current { get; private set; }

		/// <summary>How far paths keep from the borders and obstacles.</summary>
		public float inflateRadius = 0.1f;

		PolygonCollider2D m_masterCollider;
		/// <summary>The walkable area's outline (on the map's object).</summary>
		public PolygonCollider2D masterCollider
		{
			get
			{
				// The collider is found lazily and added when the object has none, so
				// masterCollider never returns null.
				if (m_masterCollider == null)
				{
					m_masterCollider = GetComponent<PolygonCollider2D>();
					if (m_masterCollider == null)
						m_masterCollider = gameObject.AddComponent<PolygonCollider2D>();
				}
				return m_masterCollider;
			}
		}

		readonly List<Vector2[]> m_areas = new List<Vector2[]>();
		readonly List<Vector2[]> m_holes = new List<Vector2[]>();
		readonly List<Vector2> m_nodes = new List<Vector2>();
		readonly List<List<int>> m_links = new List<List<int>>();
		readonly List<PolyNavObstacle> m_dataObstacles = new List<PolyNavObstacle>();
		/// <summary>
		/// Starts true so the first query builds the map.
		/// </summary>
		bool m_bDirty = true;

		protected virtual void Awake()
		{
			current = this;
		}

		protected virtual void OnEnable()
		{
			current = this;
			m_bDirty = true;
		}

		protected virtual void OnDestroy()
		{
			if (current == this)
				current = null;
		}

		/// <summary>The map is built again before its next use (an obstacle came or went).</summary>
		public void SetDirty()
		{
			m_bDirty = true;
		}

		void EnsureMap()
		{
			if (m_bDirty)
				GenerateMap();
		}

		/// <summary>Sets the map (its outline and obstacles) from data and builds it; false without data.</summary>
		public bool JsonToPolyNav2D(PolyNav2DData data)
		{
			if (data == null)
				return false;
			transform.position = data.position;
			inflateRadius = data.inflateRadius;
			PolygonCollider2D master = masterCollider;
			int pathCount = data.polyColliders != null ? data.polyColliders.Length : 0;
			// At least one path is kept; when data has no paths, the loop below writes none and
			// path 0 keeps whatever points the collider already had.
			master.pathCount = Mathf.Max(1, pathCount);
			for (int i = 0; i < pathCount; ++i)
				master.SetPath(i, data.polyColliders[i] ?? new Vector2[0]);
			// Obstacles made by an earlier call are disabled as well as destroyed, because Unity's
			// Destroy only takes effect at the end of the frame; disabling them now makes the
			// GenerateMap call below skip them, since it ignores obstacles that are not
			// isActiveAndEnabled.
			for (int i = 0; i < m_dataObstacles.Count; ++i)
			{
				if (m_dataObstacles[i] != null)
				{
					m_dataObstacles[i].enabled = false;
					Destroy(m_dataObstacles[i].gameObject);
				}
			}
			m_dataObstacles.Clear();
			if (data.PolyNavObstacleDatum != null)
			{
				for (int i = 0; i < data.PolyNavObstacleDatum.Length; ++i)
				{
					PolyNavObstacleData obstacleData = data.PolyNavObstacleDatum[i];
					if (obstacleData == null)
						continue;
					var obstacleObject = new GameObject("PolyNavObstacle" + i);
					obstacleObject.transform.parent = transform;
					PolyNavObstacle obstacle = obstacleObject.AddComponent<PolyNavObstacle>();
					obstacle.SetFromData(obstacleData);
					m_dataObstacles.Add(obstacle);
				}
			}
			// The map is built at once rather than marked dirty, so the next query pays nothing.
			GenerateMap();
			return true;
		}

		/// <summary>Builds the walkable polygons and the visibility graph of their corners.</summary>
		public void GenerateMap()
		{
			m_bDirty = false;
			m_areas.Clear();
			m_holes.Clear();
			m_nodes.Clear();
			m_links.Clear();

			PolygonCollider2D master = masterCollider;
			for (int i = 0; i < master.pathCount; ++i)
			{
				Vector2[] path = master.GetPath(i);
				if (path == null || path.Length < 3)
					continue;
				var world = new Vector2[path.Length];
				for (int j = 0; j < path.Length; ++j)
					world[j] = transform.TransformPoint(path[j] + master.offset);
				m_areas.Add(Offset(world, -inflateRadius));
			}
			for (int i = 0; i < PolyNavObstacle.AllObstacles.Count; ++i)
			{
				PolyNavObstacle obstacle = PolyNavObstacle.AllObstacles[i];
				if (obstacle == null || !obstacle.isActiveAndEnabled)
					continue;
				foreach (Vector2[] polygon in obstacle.GetWorldPolygons())
				{
					// An inverted obstacle is walkable space of its own, so it is shrunk and added
					// as an area; IsValid accepts a point inside any one area.
					if (obstacle.invertPolygon)
						m_areas.Add(Offset(polygon, -(inflateRadius + obstacle.extraOffset)));
					else
						m_holes.Add(Offset(polygon, inflateRadius + obstacle.extraOffset));
				}
			}

			// Area corners are pulled inwards and hole corners pushed outwards; a corner is
			// dropped when IsValid rejects it, for example when it falls inside another hole.
			AddNodes(m_areas, -kNodeOffset);
			AddNodes(m_holes, kNodeOffset);
			for (int i = 0; i < m_nodes.Count; ++i)
				m_links.Add(new List<int>());
			// Every pair of nodes is tested once against every polygon edge, and each link is
			// stored in both directions.
			for (int i = 0; i < m_nodes.Count; ++i)
			{
				for (int j = i + 1; j < m_nodes.Count; ++j)
				{
					if (!SegmentIsClear(m_nodes[i], m_nodes[j]))
						continue;
					m_links[i].Add(j);
					m_links[j].Add(i);
				}
			}
		}

		void AddNodes(List<Vector2[]> polygons, float offset)
		{
			for (int i = 0; i < polygons.Count; ++i)
			{
				Vector2[] corners = Offset(polygons[i], offset);
				for (int j = 0; j < corners.Length; ++j)
				{
					if (IsValid(corners[j]))
						m_nodes.Add(corners[j]);
				}
			}
		}

		// --- queries ---
		public bool PointIsValid(Vector3 point)
		{
			EnsureMap();
			return IsValid(point);
		}

		public bool PointIsValid(Vector2 point)
		{
			EnsureMap();
			return IsValid(point);
		}

		/// <summary>A straight walk from a to b stays in the walkable area.</summary>
		public bool CheckLOS(Vector3 a, Vector3 b)
		{
			EnsureMap();
			return SegmentIsClear(a, b);
		}

		/// <summary>The walkable point nearest to point (itself when it is walkable).</summary>
		public Vector3 GetCloserEdgePoint(Vector3 point)
		{
			EnsureMap();
			Vector2 p = point;
			if (IsValid(p))
				return point;
			Vector2 best = p;
			float bestDist = float.MaxValue;
			FindCloserEdgePoint(m_areas, p, ref best, ref bestDist);
			FindCloserEdgePoint(m_holes, p, ref best, ref bestDist);
			// z moves by the same amount as y, which keeps the depth-equals-y rule. For example,
			// point (1, 2, 2) with best (1, 2.5) gives (1, 2.5, 2.5).
			return new Vector3(best.x, best.y, point.z + (best.y - point.y));
		}

		/// <summary>
		/// For each edge, takes the nearest point on it and tries a step of 2 × kNodeOffset to both
		/// sides of the edge, since the winding is not known here; the nearest candidate that
		/// IsValid accepts wins. For example, edge (0,0)–(2,0) with p = (1,−1) tries (1, 0.02) and
		/// (1, −0.02). When no candidate is valid, best stays at p.
		/// </summary>
		void FindCloserEdgePoint(List<Vector2[]> polygons, Vector2 p, ref Vector2 best, ref float bestDist)
		{
			for (int i = 0; i < polygons.Count; ++i)
			{
				Vector2[] poly = polygons[i];
				for (int j = 0; j < poly.Length; ++j)
				{
					Vector2 a = poly[j];
					Vector2 b = poly[(j + 1) % poly.Length];
					Vector2 onEdge = ClosestPointOnSegment(p, a, b);
					Vector2 edge = b - a;
					Vector2 normal = new Vector2(-edge.y, edge.x).normalized * (kNodeOffset * 2f);
					for (int side = 0; side < 2; ++side)
					{
						Vector2 candidate = onEdge + (side == 0 ? normal : -normal);
						float dist = (candidate - p).sqrMagnitude;
						if (dist < bestDist && IsValid(candidate))
						{
							bestDist = dist;
							best = candidate;
						}
					}
				}
			}
		}

		/// <summary>
		/// The shortest walkable way from start to end (A* over the corners); the answer is ready at
		/// once: bFoundPath is set, and PathResult is empty when there is no way.
		/// </summary>
		public FPathInfo FindPath(Vector3 start, Vector3 end)
		{
			EnsureMap();
			var info = new FPathInfo { startLocation = start, endLocation = end };
			Vector2 s = start;
			Vector2 e = end;
			// An invalid start is moved to the nearest walkable point for the search, but
			// PathResult still begins with the original start.
			if (!IsValid(s))
				s = GetCloserEdgePoint(start);
			if (!IsValid(e))
			{
				info.bFoundPath = true;
				return info;
			}
			if (SegmentIsClear(s, e))
			{
				info.PathResult.Add(start);
				info.PathResult.Add(end);
				info.bFoundPath = true;
				return info;
			}

			// Start and end take indices count and count + 1 after the graph nodes. Their links
			// are worked out for this call only, so m_links is never changed and has no entries
			// for them.
			int count = m_nodes.Count;
			int startIndex = count;
			int endIndex = count + 1;
			var points = new List<Vector2>(m_nodes) { s, e };
			var startLinks = new List<int>();
			// endLinks[i] records whether node i sees the end; the end is reached only through
			// this list, never through m_links.
			var endLinks = new List<bool>(new bool[count]);
			for (int i = 0; i < count; ++i)
			{
				if (SegmentIsClear(s, m_nodes[i]))
					startLinks.Add(i);
				endLinks[i] = SegmentIsClear(m_nodes[i], e);
			}

			var gScore = new float[count + 2];
			var cameFrom = new int[count + 2];
			var closed = new bool[count + 2];
			for (int i = 0; i < gScore.Length; ++i)
			{
				gScore[i] = float.MaxValue;
				cameFrom[i] = -1;
			}
			gScore[startIndex] = 0f;
			var open = new List<int> { startIndex };
			while (open.Count > 0)
			{
				// The open list is scanned linearly for the lowest f = g + straight distance to e.
				// That distance never overestimates, so when the end is first taken out of the
				// list its gScore is the shortest.
				int bestOpen = 0;
				float bestF = float.MaxValue;
				for (int i = 0; i < open.Count; ++i)
				{
					float f = gScore[open[i]] + Vector2.Distance(points[open[i]], e);
					if (f < bestF)
					{
						bestF = f;
						bestOpen = i;
					}
				}
				int currentIndex = open[bestOpen];
				open.RemoveAt(bestOpen);
				if (currentIndex == endIndex)
					break;
				closed[currentIndex] = true;

				// The start uses its own startLinks; no node links back to the start, and the
				// start is closed after its first pass anyway.
				IEnumerable<int> neighbours = currentIndex == startIndex ? (IEnumerable<int>)startLinks : m_links[currentIndex];
				foreach (int next in neighbours)
					Relax(currentIndex, next, points, gScore, cameFrom, closed, open);
				// The start is skipped here because the direct start-to-end segment was already
				// tested above.
				if (currentIndex != startIndex && endLinks[currentIndex])
					Relax(currentIndex, endIndex, points, gScore, cameFrom, closed, open);
			}

			// cameFrom of the end is set only when Relax reached it. The walk back collects node
			// indices from the end's predecessor until it reaches the start, whose cameFrom is −1.
			if (cameFrom[endIndex] >= 0)
			{
				var reversed = new List<int>();
				for (int i = cameFrom[endIndex]; i >= 0 && i != startIndex; i = cameFrom[i])
					reversed.Add(i);
				info.PathResult.Add(start);
				for (int i = reversed.Count - 1; i >= 0; --i)
					info.PathResult.Add(points[reversed[i]]);
				info.PathResult.Add(end);
			}
			info.bFoundPath = true;
			return info;
		}

		/// <summary>
		/// A node is updated only when it is not closed and the new cost is lower, and it is added
		/// to the open list once. For example, g[from] = 3 with a distance of 2 gives 5, which
		/// replaces float.MaxValue.
		/// </summary>
		static void Relax(int from, int to, List<Vector2> points, float[] gScore, int[] cameFrom, bool[] closed, List<int> open)
		{
			if (closed[to])
				return;
			float tentative = gScore[from] + Vector2.Distance(points[from], points[to]);
			if (tentative >= gScore[to])
				return;
			gScore[to] = tentative;
			cameFrom[to] = from;
			if (!open.Contains(to))
				open.Add(to);
		}

		// --- geometry ---
		bool IsValid(Vector2 p)
		{
			// With no areas, every point outside the holes is walkable.
			if (m_areas.Count > 0)
			{
				bool bInside = false;
				for (int i = 0; i < m_areas.Count && !bInside; ++i)
					bInside = PointInPolygon(p, m_areas[i]);
				if (!bInside)
					return false;
			}
			for (int i = 0; i < m_holes.Count; ++i)
			{
				if (PointInPolygon(p, m_holes[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Both ends and the midpoint must be walkable, and no edge may be properly crossed.
		/// SegmentsCross ignores touching, so the midpoint test is what rejects a segment that runs
		/// through a polygon from corner to corner.
		/// </summary>
		bool SegmentIsClear(Vector2 a, Vector2 b)
		{
			if (!IsValid(a) || !IsValid(b) || !IsValid((a + b) * 0.5f))
				return false;
			return !CrossesAny(m_areas, a, b) && !CrossesAny(m_holes, a, b);
		}

		static bool CrossesAny(List<Vector2[]> polygons, Vector2 a, Vector2 b)
		{
			for (int i = 0; i < polygons.Count; ++i)
			{
				Vector2[] poly = polygons[i];
				for (int j = 0; j < poly.Length; ++j)
				{
					if (SegmentsCross(a, b, poly[j], poly[(j + 1) % poly.Length]))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gives the z part of (a − o) × (b − o): positive when b lies left of the line from o to
		/// a, and zero when the three points are collinear.
		/// </summary>
		static float Cross(Vector2 o, Vector2 a, Vector2 b)
		{
			return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
		}

		/// <summary>The segments ab and cd cross (touching at an end does not count).</summary>
		static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
		{
			float d1 = Cross(c, d, a);
			float d2 = Cross(c, d, b);
			float d3 = Cross(a, b, c);
			float d4 = Cross(a, b, d);
			// Both pairs need strictly opposite signs beyond a 1e-7 tolerance, so collinear
			// overlaps and touching ends never count as a crossing.
			return ((d1 > 1e-7f && d2 < -1e-7f) || (d1 < -1e-7f && d2 > 1e-7f)) && ((d3 > 1e-7f && d4 < -1e-7f) || (d3 < -1e-7f && d4 > 1e-7f));
		}

		static bool PointInPolygon(Vector2 p, Vector2[] poly)
		{
			bool bInside = false;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
			{
				// Even-odd ray cast towards +x. The first test keeps only edges that straddle p.y,
				// so the division never has a zero denominator.
				if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
					bInside = !bInside;
			}
			return bInside;
		}

		static Vector2 ClosestPointOnSegment(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float lengthSq = ab.sqrMagnitude;
			if (lengthSq <= 1e-12f)
				return a;
			// t is the projection of p on ab as a fraction of its length, clamped to 0..1. For
			// example, a = (0,0), b = (2,0), p = (3,1) gives 6 / 4 = 1.5, which clamps to 1 and
			// returns (2,0).
			float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / lengthSq);
			return a + ab * t;
		}

		/// <summary>The polygon grown outwards by distance (shrunk when negative), corner by corner.</summary>
		static Vector2[] Offset(Vector2[] poly, float distance)
		{
			int n = poly.Length;
			var result = new Vector2[n];
			// A new array is returned even when nothing moves, so the caller never shares the
			// input array.
			if (Mathf.Abs(distance) <= 0f || n < 3)
			{
				System.Array.Copy(poly, result, n);
				return result;
			}
			float area = 0f;
			// Shoelace sum (twice the signed area); it is positive for counter-clockwise points,
			// and outward flips the normals so that they point out for either winding.
			for (int i = 0, j = n - 1; i < n; j = i++)
				area += (poly[j].x * poly[i].y) - (poly[i].x * poly[j].y);
			float outward = area > 0f ? 1f : -1f;
			for (int i = 0; i < n; ++i)
			{
				Vector2 prev = poly[(i + n - 1) % n];
				Vector2 next = poly[(i + 1) % n];
				Vector2 e1 = (poly[i] - prev).normalized;
				Vector2 e2 = (next - poly[i]).normalized;
				// (e.y, −e.x) is the right-hand normal, which lies outside a counter-clockwise
				// polygon. For example, the bottom edge (1,0) of a unit square gives (0,−1).
				Vector2 n1 = new Vector2(e1.y, -e1.x) * outward;
				Vector2 n2 = new Vector2(e2.y, -e2.x) * outward;
				Vector2 bisector = (n1 + n2).normalized;
				float cosHalf = Vector2.Dot(bisector, n1);
				// Dividing by cos of the half angle keeps both adjacent edges distance away. A
				// square corner has cosHalf ≈ 0.707, so 0.1 becomes 0.141 along the diagonal. The
				// 0.25 floor caps sharp spikes at 4 × distance.
				float length = distance / Mathf.Max(cosHalf, 0.25f);
				result[i] = poly[i] + bisector * length;
			}
			return result;
		}
	}
}
