using System.Collections.Generic;

namespace Telnolor.HiddenHeart.Level
{
	/// <summary>
	/// A wave of a battle zone in the level map (a zone's WaveGamePawns): the pawns that come when
	/// the zone's earlier pawns are beaten, and how HHAISpawner brings them in — how many, after
	/// what delay, in which order of pawns (ActorSelection) and of spawn points (PointSelection).
	/// </summary>
	public class WaveGameActor
	{
		/// <summary>The order in which a spawner takes the next pawn or spawn point of its lists.</summary>
		public enum EPointSelection
		{
			/// <summary>First to last.</summary>
			PS_Normal = 0,
			/// <summary>Any, at random.</summary>
			PS_Random = 1,
			/// <summary>Last to first.</summary>
			PS_Reverse = 2,
		}

		/// <summary>1: the wave is handed to the spawner at once and starts on its own after DelayedStart; else it comes when the goal is reached.</summary>
		public int WaveMethod;
		/// <summary>How many pawns the spawner brings in.</summary>
		public int SpawnCount;
		/// <summary>Seconds before the first spawn.</summary>
		public float DelayedStart;
		/// <summary>Seconds between two spawns.</summary>
		public float SpawnDelay;
		/// <summary>An EPointSelection for the pawns of GamePawnGUID.</summary>
		public int ActorSelection;
		/// <summary>An EPointSelection for the spawn points.</summary>
		public int PointSelection;
		/// <summary>The GUIDs of the zone's pawn entries that the wave brings in.</summary>
		public List<long> GamePawnGUID;
		/// <summary>The ids of the spawn points.</summary>
		public List<long> SpawnLocations;
	}
}
