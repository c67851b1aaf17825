using System;

namespace Telnolor.Helper
{
	/// <summary>
	/// Sine and cosine read from a table instead of computed. Angles are in radians with the usual
	/// period of 2 pi, any value (negative or many turns) is accepted; the result is interpolated
	/// between the two nearest table entries, so it differs from Math.Sin by less than 1e-6.
	/// </summary>
	public static class GlobalMath
	{
		/// <summary>Number of table entries in one full turn (a power of two).</summary>
		public const int TableSize = 4096;

		const int TableMask = TableSize - 1;
		const double EntriesPerRadian = TableSize / (2.0 * System.Math.PI);

		// One full turn plus a guard entry, so the entry after the last one can be read without
		// wrapping.
		static readonly float[] s_sinTable = BuildSinTable();

		static float[] BuildSinTable()
		{
			float[] table = new float[TableSize + 1];
			for (int i = 0; i <= TableSize; ++i)
			{
				table[i] = (float)System.Math.Sin(i * (2.0 * System.Math.PI / TableSize));
			}
			return table;
		}

		/// <summary>
		/// Sine of an angle in radians: SinTab(PI / 2) is 1, SinTab(-PI / 2) is -1.
		/// </summary>
		public static float SinTab(float radians)
		{
			return Lookup(radians * EntriesPerRadian);
		}

		/// <summary>
		/// Cosine of an angle in radians: CosTab(0) is 1, CosTab(PI) is -1. Read from the sine table
		/// a quarter turn further on.
		/// </summary>
		public static float CosTab(float radians)
		{
			return Lookup(radians * EntriesPerRadian + TableSize / 4);
		}

		static float Lookup(double position)
		{
			if (double.IsNaN(position) || double.IsInfinity(position))
			{
				return float.NaN;
			}

			// Bring the position into one turn first, so the integer part always fits.
			position %= TableSize;
			if (position < 0.0)
			{
				position += TableSize;
			}

			int index = (int)position;
			float fraction = (float)(position - index);
			index &= TableMask;

			float from = s_sinTable[index];
			return from + (s_sinTable[index + 1] - from) * fraction;
		}
	}
}
