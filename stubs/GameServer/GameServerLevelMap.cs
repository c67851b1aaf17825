// Stands in for the game server's level maps: the GridMapData of the Enter replies (battle zones with their pawns), made plainly from the stage row.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace HiddenHeartServer
{
	public partial class GameServer
	{
		/// <summary>HHGamePawnActor.EPawnType value of an ordinary pawn (the enum's first member, Default).</summary>
		public const int PawnTypeDefault = 0;
		/// <summary>The PawnType of a wave's pawns (Squad): a pawn that its zone does not spawn when it starts.</summary>
		public const int PawnTypeWave = 2;
		/// <summary>The ids of the zones' spawn points (the zone prefab's navigation points) where a wave comes in.</summary>
		public static readonly int[] WaveSpawnPoints = { 1, 2 };
		/// <summary>The waves of a zone of the wave defense, two monsters each.</summary>
		public const int WavesPerZone = 2;
		/// <summary>TreasureBoxType of a box that holds trapped pawns (TreasureBox_Trap) and of a box that holds a reward (TreasureBox_Fire).</summary>
		public const int TreasureBoxTrap = 1, TreasureBoxReward = 2;
		/// <summary>The enemy team's number (NxTeamInfo.ETeamGroup_Enemy: teams from 10 up are the other side of the player's).</summary>
		public const int EnemyTeam = 10;
		/// <summary>The arena's opponents' team (HHArenaGame's red team).</summary>
		public const int ArenaEnemyTeam = 1;

		/// <summary>
		/// The areas of stage 2's first zone (AreaInfoPrefabPackage, x, y): a damage area and a healing shrine at the squad's starts,
		/// a shrine area on the squad's way in, and a physics area under the enemies.
		/// </summary>
		static readonly object[][] Stage2Areas =
		{
			new object[] { "HHDamageArea", 0.0, 2.5 }, new object[] { "HHHealingShrine", 1.0, 2.5 },
			new object[] { "HHShrineArea", -3.0, 2.5 }, new object[] { "HHPhysicsArea", 6.0, 2.5 },
		};

		/// <summary>
		/// The level map of a match, as DeserializeGridMapData reads it: BattleZoneInfos, each with
		/// ZonePrefabName "BattleZone_{StageType}_{n}", its GamePawns (GUID, Location, Scale2D, CID,
		/// PawnType, bZoneBoss, TeamNumber, treasure box, stats of CharacterInfo), the level script of
		/// the zone in playMakerObjects ("LevelScript.Stage{Idx}.Zone{n}": the client has it when its
		/// data holds one), WaveGamePawns and AreaInfo (empty but in stage 2's first zone: Stage2Areas). Scenario, tutorial and ruin stages have two zones of
		/// monsters (the stage's BossCID in the last); co-op one empty zone (its boss is the reply's
		/// stageBossInfo); arena one empty zone (the opponents' squads are sent apart). Played as the wave
		/// defense (ScenarioGameClass WaveGame), each zone has two waves of two more monsters,
		/// each of which comes at the zone's spawn points when the monsters before it are beaten. Every
		/// second monster and every boss carries a treasure box (a reward box), whose UID the match keeps; in stage 2's first
		/// zone the box is a trap box that holds a trapped monster (TrappedPawnGUID), a pawn that the zone does not spawn.
		/// </summary>
		JObject BuildLevelMap(GameServerState.Match match, JObject stage, List<GameServerState.OwnedChar> opponents)
		{
			int stageType = GameServerData.Int(stage, "StageType");
			int seq = Math.Max(1, GameServerData.Int(stage, "StageSeq", 1));
			int difficulty = Math.Max(1, GameServerData.Int(stage, "GameDifficulty", 1));
			int boss = GameServerData.Int(stage, "BossCID");
			int pawnLevel = seq + (difficulty - 1) * 5;
			List<int> monsters = Data.Rows("CharacterInfo").Where(r => GameServerData.Int(r, "Type") == 1 && GameServerData.Int(r, "CID") != boss && GameServerData.Int(r, "Grade") < 3)
				.Select(r => GameServerData.Int(r, "CID")).ToList();
			if (monsters.Count == 0)
			{
				monsters.Add(boss != 0 ? boss : 0);
			}

			bool wave = match.Mode == "Scenario" && ScenarioGameClass == "WaveGame";
			List<List<JObject>> zones = new List<List<JObject>>();
			List<JArray> waves = new List<JArray>();
			int guid = 0;
			Func<int, bool, int, bool, JObject> pawn = (cid, isBoss, level, withBox) =>
			{
				++guid;
				int index = guid;
				long uid = withBox ? match.Token * 100 + index : 0;
				if (withBox)
				{
					match.TreasureBoxes.Add(uid);
				}
				return PawnJson(match.Token * 100 + index, cid, isBoss, level, withBox ? TreasureBoxReward : 0, uid, index, match.Mode == "Arena" ? ArenaEnemyTeam : EnemyTeam);
			};

			switch (match.Mode)
			{
				case "Arena":
					// The opponents' squads come with the reply's FriendExpeditionUserData (HHArenaGame makes
					// their fighters); the zone itself holds no pawn.
					zones.Add(new List<JObject>());
					break;
				case "COOPSkirmish":
					// The raid boss is not a pawn of the map: the game makes it from the reply's stageBossInfo.
					zones.Add(new List<JObject>());
					break;
				default:
					zones.Add(new List<JObject>() { pawn(monsters[0], false, pawnLevel, false), pawn(monsters[monsters.Count - 1], false, pawnLevel, true), pawn(monsters[0], false, pawnLevel, false) });
					List<JObject> last = new List<JObject>() { pawn(monsters[monsters.Count - 1], false, pawnLevel, false), pawn(monsters[0], false, pawnLevel, true) };
					if (boss != 0)
					{
						last.Add(pawn(boss, true, pawnLevel + 2, true));
					}
					zones.Add(last);
					if (GameServerData.Int(stage, "Idx") == 2 && match.Mode == "Scenario" && !wave)
					{
						// Stage 2's box carrier of the first zone holds a trapped monster, which comes out of its box.
						JObject trapped = pawn(monsters[0], false, pawnLevel, false);
						trapped["PawnType"] = PawnTypeWave;
						zones[0][1]["HasTreasureBoxType"] = TreasureBoxTrap;
						((JArray)zones[0][1]["TrappedPawnGUID"]).Add(trapped["GUID"]);
						zones[0].Add(trapped);
					}
					for (int i = 0; wave && i < zones.Count; i++)
					{
						waves.Add(new JArray());
						for (int w = 0; w < WavesPerZone; w++)
						{
							List<JObject> comers = new List<JObject>() { pawn(monsters[0], false, pawnLevel, false), pawn(monsters[monsters.Count - 1], false, pawnLevel, false) };
							comers.ForEach(c => c["PawnType"] = PawnTypeWave);
							zones[i].AddRange(comers);
							waves[i].Add(new JObject(
								new JProperty("WaveMethod", 0), new JProperty("SpawnCount", 1), new JProperty("DelayedStart", 0.5), new JProperty("SpawnDelay", 1.0),
								new JProperty("ActorSelection", 0), new JProperty("PointSelection", 0),
								new JProperty("GamePawnGUID", new JArray(comers.Select(c => c["GUID"]))), new JProperty("SpawnLocations", new JArray(WaveSpawnPoints))));
						}
					}
					break;
			}

			JArray zoneArray = new JArray();
			for (int i = 0; i < zones.Count; i++)
			{
				zoneArray.Add(new JObject(
					new JProperty("ZonePrefabName", string.Format("BattleZone_{0}_{1}", stageType, i + 1)),
					new JProperty("AmbientSoundPackge", string.Format("Sounds.Sounds.AMB_BattleZone_{0}_{1}", stageType, i + 1)),
					new JProperty("AmbientSoundVolume", 1.0),
					new JProperty("GamePawns", new JArray(zones[i])),
					new JProperty("playMakerObjects", new JArray(string.Format("LevelScript.Stage{0}.Zone{1}", GameServerData.Int(stage, "Idx"), i + 1))),
					new JProperty("WaveGamePawns", i < waves.Count ? waves[i] : new JArray()),
					new JProperty("AreaInfo", new JArray(GameServerData.Int(stage, "Idx") == 2 && i == 0 && match.Mode == "Scenario" ? Stage2Areas.Select((a, n) => new JObject(
						new JProperty("GUID", n + 1), new JProperty("AreaInfoPrefabPackage", a[0]),
						new JProperty("Location", new JObject(new JProperty("x", a[1]), new JProperty("y", a[2]))),
						new JProperty("Scale2D", new JObject(new JProperty("x", 1.0), new JProperty("y", 1.0))))) : Enumerable.Empty<JObject>()))));
			}
			return new JObject(new JProperty("BattleZoneInfos", zoneArray));
		}

		JObject PawnJson(long guid, int cid, bool isBoss, int level, int boxType, long boxUid, int index, int team)
		{
			JObject info = Data.Character(cid);
			int levels = Math.Max(0, level - 1);
			int immune = isBoss ? 50 : 0;
			return new JObject(
				new JProperty("GUID", guid),
				new JProperty("Location", new JObject(new JProperty("x", 4.0 + 2.0 * ((index - 1) % 3)), new JProperty("y", 2.0 + 1.0 * ((index - 1) % 2)))),
				new JProperty("Scale2D", new JObject(new JProperty("x", 1.0), new JProperty("y", 1.0))),
				new JProperty("CID", cid),
				new JProperty("PawnType", PawnTypeDefault),
				new JProperty("bZoneBoss", isBoss),
				new JProperty("PawnAppearanceType", 0),
				new JProperty("PlayerLevel", level),
				new JProperty("TeamNumber", team),
				new JProperty("CanHasTreasureBox", boxType != 0),
				new JProperty("HasTreasureBoxType", boxType),
				new JProperty("TreasureBoxUID", boxUid),
				new JProperty("AdditionalHP", 0),
				new JProperty("AdditionalATK", 0),
				new JProperty("OptionObject", string.Empty),
				new JProperty("HP", GameServerData.Int(info, "HP", 500) + GameServerData.Int(info, "AddHP") * levels),
				new JProperty("ATK", GameServerData.Float(info, "ATK", 50f) + GameServerData.Float(info, "AddATK") * levels),
				new JProperty("PDEF", GameServerData.Float(info, "PDEF")),
				new JProperty("MDEF", GameServerData.Float(info, "MDEF")),
				new JProperty("RESI", GameServerData.Float(info, "RESI")),
				new JProperty("ImmuneKnockdownRate", immune),
				new JProperty("ImmuneKnockbackRate", immune),
				new JProperty("ImmuneStunRate", immune),
				new JProperty("ImmunePowerdownRate", immune),
				new JProperty("TrappedPawnGUID", new JArray()));
		}
	}
}
