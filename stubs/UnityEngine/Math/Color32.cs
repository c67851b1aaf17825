// Stand-in for Unity's UnityEngine.Color32: an RGBA colour with byte components 0..255, real math, only the members the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Color32 : IEquatable<Color32>
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		/// <summary>Each component clamped to 0..1, scaled to 0..255 and rounded.</summary>
		public static implicit operator Color32(Color c)
		{
			return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		}

		public static implicit operator Color(Color32 c)
		{
			return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		}

		private static byte ToByte(float f)
		{
			return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
		}

		// No == here, as in Unity.

		public override bool Equals(object other)
		{
			return other is Color32 && Equals((Color32)other);
		}

		public bool Equals(Color32 other)
		{
			return r == other.r && g == other.g && b == other.b && a == other.a;
		}

		public override int GetHashCode()
		{
			return r | (g << 8) | (b << 16) | (a << 24);
		}

		public override string ToString()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "RGBA(" + r.ToString(c) + ", " + g.ToString(c) + ", " + b.ToString(c) + ", " + a.ToString(c) + ")";
		}
	}
}
