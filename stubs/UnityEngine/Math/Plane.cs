// Stand-in for Unity's UnityEngine.Plane: a plane by unit normal and distance from the origin, real math, only the members the game calls.
namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 m_Normal;
		private float m_Distance;

		/// <summary>The plane through inPoint facing inNormal.</summary>
		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			m_Normal = inNormal.normalized;
			m_Distance = d;
		}

		public Vector3 normal
		{
			get { return m_Normal; }
			set { m_Normal = value; }
		}

		/// <summary>Signed distance from the plane to the origin along the normal (Dot(normal, p) + distance = 0 on the plane).</summary>
		public float distance
		{
			get { return m_Distance; }
			set { m_Distance = value; }
		}

		/// <summary>Signed distance, positive on the side the normal points to.</summary>
		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(m_Normal, point) + m_Distance;
		}

		public bool GetSide(Vector3 point)
		{
			return GetDistanceToPoint(point) > 0f;
		}

		/// <summary>
		/// Distance along the ray to the plane. False when the ray is parallel (enter 0) or the
		/// plane is behind the origin (enter negative).
		/// </summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}

		public override string ToString()
		{
			return "(normal:" + m_Normal.ToString() + ", distance:" + m_Distance.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ")";
		}
	}
}
