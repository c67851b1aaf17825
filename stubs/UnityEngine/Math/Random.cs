// Stand-in for Unity's UnityEngine.Random: random numbers from a System.Random with a fixed seed so runs repeat, real math, only the members the game calls.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		public const int DefaultSeed = 12345;

		private static System.Random s_Generator = new System.Random(DefaultSeed);

		private Random()
		{
		}

		/// <summary>A float in [0, 1].</summary>
		public static float value
		{
			get { return (float)s_Generator.NextDouble(); }
		}

		/// <summary>A float in [min, max], both included.</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>An int in [min, max): max excluded; min when they are equal; (max, min] when min is larger.</summary>
		public static int Range(int min, int max)
		{
			if (min < max)
			{
				return (int)(min + (long)(s_Generator.NextDouble() * ((long)max - min)));
			}
			if (min > max)
			{
				return (int)(min - (long)(s_Generator.NextDouble() * ((long)min - max)));
			}
			return min;
		}

		/// <summary>A point inside or on the circle of radius 1, evenly spread over its area.</summary>
		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Generator.NextDouble() * 2.0 * Math.PI;
				double radius = Math.Sqrt(s_Generator.NextDouble());
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}
	}
}
