using System;
using UnityEngine;

namespace Telnolor.Helper
{
	/// <summary>
	/// Small numeric helpers and the tolerances that the engine's comparisons use.
	/// </summary>
	public static class MathHelper
	{
		/// <summary>Decimal places that <see cref="Precision(float)"/> keeps.</summary>
		public const int PrecisionDigits = 4;

		/// <summary>Tolerance of one coordinate when two locations are compared (one ten-thousandth).</summary>
		public const float KINDA_SMALL_NUMBER = 1e-4f;

		/// <summary>Squared length below which a vector counts as zero (a length below 1e-4).</summary>
		public const float SMALL_NUMBER = 1e-8f;

		/// <summary>
		/// The vector with every component made positive, e.g. (-2, 1, -0.5) gives (2, 1, 0.5). Used
		/// where a scale may carry a flip in its sign and only the size is wanted.
		/// </summary>
		public static Vector3 Abs(Vector3 value)
		{
			return MathHelperInternal.Abs(value);
		}

		/// <summary>
		/// Rounds to <see cref="PrecisionDigits"/> decimal places (halves away from zero), so that
		/// float noise left by a subtraction does not decide a comparison: 0.30000001 gives 0.3 and
		/// 0.00000003 gives 0.
		/// </summary>
		public static float Precision(this float value)
		{
			if (float.IsNaN(value) || float.IsInfinity(value))
			{
				return value;
			}
			return (float)System.Math.Round((double)value, PrecisionDigits, MidpointRounding.AwayFromZero);
		}
	}
}
