// Stand-in for Unity's UnityEngine.AnimationCurve: keyframes evaluated as cubic Hermite segments (linear when the tangents are the slopes), real math, only the members the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		private readonly List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve()
		{
		}

		/// <summary>
		/// Inserts a key in time order and returns its index, or -1 when a key already has that
		/// time. The new key gets smooth tangents: the mean of the slopes to its neighbours
		/// (the one slope at an end, 0 when it is alone).
		/// </summary>
		public int AddKey(float time, float value)
		{
			int index = AddKey(new Keyframe(time, value));
			if (index >= 0)
			{
				Keyframe key = m_Keys[index];
				float slope = SmoothSlope(index);
				key.inTangent = slope;
				key.outTangent = slope;
				m_Keys[index] = key;
			}
			return index;
		}

		public int AddKey(Keyframe key)
		{
			int index = 0;
			while (index < m_Keys.Count && m_Keys[index].time < key.time)
			{
				index++;
			}
			if (index < m_Keys.Count && m_Keys[index].time == key.time)
			{
				return -1;
			}
			m_Keys.Insert(index, key);
			return index;
		}

		/// <summary>
		/// The curve at time: the first or last value outside the keys, the cubic Hermite
		/// between two keys (the left value throughout when a tangent is infinite), 0 without keys.
		/// </summary>
		public float Evaluate(float time)
		{
			int count = m_Keys.Count;
			if (count == 0)
			{
				return 0f;
			}
			if (count == 1 || time <= m_Keys[0].time)
			{
				return m_Keys[0].value;
			}
			if (time >= m_Keys[count - 1].time)
			{
				return m_Keys[count - 1].value;
			}
			int i = 1;
			while (m_Keys[i].time < time)
			{
				i++;
			}
			Keyframe k0 = m_Keys[i - 1];
			Keyframe k1 = m_Keys[i];
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float dt = k1.time - k0.time;
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		private float SmoothSlope(int index)
		{
			Keyframe key = m_Keys[index];
			bool hasPrev = index > 0;
			bool hasNext = index < m_Keys.Count - 1;
			float prevSlope = 0f;
			float nextSlope = 0f;
			if (hasPrev)
			{
				Keyframe prev = m_Keys[index - 1];
				prevSlope = SafeDiv(key.value - prev.value, key.time - prev.time);
			}
			if (hasNext)
			{
				Keyframe next = m_Keys[index + 1];
				nextSlope = SafeDiv(next.value - key.value, next.time - key.time);
			}
			if (hasPrev && hasNext)
			{
				return 0.5f * (prevSlope + nextSlope);
			}
			return hasPrev ? prevSlope : nextSlope;
		}

		private static float SafeDiv(float y, float x)
		{
			return Math.Abs(x) > 1e-5f ? y / x : 0f;
		}
	}
}
