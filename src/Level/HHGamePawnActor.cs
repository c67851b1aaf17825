using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.Level
{
	/// <summary>
	/// A pawn entry of a battle zone in the level map (a zone's GamePawns, as
	/// HHProtocolExtensions.DeserializeGridMapData reads them): who the pawn is (CID, level, team),
	/// where it stands in its zone, how it enters, its stats and what it carries. HHLevelManager
	/// makes a replication info from each entry and spawns the pawn from it when its zone or wave
	/// starts. The map sends the enums as ints (PawnType, PawnAppearanceType).
	/// </summary>
	public class HHGamePawnActor
	{
		/// <summary>What the pawn is in its zone (the map's PawnType).</summary>
		public enum EPawnType
		{
			/// <summary>A monster of the zone, spawned when the zone starts; it counts for the zone's goal.</summary>
			EPawnType_Default = 0,
			/// <summary>The zone's boss, driven by the boss controller.</summary>
			EPawnType_Boss = 1,
			/// <summary>A pawn not spawned with the zone: a minion that its boss summons (HHLevelManager.SummonMinions), or one that a wave brings in (HHAISpawner).</summary>
			EPawnType_Squad = 2,
			/// <summary>A turret: it does not move and has a controller of its own kind.</summary>
			EPawnType_Turret = 3,
			/// <summary>A destructible object: a pawn without a controller.</summary>
			EPawnType_Destructible = 4,
			/// <summary>A pawn summoned by a skill.</summary>
			EPawnType_Summon = 5,
		}

		/// <summary>How the pawn comes into the battle (the map's PawnAppearanceType).</summary>
		public enum EPawnAppearanceType
		{
			/// <summary>It appears at its spawn spot.</summary>
			EPawnAppearanceType_SpawnAt = 0,
			/// <summary>It walks in from outside the camera's view to its spawn spot.</summary>
			EPawnAppearanceType_WalkIn = 1,
		}

		/// <summary>The pawn's id in the level map; its replication info's PlayerID.</summary>
		public long GUID;
		/// <summary>Where the pawn stands, relative to its zone.</summary>
		public Vector2 Location;
		/// <summary>Multiplies the pawn's scale; a negative x turns it to face the other way.</summary>
		public Vector2 Scale2D;
		/// <summary>The character (its character info).</summary>
		public int CID;
		/// <summary>An EPawnType.</summary>
		public int PawnType;
		/// <summary>The pawn is its zone's boss.</summary>
		public bool bZoneBoss;
		/// <summary>An EPawnAppearanceType.</summary>
		public int PawnAppearanceType;
		public int PlayerLevel;
		public byte TeamNumber;
		public bool CanHasTreasureBox;
		/// <summary>The TreasureBoxType that the pawn drops (0: none).</summary>
		public int HasTreasureBoxType;
		public long TreasureBoxUID;
		public int AdditionalHP;
		public float AdditionalATK;
		/// <summary>The pawn's options, in the game's option string form (e.g. MetamorphosisCID1=...).</summary>
		public string OptionObject;
		public int HP;
		public float ATK;
		public float PDEF;
		public float MDEF;
		public float RESI;
		/// <summary>Percent (0 to 100) chances to resist a knockdown, a knockback, a stun, a powerdown.</summary>
		public int ImmuneKnockdownRate;
		public int ImmuneKnockbackRate;
		public int ImmuneStunRate;
		public int ImmunePowerdownRate;
		/// <summary>The GUIDs of the pawns that this pawn holds trapped and releases when it dies.</summary>
		public List<long> TrappedPawnGUID;

		/// <summary>The spawn position in the zone: Location, with z copying y for depth sorting.</summary>
		public Vector3 SpawnLocation()
		{
			return new Vector3(Location.x, Location.y, Location.y);
		}
	}
}
