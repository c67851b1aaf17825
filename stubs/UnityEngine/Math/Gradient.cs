// Stand-in for Unity's UnityEngine.Gradient: colour and alpha keys blended over 0..1, real math, only the members the game calls.
using System;

namespace UnityEngine
{
	public class Gradient
	{
		private GradientColorKey[] m_ColorKeys;
		private GradientAlphaKey[] m_AlphaKeys;

		/// <summary>A new gradient is opaque white throughout, as in Unity.</summary>
		public Gradient()
		{
			m_ColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
			m_AlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		}

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set { m_ColorKeys = Sorted(value); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set { m_AlphaKeys = Sorted(value); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		/// <summary>
		/// The colour at time: rgb blended linearly between the colour keys around it, alpha
		/// between the alpha keys; the end keys hold outside them.
		/// </summary>
		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				if (time <= m_ColorKeys[0].time)
				{
					c = m_ColorKeys[0].color;
				}
				else if (time >= m_ColorKeys[n - 1].time)
				{
					c = m_ColorKeys[n - 1].color;
				}
				else
				{
					int i = 1;
					while (m_ColorKeys[i].time < time)
					{
						i++;
					}
					GradientColorKey k0 = m_ColorKeys[i - 1];
					GradientColorKey k1 = m_ColorKeys[i];
					// Colour and alpha always blend linearly here, as this stub has no mode;
					// Unity's Gradient.mode can be set to Fixed, which gives stepped colours
					// instead.
					c = Color.LerpUnclamped(k0.color, k1.color, Fraction(k0.time, k1.time, time));
				}
			}
			float a = 1f;
			int m = m_AlphaKeys.Length;
			if (m > 0)
			{
				if (time <= m_AlphaKeys[0].time)
				{
					a = m_AlphaKeys[0].alpha;
				}
				else if (time >= m_AlphaKeys[m - 1].time)
				{
					a = m_AlphaKeys[m - 1].alpha;
				}
				else
				{
					int i = 1;
					while (m_AlphaKeys[i].time < time)
					{
						i++;
					}
					GradientAlphaKey k0 = m_AlphaKeys[i - 1];
					GradientAlphaKey k1 = m_AlphaKeys[i];
					a = k0.alpha + (k1.alpha - k0.alpha) * Fraction(k0.time, k1.time, time);
				}
			}
			c.a = a;
			return c;
		}

		private static float Fraction(float t0, float t1, float time)
		{
			float span = t1 - t0;
			return span > 0f ? (time - t0) / span : 1f;
		}

		private static GradientColorKey[] Sorted(GradientColorKey[] keys)
		{
			GradientColorKey[] copy = keys == null ? new GradientColorKey[0] : (GradientColorKey[])keys.Clone();
			Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
			return copy;
		}

		private static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
		{
			GradientAlphaKey[] copy = keys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])keys.Clone();
			Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
			return copy;
		}
	}
}
