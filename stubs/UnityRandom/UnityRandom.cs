// Stand-in for the UnityRandom plug-in: a random source of its own, seeded (a fresh one takes a fixed
// seed, as the stand-in's Random does, so that runs repeat); Range over ints includes both ends (the
// game picks indices with Range(0, count - 1)).
using UnityEngine;

public class UnityRandom
{
	readonly System.Random m_random;

	public const int DefaultSeed = 1;

	public UnityRandom() { m_random = new System.Random(DefaultSeed); }
	public UnityRandom(int seed) { m_random = new System.Random(seed); }

	/// <summary>A number from 0 to 1.</summary>
	public float value { get { return (float)m_random.NextDouble(); } }

	public int Range(int min, int max)
	{
		if (max < min) { int t = min; min = max; max = t; }
		return m_random.Next(min, max + 1);
	}

	public float Range(float min, float max) { return min + (max - min) * value; }

	/// <summary>A point inside the circle of radius 1.</summary>
	public Vector2 insideUnitCircle
	{
		get
		{
			double angle = m_random.NextDouble() * System.Math.PI * 2.0;
			double radius = System.Math.Sqrt(m_random.NextDouble());
			return new Vector2((float)(System.Math.Cos(angle) * radius), (float)(System.Math.Sin(angle) * radius));
		}
	}
}
