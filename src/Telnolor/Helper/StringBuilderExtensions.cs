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
		/// The whole number written in the text ("12", " -3 "), or the number after its last
		/// underscore (a slot named "CharInfo_1002" gives 1002), or 0 when there is none that fits an
		/// int ("Pawn01" gives 0). Never throws.
		/// </summary>
		public static int ToIntegerEx(this string value)
		{
			int result;
			if (value != null && int.TryParse(NumberPart(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return 0;
		}

		// The text itself when it is a number, else what follows its last underscore.
		static string NumberPart(string value)
		{
			string text = value.Trim();
			int underscore = text.LastIndexOf('_');
			long unused;
			return underscore < 0 || long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out unused) ? text : text.Substring(underscore + 1);
		}

		/// <summary>
		/// The whole number written in the text (or after its last underscore, as ToIntegerEx reads
		/// it), as a long, or 0 when there is none that fits. Never throws.
		/// </summary>
		public static long ToInt64Ex(this string value)
		{
			long result;
			if (value != null && long.TryParse(NumberPart(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return 0L;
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
