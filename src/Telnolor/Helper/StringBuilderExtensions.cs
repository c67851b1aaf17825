using System;
using System.Globalization;

namespace Telnolor.Helper
{
	/// <summary>
	/// Reading numbers and dates out of text that comes from object names and server responses.
	/// </summary>
	public static class StringBuilderExtensions
	{
		static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// The whole number written in the text ("12", " -3 "), else the number that an object's name
		/// ends with ("EnterTimer2" gives 2, "Pawn01" 1, "CharInfo_1003" 1003), or 0 when there is none
		/// that fits an int. Never throws.
		/// </summary>
		public static int ToIntegerEx(this string value)
		{
			int result;
			if (value != null && (int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) || int.TryParse(TrailingDigits(value), NumberStyles.None, CultureInfo.InvariantCulture, out result)))
			{
				return result;
			}
			return 0;
		}

		/// <summary>
		/// The whole number written in the text, as a long, else the number that the text ends with
		/// (a name such as "CharInfo_1003"), or 0 when there is none that fits. Never throws.
		/// </summary>
		public static long ToInt64Ex(this string value)
		{
			long result;
			if (value != null && (long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) || long.TryParse(TrailingDigits(value), NumberStyles.None, CultureInfo.InvariantCulture, out result)))
			{
				return result;
			}
			return 0L;
		}

		// The digits at the end of the text ("" when it ends with none).
		static string TrailingDigits(string value)
		{
			string trimmed = value.TrimEnd();
			int start = trimmed.Length;
			while (start > 0 && char.IsDigit(trimmed[start - 1]))
				--start;
			return trimmed.Substring(start);
		}

		/// <summary>
		/// The UTC date of a Unix timestamp in seconds ("0" is 1970-01-01 00:00:00 UTC). Throws
		/// ArgumentNullException for null, FormatException for text that is not a whole number and
		/// ArgumentOutOfRangeException for a date outside DateTime's range; callers catch these and
		/// fall back to a default date.
		/// </summary>
		public static DateTime FromTimestamp(this string value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			long seconds = long.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
			return UnixEpoch.AddSeconds(seconds);
		}
	}
}
