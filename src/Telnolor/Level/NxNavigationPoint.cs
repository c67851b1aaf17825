using System.Collections.Generic;
using Telnolor.Core;
using UnityEngine;

namespace Telnolor.Level
{
	/// <summary>
	/// A point of the level that pawns and bots go to (a route point, a player start). Every
	/// point of the loaded levels is in NavigationPoints while it exists.
	/// </summary>
	public class NxNavigationPoint : NxActorBase
	{
		static readonly List<NxNavigationPoint> s_NavigationPoints = new List<NxNavigationPoint>();

		/// <summary>The navigation points that exist.</summary>
		public static IList<NxNavigationPoint> NavigationPoints { get { return s_NavigationPoints; } }

		public Quaternion Rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		void Awake()
		{
			if (!s_NavigationPoints.Contains(this))
				s_NavigationPoints.Add(this);
		}

		/// <summary>The point leaves the list; subclasses that override this call it.</summary>
		protected virtual void OnDestroy()
		{
			s_NavigationPoints.Remove(this);
		}
	}
}
