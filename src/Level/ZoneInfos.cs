using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.Level
{
	/// <summary>
	/// A battle zone of the level map (an entry of HHGridMapData2.BattleZoneInfos): the zone prefab
	/// to place, its ambient sound, its pawns and waves, its PlayMaker scripts and its areas.
	/// HHLevelManager fills in what it makes from them: the placed zone (ZonePrefab), the PlayMaker
	/// objects (playMakers) and whether one of the pawns is the zone's boss (bHasZoneBoss).
	/// </summary>
	public class ZoneInfos
	{
		public string ZonePrefabName;
		/// <summary>The sound package that the zone plays in a loop (empty: none).</summary>
		public string AmbientSoundPackge;
		public float AmbientSoundVolume;

		public List<HHGamePawnActor> GamePawns;
		public List<WaveGameActor> WaveGamePawns;
		/// <summary>The packages of the zone's PlayMaker objects.</summary>
		public List<string> playMakerObjects;
		public List<HHAreaInfo> AreaInfo;

		/// <summary>The zone placed in the level from ZonePrefabName; null until then.</summary>
		public HHLevelZoneCreator ZonePrefab;
		/// <summary>The PlayMaker objects made from playMakerObjects, inactive until the zone starts.</summary>
		public List<GameObject> playMakers = new List<GameObject>();
		/// <summary>One of the zone's pawns is the zone's boss.</summary>
		public bool bHasZoneBoss;

		/// <summary>The zone's pawn entry with that GUID; null when the zone has none.</summary>
		public HHGamePawnActor FindGamePawn(long pawnGUID)
		{
			if (null == GamePawns)
				return null;

			for (int i = 0, n = GamePawns.Count; i < n; i++)
			{
				if (null != GamePawns[i] && GamePawns[i].GUID == pawnGUID)
					return GamePawns[i];
			}
			return null;
		}
	}
}
