// Stand-in for Unity's 2D colliders and the Physics2D queries that the game calls (ray cast, overlap
// circle): they test the enabled colliders of the active objects, on the x-y plane. Each physics step
// sends the trigger messages (OnTriggerEnter2D, OnTriggerStay2D, OnTriggerExit2D) to the objects of two
// touching colliders of which one is a trigger (the game's actors carry no rigid body here).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		internal Vector2 Center { get { return (Vector2)transform.TransformPoint(offset); } }
		// The collider's outline in world space, as a polygon (empty: a point at its centre).
		internal virtual Vector2[] WorldOutline() { return new Vector2[0]; }
		public Bounds bounds
		{
			get
			{
				Vector2[] outline = WorldOutline();
				var b = new Bounds(Center, Vector3.zero);
				foreach (Vector2 p in outline) b.Encapsulate(p);
				return b;
			}
		}
		public bool OverlapPoint(Vector2 point) { return Physics2D.Inside(WorldOutline(), point); }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public Vector2 center { get { return offset; } set { offset = value; } }
		internal override Vector2[] WorldOutline()
		{
			Vector2 h = size * 0.5f, o = offset;
			return new[]
			{
				(Vector2)transform.TransformPoint(o + new Vector2(-h.x, -h.y)), (Vector2)transform.TransformPoint(o + new Vector2(h.x, -h.y)),
				(Vector2)transform.TransformPoint(o + new Vector2(h.x, h.y)), (Vector2)transform.TransformPoint(o + new Vector2(-h.x, h.y)),
			};
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		List<Vector2[]> m_paths = new List<Vector2[]> { new Vector2[0] }; // serialized: a copy of the object keeps its paths
		public int pathCount { get { return m_paths.Count; } set { while (m_paths.Count < value) m_paths.Add(new Vector2[0]); if (m_paths.Count > value) m_paths.RemoveRange(value, m_paths.Count - value); } }
		public Vector2[] points { get { return m_paths[0]; } set { m_paths[0] = value ?? new Vector2[0]; } }
		public Vector2[] GetPath(int index) { return m_paths[index]; }
		public void SetPath(int index, Vector2[] points) { pathCount = Mathf.Max(pathCount, index + 1); m_paths[index] = points ?? new Vector2[0]; }
		internal override Vector2[] WorldOutline()
		{
			var outline = new List<Vector2>();
			foreach (Vector2 p in m_paths[0]) outline.Add(transform.TransformPoint(p + offset));
			return outline.ToArray();
		}
	}

	/// <summary>
	/// The radius is fixed at 0.5 here, while Unity's can be set. The outline stays empty, so a
	/// circle is never hit by Raycast or OverlapPoint and its bounds are a point; Unity tests
	/// circles in both and gives them real bounds.
	/// </summary>
	public class CircleCollider2D : Collider2D
	{
		public float radius { get; } = 0.5f;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public float distance { get; internal set; }
		public float fraction { get; internal set; }
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;
		/// <summary>
		/// Gravity is fixed here; Unity's Physics2D.gravity can be set and only starts at this
		/// value.
		/// </summary>
		public static Vector2 gravity { get; } = new Vector2(0f, -9.81f);

		static IEnumerable<Collider2D> Colliders(int layerMask, float minDepth, float maxDepth)
		{
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				float z = c.transform.position.z;
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && z >= minDepth && z <= maxDepth) yield return c;
			}
		}

		internal static bool Inside(Vector2[] poly, Vector2 p)
		{
			bool inside = false;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
				if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
					p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
					inside = !inside;
			return inside;
		}

		static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
			return (a + ab * t - p).magnitude;
		}

		static bool Overlaps(Collider2D c, Vector2 point, float radius)
		{
			if (c is CircleCollider2D circle)
			{
				Vector3 s = circle.transform.lossyScale;
				return (circle.Center - point).magnitude <= radius + circle.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
			}
			Vector2[] poly = c.WorldOutline();
			if (poly.Length == 0) return (c.Center - point).magnitude <= radius;
			if (Inside(poly, point)) return true;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
				if (SegmentDistance(point, poly[j], poly[i]) <= radius) return true;
			return false;
		}

		// Two colliders touch: a circle by its distance, outlines by a corner inside the other or a
		// crossing edge (an empty outline is the point at its centre).
		static bool Touch(Collider2D a, Collider2D b)
		{
			if (a is CircleCollider2D circle)
			{
				Vector3 s = circle.transform.lossyScale;
				return Overlaps(b, circle.Center, circle.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)));
			}
			if (b is CircleCollider2D) return Touch(b, a);
			Vector2[] pa = a.WorldOutline(), pb = b.WorldOutline();
			if (pa.Length == 0) return Overlaps(b, a.Center, 0f);
			if (pb.Length == 0) return Overlaps(a, b.Center, 0f);
			foreach (Vector2 p in pa) if (Inside(pb, p)) return true;
			foreach (Vector2 p in pb) if (Inside(pa, p)) return true;
			for (int i = 0, j = pa.Length - 1; i < pa.Length; j = i++)
				for (int k = 0, l = pb.Length - 1; k < pb.Length; l = k++)
					if (Cross(pa[j], pa[i], pb[l]) * Cross(pa[j], pa[i], pb[k]) < 0f && Cross(pb[l], pb[k], pa[j]) * Cross(pb[l], pb[k], pa[i]) < 0f) return true;
			return false;
		}

		static float Cross(Vector2 a, Vector2 b, Vector2 p) { return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x); }

		static HashSet<KeyValuePair<Collider2D, Collider2D>> s_touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

		// A physics step: the trigger messages of the pairs that began, go on or ended touching.
		internal static void SimulateTriggers()
		{
			var live = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
				if (c.enabled && c.gameObject.activeInHierarchy) live.Add(c);
			var touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
					if ((live[i].isTrigger || live[j].isTrigger) && live[i].gameObject != live[j].gameObject && Touch(live[i], live[j]))
						touching.Add(new KeyValuePair<Collider2D, Collider2D>(live[i], live[j]));
			HashSet<KeyValuePair<Collider2D, Collider2D>> before = s_touching;
			s_touching = touching;
			foreach (var pair in touching) Send(pair, before.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
			foreach (var pair in before)
				if (!touching.Contains(pair) && pair.Key != null && pair.Value != null) Send(pair, "OnTriggerExit2D");
		}

		// Unity sends them to disabled behaviours too.
		static void Send(KeyValuePair<Collider2D, Collider2D> pair, string message)
		{
			foreach (MonoBehaviour mb in pair.Key.GetComponents<MonoBehaviour>()) PlayerLoop.Message(mb, message, pair.Value, false);
			foreach (MonoBehaviour mb in pair.Value.GetComponents<MonoBehaviour>()) PlayerLoop.Message(mb, message, pair.Key, false);
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask, float minDepth, float maxDepth)
		{
			var hits = new List<Collider2D>();
			foreach (Collider2D c in Colliders(layerMask, minDepth, maxDepth))
				if (Overlaps(c, point, radius)) hits.Add(c);
			return hits.ToArray();
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			Vector2 dir = direction.normalized;
			var best = new RaycastHit2D();
			float bestDistance = distance;
			foreach (Collider2D c in Colliders(layerMask, float.NegativeInfinity, float.PositiveInfinity))
			{
				Vector2[] poly = c.WorldOutline();
				if (poly.Length > 0 && Inside(poly, origin))
				{
					return new RaycastHit2D { collider = c, point = origin, normal = -dir, distance = 0f };
				}
				for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
				{
					// ray origin + dir * t against segment poly[j] + (poly[i] - poly[j]) * u
					Vector2 e = poly[i] - poly[j];
					float denom = dir.x * e.y - dir.y * e.x;
					if (Mathf.Abs(denom) < 1e-8f) continue;
					Vector2 w = poly[j] - origin;
					float t = (w.x * e.y - w.y * e.x) / denom;
					float u = (w.x * dir.y - w.y * dir.x) / denom;
					if (t < 0f || u < 0f || u > 1f || t > bestDistance) continue;
					bestDistance = t;
					Vector2 n = new Vector2(-e.y, e.x).normalized;
					best = new RaycastHit2D { collider = c, point = origin + dir * t, normal = Vector2.Dot(n, dir) > 0f ? -n : n, distance = t };
				}
			}
			if (best.collider != null && !float.IsInfinity(distance)) best.fraction = best.distance / distance;
			return best;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		/// <summary>
		/// These bounds are a point at the transform's position; Unity gives the collider's
		/// world-space box.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		/// <summary>
		/// center is always zero here; Unity's BoxCollider.center can be set.
		/// </summary>
		public Vector3 center { get; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Transform.Mul(size, transform.lossyScale)); } }
	}
}
