using UnityEngine;

namespace Telnolor.HiddenHeart.Level
{
	/// <summary>
	/// An area of a battle zone in the level map (an entry of a zone's AreaInfo): the prefab
	/// package to place, its GUID (the GUID of the HHAreaInfoBase it becomes), position and scale.
	/// HHLevelManager places the prefab at SpawnLocation and keeps the placed area in AreaInfoPrefab.
	/// </summary>
	public class HHAreaInfo
	{
		public long		GUID;
		public Vector2	Location;
		public Vector2	Scale2D;
		public string	AreaInfoPrefabPackage;

		/// <summary>The area placed in the level from AreaInfoPrefabPackage; null until then.</summary>
		public HHAreaInfoBase AreaInfoPrefab;

		/// <summary>The world position of the area: Location, with z mirroring y for depth sorting.</summary>
		public Vector3 SpawnLocation()
		{
			return new Vector3(Location.x, Location.y, Location.y);
		}
	}
}
