using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.PolyNav2D
{
	/// <summary>
	/// A path search and its answer: bFoundPath once the search is done (PathResult then holds the
	/// points from startLocation to endLocation, or nothing when there is no way), bInterrupt when
	/// the one who asked gave it up.
	/// </summary>
	public class FPathInfo
	{
		public bool bFoundPath;
		public bool bInterrupt;
		public Vector3 startLocation;
		public Vector3 endLocation;
		public List<Vector2> PathResult = new List<Vector2>();
	}
}
