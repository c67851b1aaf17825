/*
 * Holds the client version as fixed major, minor and patch numbers, formats them as "0.5.52", and
 * tests a given triple for an exact match.
 */
using UnityEngine;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
	public class HHClientVersion
	{
		private const int Major = 0;
		private const int Minor = 5;
		private const int Patch = 52;

		public HHClientVersion ()
		{
		}
		public static string Version{get{return string.Format("{0}.{1}.{2}",Major,Minor,Patch);}}
		public override string ToString ()
		{
			return string.Format("{0}.{1}.{2}",Major,Minor,Patch);
		}
		
		/// <summary>
		/// The parameters hide the constants of the same names, so the constants are reached
		/// through the class name; all three parts must be equal to return true.
		/// </summary>
		public static bool Match(int Major, int Minor, int Patch)
		{
			return Major==HHClientVersion.Major && Minor ==HHClientVersion.Minor && HHClientVersion.Patch == Patch;
		}
	}
}
