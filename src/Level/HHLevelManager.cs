/** @addtogroup HHLEVEL HiddenHeart Level
* @ingroup HH
* HiddenHeart Level Class
* @{
*/

using Telnolor.AssetBundleHelper;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Engine.Effects;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.HUD;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Pool;
using Telnolor.Helper;
using Telnolor.Helper.Music;
using Telnolor.Network;
using Telnolor.PolyNav2D;
using Telnolor.Pool;
using CYRATIA.Unity.Client;
using Telnolor.Helper.MiniJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

namespace Telnolor.HiddenHeart.Level
{
	/// <summary>
	/// An object that managed map, object, level.
	/// </summary>
	public class HHLevelManager : NxSingleton<HHLevelManager>
	{
		#region Internal
		/// <summary>
		/// Set an object to use as spawner.
		/// </summary>
		public HHAISpawner ActorFactoryAIActor { get; set; }

		/// <summary>
		/// Horizontal spacing between zone instances: CreateBattleZone places zone i at x = i *
		/// ZoneSpaceMultiplier * HHGame.MakePixelPerfectUnit, and StartBattleZone rebuilds the same
		/// product to shift the navigation map and pawn spawn points, so both must keep using this
		/// constant. For example, if MakePixelPerfectUnit were 0.01, zone 2 would sit at x = 2 *
		/// 4000 * 0.01 = 80.
		/// </summary>
		const float ZoneSpaceMultiplier = 4000.0f;
		/// <summary>
		/// Starts at STT_None, so the first LoadLevel with a real stage type counts as a change and
		/// runs the release step over a still-empty cache.
		/// </summary>
		StageType _LastPlayedStageType = StageType.STT_None;
		/// <summary>
		/// Gets or sets play stage type.
		/// </summary>
		public StageType LastPlayedStageType
		{
			get { return _LastPlayedStageType; }
			private set
			{
				// Cached zone prefabs are released only when the stage type actually changes;
				// loading another map of the same type keeps them, so CreateBattleZone can reuse
				// them and GatherPreloadResources skips them.
				if (_LastPlayedStageType != value)
				{
					NxAssetLoader assetLoader = NxSingleton<NxAssetLoader>.instance;

					// Every cached key is released through the asset loader before the dictionary
					// is cleared, because clearing first would lose the names the loader needs.
					foreach(var pair in loadedZonePrefabAssets)
						assetLoader.ReleaseAsset(pair.Key);
					loadedZonePrefabAssets.Clear();
				}

				// Assigned on every call, including when the value is unchanged and nothing was
				// released.
				_LastPlayedStageType = value;
			}
		}
		#endregion

		#region Field
		/// <summary>
		/// Index into BattleZoneInfos of the zone being played; set to 0 by GenerateLevel and Reset
		/// and advanced only by EndBattleZone, so after the last zone it equals
		/// BattleZoneInfosCount and CurrentBattleZoneInfo returns null.
		/// </summary>
		public int CurrentBattleZoneInfoIndex;
		/// <summary>
		/// If no pool is assigned in the inspector, OnAwake creates one bound to this manager;
		/// Killed and SummonMinions fall back to StartCoroutine when it is null.
		/// </summary>
		[SerializeField]
		NxCoroutinePool WorkerCoroutinePools;
		/// <summary>
		/// Index into CurrentBattleZoneInfo.WaveGamePawns of the next wave still to be activated;
		/// reset by GenerateLevel, StartBattleZone and Reset, advanced by SpawnWave and
		/// ActivateDelayedSpawner.
		/// </summary>
		public int CurrentWaveIndex;
		/// <summary>
		/// Count of kills still needed before Killed moves on: StartBattleZone builds it from
		/// spawned pawns and trapped pawns, waves and minions add to it, and each qualifying death
		/// in Killed takes one off.
		/// </summary>
		public int WaveGoalScore;
		/// <summary>
		/// Built by CreateControllerPool only when some zone holds a treasure-box pawn, and
		/// discarded by Reset and OnApplicationQuit; while it is null the get and release helpers
		/// do nothing.
		/// </summary>
		NxObjectPool<HHDroppedTreasureBoxHelper> DroppedTreasureBoxPools;
		/// <summary>
		/// Raised by GenerateLevel right after the zones are instantiated and again at the start of
		/// StartBattleZone, so a subscriber can see the first zone twice when both run.
		/// </summary>
		public Action<HHLevelZoneCreator> OnPreStartBattleZone;
		/// <summary>
		/// Raised only at the very end of StartBattleZone, after pawns are spawned and delayed
		/// waves activated; the early exit for a non-team game skips it.
		/// </summary>
		public Action<HHLevelZoneCreator> OnPostStartBattleZone;
		/// <summary>
		/// Zone prefab assets keyed by ZonePrefabName; CreateBattleZone stores whatever the loader
		/// returned, including null, and GatherPreloadResources treats a null entry as not loaded
		/// and asks for it again.
		/// </summary>
		Dictionary<string, GameObject> loadedZonePrefabAssets = new Dictionary<string, GameObject>();
		#endregion

		#region static helper
		/// <summary>
		/// Static, so the registry is shared by every caller and outlives Reset and level changes;
		/// entries leave only through RemoveActor.
		/// </summary>
		static Dictionary<GameObject, IActor> AllActors = new Dictionary<GameObject, IActor>();
		public static void AddActor(GameObject go, IActor A)
		{
			// A second registration for the same GameObject is ignored, so the first actor wins;
			// remove the old entry before registering a new actor for that object.
			if (AllActors.ContainsKey(go))
				return;

			AllActors.Add(go, A);
		}
		public static void RemoveActor(GameObject go)
		{
			AllActors.Remove(go);
		}
		public static void RemoveActor(IActor A)
		{
			// Reverse lookup by actor: scans the pairs in order and removes the key of the first
			// pair whose value is this actor.
			KeyValuePair<GameObject, IActor> A1 = AllActors.FirstOrDefaultExt(x => x.Value == A);
			AllActors.Remove(A1.Key);
		}
		public static IActor FindActor(GameObject go)
		{
			IActor A;
			// An unregistered GameObject yields null instead of an exception.
			if (AllActors.TryGetValue(go, out A))
				return A;

			return null;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the current navigation map.
		/// </summary>
		public PolyNav2D.PolyNav2D polyNav { get { return PolyNav2D.PolyNav2D.current; } }

		/// <summary>
		/// List of battle zone information for this game.
		/// </summary>
		public List<ZoneInfos> BattleZoneInfos { get; set; }
		/// <summary>
		/// Gets current playing battle zone information.
		/// </summary>
		public ZoneInfos CurrentBattleZoneInfo
		{
			get
			{
				// Bounds are checked against the cached BattleZoneInfosCount rather than the
				// list's own Count, so the count must be kept in step by LoadLevel,
				// CreateControllerPool and Reset.
				if (CurrentBattleZoneInfoIndex < 0 || null == BattleZoneInfos || BattleZoneInfosCount <= CurrentBattleZoneInfoIndex)
					return null;

				return BattleZoneInfos[CurrentBattleZoneInfoIndex];
			}
		}
		/// <summary>
		/// Gets current BattleZone
		/// Gets the active BattleZone.
		/// </summary>
		public HHLevelZoneCreator CurrentBattleZoneCreator
		{
			get
			{
				// ZonePrefab holds the HHLevelZoneCreator of the instance made by
				// CreateBattleZone, so this stays null until GenerateLevel has run.
				if (null == CurrentBattleZoneInfo)
					return null;

				return CurrentBattleZoneInfo.ZonePrefab;
			}
		}
		/// <summary>
		/// Gets next battle zone information.
		/// </summary>
		public ZoneInfos NextBattleZoneInfo
		{
			get
			{
				// Same checks one step ahead: with 3 zones and index 2 this is null, which Killed
				// reads as the last zone and so pushes no BattlezoneEnd state.
				if (CurrentBattleZoneInfoIndex < 0 || null == BattleZoneInfos || BattleZoneInfosCount <= CurrentBattleZoneInfoIndex + 1)
					return null;

				return BattleZoneInfos[CurrentBattleZoneInfoIndex + 1];
			}
		}

		/// <summary>
		/// Load level by map data and stage type.
		/// </summary>
		/// <param name="mapData"> Map data of the stage that you want to use. </param>
		/// <param name="currentStageType"> Type of stage that you want to play. </param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		public bool LoadLevel(string mapData, StageType currentStageType)
		{
			try
			{
				// Any exception from parsing, deserializing or reading the zone list is logged and
				// turned into false; a failure after the BattleZoneInfos assignment leaves the new
				// list in place while the count and stage type keep their previous values.
				JSON Data = new JSON(mapData);
                HHGridMapData2 WorldMapData = Data.DeserializeGridMapData();

				BattleZoneInfos = WorldMapData.BattleZoneInfos;

				// Every zone loop in this class is bounded by this cached count, not by the list.
				BattleZoneInfosCount = BattleZoneInfos.Count;
				// Set last so the setter's cache release only happens once the new map data
				// parsed.
				LastPlayedStageType = currentStageType;
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				return false;
			}

			return true;
		}

		public HHDroppedTreasureBoxHelper GetDroppedTreasureBox()
		{
			// Returns null when no pool exists, for example when no zone has a treasure-box pawn.
			if (null != DroppedTreasureBoxPools)
				return DroppedTreasureBoxPools.GetElement();

			return null;
		}
		public void ReleaseDroppedTreasureBox(HHDroppedTreasureBoxHelper item)
		{
			// Silently does nothing when the pool was never built or was cleared by Reset.
			if (null != DroppedTreasureBoxPools)
				DroppedTreasureBoxPools.ReleaseElement(item, true);
		}
		#endregion

		#region Coroutine Operation

		/// <summary>
		/// Set false at entry and true only when the coroutine finishes or bails out early, so the
		/// flag reports whether pool creation is done.
		/// </summary>
		bool bCompleteCreateControllerPool { get; set; }
		/// <summary>
		/// Walks every pawn of every zone, registering an inactive replication info per pawn and
		/// counting pawn kinds per zone; the pools are sized to the busiest single zone rather than
		/// to the sum over zones. It yields once per pawn, so 3 zones of 20 pawns take at least 60
		/// frames.
		/// </summary>
		IEnumerator CreateControllerPool()
		{
			bCompleteCreateControllerPool = false;

			HHTeamGame gameInfo = NxWorldInfo.instance.GameInfo as HHTeamGame;
			if (null == gameInfo || null == BattleZoneInfos)
			{
				// The flag is still set to true before leaving, so waiting code does not hang when
				// there is no team game or no zone data.
				bCompleteCreateControllerPool = true;
				yield break;
			}

			BattleZoneInfosCount = BattleZoneInfos.Count;

			int MaxGamePawnCount = 0;
			bool bHasBossInThisBattlezone = false;
			int MaxSummonPawnCount = 0;
			int MaxTurretPawnCount = 0;
			int MaxTreasureBoxCount = 0;

			for (int i = 0; i < BattleZoneInfosCount; i++)
			{
				int GamePawnCount = 0, SummonPawnCount = 0, TurretPawnCount = 0, TreasureBoxCount = 0;
				int GamePawnsCount = (null != BattleZoneInfos[i].GamePawns) ? BattleZoneInfos[i].GamePawns.Count : 0;
				for (int j = 0; j < GamePawnsCount; j++)
				{
					HHGamePawnActor pawn = BattleZoneInfos[i].GamePawns[j];
					// Accumulated with |=, so a zone is marked as having a boss when any of its
					// pawns is a zone boss; nothing here clears it.
					BattleZoneInfos[i].bHasZoneBoss |= pawn.bZoneBoss;

					// Squad pawns are counted as summons and turrets separately; any other
					// PawnType falls into the ordinary game pawn count.
					if (pawn.PawnType == (int)HHGamePawnActor.EPawnType.EPawnType_Squad)
						SummonPawnCount++;
					else if (pawn.PawnType == (int)HHGamePawnActor.EPawnType.EPawnType_Turret)
						TurretPawnCount++;
					else
						GamePawnCount++;

					// The pawn GUID doubles as the PlayerID; StartBattleZone, SpawnMinions and
					// SpawnPawn later find this record again with FindInactivePRI and the same
					// GUID.
					HHPlayerReplicationInfo PlayerReplicationInfo = CreatePlayerReplicationInfo(pawn.GUID, pawn);
					if(null != PlayerReplicationInfo)
                    {
						NxPlayerReplicationInfo.AddInactivePRI(PlayerReplicationInfo);
						// Read after CreatePlayerReplicationInfo, which turns a non-boss pawn with
						// trapped pawns into TreasureBoxType.Pawn, so such holders are counted
						// too.
						if (PlayerReplicationInfo.HasTreasureBoxType != TreasureBoxType.None)
							TreasureBoxCount++;
					}

					yield return null;
				}
				// Per-zone maxima: zones with 5 and 8 ordinary pawns give MaxGamePawnCount 8, not
				// 13.
				MaxGamePawnCount = Mathf.Max(MaxGamePawnCount, GamePawnCount);
				MaxSummonPawnCount = Mathf.Max(MaxSummonPawnCount, SummonPawnCount);
				MaxTurretPawnCount = Mathf.Max(MaxTurretPawnCount, TurretPawnCount);
				MaxTreasureBoxCount = Mathf.Max(MaxTreasureBoxCount, TreasureBoxCount);
				bHasBossInThisBattlezone |= BattleZoneInfos[i].bHasZoneBoss;
			}

			// The treasure box pool is built only when some zone drops boxes, with capacity equal
			// to the largest per-zone box count.
			if(MaxTreasureBoxCount > 0)
            {
				HHGameHUDAssetManager hudAssetLoader = NxMonoSingleton<HHGameHUDAssetManager>.instance;
				GameObject goPrefab = hudAssetLoader.asset("GameHUD.TeamHUD.TreasureBoxPrefab");
				if (goPrefab != null)
					DroppedTreasureBoxPools = new NxObjectPool<HHDroppedTreasureBoxHelper>(goPrefab, MaxTreasureBoxCount);
				else
				{
					// When the prefab is not yet in memory, a load is requested and
					// IsLoadCompleted is polled once per frame; if the asset is still missing
					// afterwards the pool stays null.
					hudAssetLoader.LoadGameHudAssetStartup("GameHUD.TeamHUD.TreasureBoxPrefab");

					while (!hudAssetLoader.IsLoadCompleted)
						yield return null;

					goPrefab = hudAssetLoader.asset("GameHUD.TeamHUD.TreasureBoxPrefab");
					if (goPrefab != null)
						DroppedTreasureBoxPools = new NxObjectPool<HHDroppedTreasureBoxHelper>(goPrefab, MaxTreasureBoxCount);
				}
				yield return null;
			}

			// Regular controller count is 3 plus the largest per-zone ordinary and squad counts,
			// e.g. 8 + 4 gives 15; the turret count is passed separately and the boss class only
			// when some zone has a boss, null otherwise.
			IEnumerator _enumerator = NxSingleton<HHAIControllerPool>.instance.CreatePoolCoroutine(
				gameInfo.AIControllerClass, 3 + MaxGamePawnCount + MaxSummonPawnCount, MaxTurretPawnCount, 
				(bHasBossInThisBattlezone) ? gameInfo.AIBossControllerClass : null
			);
			// The nested coroutine is stepped here one frame at a time instead of started on its
			// own, so the completion flag below is set only after the controller pool is finished.
			while (_enumerator.MoveNext())
				yield return null;

			bCompleteCreateControllerPool = true;
		}
		/// <summary>
		/// Reuses the record already registered for this ID, resetting its family info, or creates
		/// a new ScriptableObject instance, then copies the pawn's stats onto it; it also moves the
		/// treasure-box data off the pawn.
		/// </summary>
		HHPlayerReplicationInfo CreatePlayerReplicationInfo(long PlayerID, HHGamePawnActor pawn)
		{
			HHArchetypeDataManager archetypeDataMgr = NxSingleton<HHArchetypeDataManager>.instance;
			HHTeamGame gameInfo = NxWorldInfo.instance.GameInfo as HHTeamGame;
			HHPlayerReplicationInfo PlayerReplicationInfo = NxPlayerReplicationInfo.FindPRI(PlayerID) as HHPlayerReplicationInfo;
			if (null == PlayerReplicationInfo)
			{
				PlayerReplicationInfo = ScriptableObject.CreateInstance<HHPlayerReplicationInfo>();
				if (null != PlayerReplicationInfo)
					PlayerReplicationInfo.PlayerID = PlayerID;
			}
			else
				PlayerReplicationInfo.ResetFamilyInfo();

			if (null != PlayerReplicationInfo)
			{
				PlayerReplicationInfo.IsBoss = pawn.bZoneBoss;
				PlayerReplicationInfo.CID = pawn.CID;
				PlayerReplicationInfo.PlayerLevel = pawn.PlayerLevel;
				PlayerReplicationInfo.HealthPoint = pawn.HP;
				PlayerReplicationInfo.Health = pawn.HP;
				PlayerReplicationInfo.HealthMax = pawn.HP;
				PlayerReplicationInfo.AttackPower = pawn.ATK;
				PlayerReplicationInfo.PhysicsDefensePower = pawn.PDEF;
				PlayerReplicationInfo.MagicDefensePower = pawn.MDEF;

				// Map data stores immunity rates as percentages, turned into fractions here: 25
				// becomes 0.25.
				PlayerReplicationInfo.DefaultImmuneKnockdownRate = pawn.ImmuneKnockdownRate * 0.01f;
				PlayerReplicationInfo.DefaultImmuneKnockbackRate = pawn.ImmuneKnockbackRate * 0.01f;
				PlayerReplicationInfo.DefaultImmuneStunRate = pawn.ImmuneStunRate * 0.01f;
				PlayerReplicationInfo.DefaultImmunePowerdownRate = pawn.ImmunePowerdownRate * 0.01f;

				PlayerReplicationInfo.HasTreasureBoxType = (TreasureBoxType)pawn.HasTreasureBoxType;
				PlayerReplicationInfo.TreasureBoxUID = pawn.TreasureBoxUID;
				PlayerReplicationInfo.TrappedPawnGUID = pawn.TrappedPawnGUID;
				// A pawn holding trapped pawns becomes a Pawn-type treasure holder, except a zone
				// boss, whose trapped list is dropped from both the record and the map data.
				if (null != PlayerReplicationInfo.TrappedPawnGUID && PlayerReplicationInfo.TrappedPawnGUID.Count > 0)
				{
					if (pawn.bZoneBoss)
					{
						PlayerReplicationInfo.TrappedPawnGUID = null;
						pawn.TrappedPawnGUID = null;
					}
					else
						PlayerReplicationInfo.HasTreasureBoxType = TreasureBoxType.Pawn;
				}
				// The treasure-box fields are cleared on the map data after being copied, so any
				// later read of this pawn's data sees 0 for both.
				pawn.TreasureBoxUID = 0;
				pawn.HasTreasureBoxType = 0;

				PlayerReplicationInfo.OptionObject = pawn.OptionObject;

				// Teams are created here during pool building; StartBattleZone, SpawnMinions and
				// SpawnPawn only look them up with GetTeam.
				HHTeamInfo teamInfo = gameInfo.CreateTeam(pawn.TeamNumber) as HHTeamInfo;
				if (null != teamInfo)
					PlayerReplicationInfo.SetTeam(teamInfo);

				// Name and secondary stats come from the character archetype; with no archetype
				// for the CID these fields keep their defaults on a new record or their old values
				// on a reused one.
				HHCharacterInfoArchetype ci = archetypeDataMgr.GetCharacterInfoArchetype(pawn.CID);
				if (null != ci)
				{
					PlayerReplicationInfo.PlayerName = ci.Name;
					PlayerReplicationInfo.CriticalChanceRate = ci.CRI;
					PlayerReplicationInfo.CriticalDamageMultiplier = ci.CDMG;
					PlayerReplicationInfo.EvasionRate = ci.AGI;
					PlayerReplicationInfo.MovementSpeed = ci.MSPD;
				}
			}
			return PlayerReplicationInfo;
		}

		/// <summary>
		/// Load Game Pawns Resources, and push to downing queue
		///		First, downloads resources about zone prefabs.
		///		Second, downloads resources about controller.
		///		Third, downloads resources about playMakers, area infos.
		///		Fourth, downloads resources about ambient music.
		/// </summary>
		public void GatherPreloadResources(ref List<string> outPreloadPackages, ref List<string> outPreloadSoundPackages, ref List<HHFamilyInfo> outPreloadFamilyInfos)
		{
			// Zone informations
			for (int i = 0; i < BattleZoneInfosCount; i++)
			{
				// Zone prefab
				if (!string.IsNullOrEmpty(BattleZoneInfos[i].ZonePrefabName))
				{
					// A prefab already cached with a non-null asset is not requested again; a
					// missing or null cache entry is.
					if (!loadedZonePrefabAssets.ContainsKey(BattleZoneInfos[i].ZonePrefabName) ||
						null == loadedZonePrefabAssets[BattleZoneInfos[i].ZonePrefabName]
						)
					{
						// AddUnique keeps the output lists free of repeats when several zones
						// share a prefab or package.
						outPreloadPackages.AddUnique(BattleZoneInfos[i].ZonePrefabName);
					}
				}

				// Controller, Magic, Minion
				int gamePawnsCount = (null != BattleZoneInfos[i] && null != BattleZoneInfos[i].GamePawns) ? BattleZoneInfos[i].GamePawns.Count : 0;
				for (int j = 0; j < gamePawnsCount; j++)
				{
					// Each pawn's own CID contributes its packages, sound packages and family
					// infos.
					HHGame.GatherGamePawnResources(BattleZoneInfos[i].GamePawns[j].CID, ref outPreloadPackages, ref outPreloadSoundPackages, ref outPreloadFamilyInfos);

					// Metamorphosis
					if (!string.IsNullOrEmpty(BattleZoneInfos[i].GamePawns[j].OptionObject))
					{
						// Reads MetamorphosisCID1 up to MetamorphosisCID9 from the pawn's option
						// string and stops at the first value of 0, so a missing CID2 hides CID3
						// and later ones.
						for (int CIDIndex = 1; CIDIndex < 10; CIDIndex++)
						{
							int CID = NxGameInfo.GetIntOption(BattleZoneInfos[i].GamePawns[j].OptionObject, string.Format("MetamorphosisCID{0}", CIDIndex), 0);
							if (CID == 0)
								break;
							
							HHGame.GatherGamePawnResources(CID,	ref outPreloadPackages, ref outPreloadSoundPackages, ref outPreloadFamilyInfos);
						}
					}
				}

				// playMakers
				if(BattleZoneInfos[i].playMakerObjects != null)
				{
					for (int j = 0, n = BattleZoneInfos[i].playMakerObjects.Count; j < n; j++)
					{
						if(!string.IsNullOrEmpty(BattleZoneInfos[i].playMakerObjects[j]))
						{
							outPreloadPackages.AddUnique(BattleZoneInfos[i].playMakerObjects[j]);
						}
					}
				}
				// AreaInfo
				if(BattleZoneInfos[i].AreaInfo != null)
				{
					for (int j = 0, n = BattleZoneInfos[i].AreaInfo.Count; j < n; j++)
					{
						if(!string.IsNullOrEmpty(BattleZoneInfos[i].AreaInfo[j].AreaInfoPrefabPackage))
						{
							outPreloadPackages.AddUnique(BattleZoneInfos[i].AreaInfo[j].AreaInfoPrefabPackage);
						}
					}
				}

				// AmbientSound
				if (Singleton<HHPlayerSetting>.instance.VolumeSFX > 0.0f && !string.IsNullOrEmpty(BattleZoneInfos[i].AmbientSoundPackge))
				{
					// Ambient sound is gathered only while SFX volume is above zero, the same
					// check GenerateLevel and StartBattleZone apply before playing it.
					outPreloadSoundPackages.AddUnique(BattleZoneInfos[i].AmbientSoundPackge);
				}
			}
		}

		/// <summary>
		/// Set false at the start and true at the end of CreateBattleZone.
		/// </summary>
		public bool bCompleteCreateBattleZone { get; set; }
		/// <summary>
		/// Instantiates every zone up front, side by side along x, together with its playmaker
		/// objects and area info prefabs; assets are fetched from the loader by name, so the
		/// packages gathered by GatherPreloadResources are expected to be loaded first.
		/// </summary>
		IEnumerator CreateBattleZone()
		{
			bCompleteCreateBattleZone = false;

			NxAssetLoader AssetLoader = NxSingleton<NxAssetLoader>.instance;

			for (int i = 0; i < BattleZoneInfosCount; i++)
			{
				if (string.IsNullOrEmpty(BattleZoneInfos[i].ZonePrefabName))
					continue;

				GameObject ZonePrefab = null;
				// First use of a prefab name fetches the asset, caches it (even a null result) and
				// changes its package flag; later uses of the same name read the cache.
				if (loadedZonePrefabAssets.ContainsKey(BattleZoneInfos[i].ZonePrefabName))
					ZonePrefab = loadedZonePrefabAssets[BattleZoneInfos[i].ZonePrefabName];
				else
				{
					ZonePrefab = AssetLoader.asset<GameObject>(BattleZoneInfos[i].ZonePrefabName);
					loadedZonePrefabAssets.Add(BattleZoneInfos[i].ZonePrefabName, ZonePrefab);
					AssetLoader.ChangeAssetPackageFlag(BattleZoneInfos[i].ZonePrefabName, EAssetPackageFlag.NotComeFromBundle);
				}

				if (null != ZonePrefab)
				{
					// Zone i is offset by i * ZoneSpaceMultiplier * MakePixelPerfectUnit on x, so
					// zone 0 sits at the origin and zone 1 one spacing to the right.
					GameObject go = GameObject.Instantiate(
						ZonePrefab,
						Vector3.right * (i * ZoneSpaceMultiplier * HHGame.MakePixelPerfectUnit),
						Quaternion.identity
					) as GameObject;
					if (null != go)
					{
						// The instance's HHLevelZoneCreator is written back into the zone info,
						// which is where CurrentBattleZoneCreator, Reset and the zone helpers find
						// it.
						BattleZoneInfos[i].ZonePrefab = go.GetComponent<HHLevelZoneCreator>();
						BattleZoneInfos[i].ZonePrefab.name = BattleZoneInfos[i].ZonePrefabName;
					}
				}

				// One frame per zone after its instance is made.
				yield return null;

				if (null != BattleZoneInfos[i].playMakerObjects)
				{
					int playMakerObjectsCount = BattleZoneInfos[i].playMakerObjects.Count;
					for (int j = 0; j < playMakerObjectsCount; j++)
					{
						if(!string.IsNullOrEmpty(BattleZoneInfos[i].playMakerObjects[j]))
						{
							GameObject playMakerPrefab = AssetLoader.asset<GameObject>(BattleZoneInfos[i].playMakerObjects[j]);
							if (null != playMakerPrefab)
							{
								GameObject go = GameObject.Instantiate(playMakerPrefab) as GameObject;
								// Playmaker objects are created inactive; StartBattleZone
								// activates those of the current zone and EndBattleZone
								// deactivates them.
								go.SetActive(false);
								BattleZoneInfos[i].playMakers.Add(go);
							}
						}
					}
				}

				if(BattleZoneInfos[i].AreaInfo != null)
				{
					int AreaInfoCount = BattleZoneInfos[i].AreaInfo.Count;
					for (int j = 0; j < AreaInfoCount; j++)
					{
						if(!string.IsNullOrEmpty(BattleZoneInfos[i].AreaInfo[j].AreaInfoPrefabPackage))
						{
							GameObject zoneActorPrefab = AssetLoader.asset<GameObject>(BattleZoneInfos[i].AreaInfo[j].AreaInfoPrefabPackage);
							if(zoneActorPrefab != null)
							{
								GameObject go = GameObject.Instantiate(
									zoneActorPrefab,
									BattleZoneInfos[i].AreaInfo[j].SpawnLocation(),
									Quaternion.identity
								) as GameObject;
								// The prefab's own scale is multiplied per axis by the area's
								// Scale2D, with z untouched: prefab scale (1,1,1) and Scale2D
								// (2,0.5) give (2,0.5,1).
								var scale2D = go.transform.localScale;
								scale2D.x *= BattleZoneInfos[i].AreaInfo[j].Scale2D.x;
								scale2D.y *= BattleZoneInfos[i].AreaInfo[j].Scale2D.y;
								go.transform.localScale = scale2D;
								// Stores the area component back on the area info so later code
								// can reach the instance.
								BattleZoneInfos[i].AreaInfo[j].AreaInfoPrefab = go.GetComponent<HHAreaInfoBase>();
							}
						}
					}
				}
			}

			bCompleteCreateBattleZone = true;
		}

		public bool bCompleteGenerateLevel { get; private set; }
		/// <summary>
		/// Order matters: indexes are reset to zone 0 and wave 0, zones are instantiated, the
		/// pre-start hook fires for zone 0, the nav collider is enabled, ambient sound starts, and
		/// only then are the controller pools built.
		/// </summary>
		public IEnumerator GenerateLevel()
		{
			bCompleteGenerateLevel = false;

			CurrentBattleZoneInfoIndex = 0;
			CurrentWaveIndex = 0;

			IEnumerator _enumerator = CreateBattleZone();
			// Nested coroutines are drained inline, one step per frame, so each stage finishes
			// before the next begins.
			while (_enumerator.MoveNext())
				yield return null;

			if (null != OnPreStartBattleZone)
				OnPreStartBattleZone(CurrentBattleZoneCreator);

			if (null != polyNav)
				polyNav.masterCollider.enabled = true;

			// Plays the first zone's ambient sound only when SFX volume is above zero and the zone
			// names a package.
			if (Singleton<HHPlayerSetting>.instance.VolumeSFX > 0.0f && null != CurrentBattleZoneInfo && !string.IsNullOrEmpty(CurrentBattleZoneInfo.AmbientSoundPackge))
			{
				NxSingleton<HHZoneAmbientSoundPlayer>.instance.Play(CurrentBattleZoneInfo.AmbientSoundPackge);
				yield return null;
			}

			// Cleared here as well as inside CreateControllerPool, so the flag reads not-done from
			// this point on.
			bCompleteCreateControllerPool = false;
			_enumerator = CreateControllerPool();
			while (_enumerator.MoveNext())
				yield return null;

			bCompleteGenerateLevel = true;
		}

		public bool bCompleteStartBattleZone { get; set; }
		/// <summary>
		/// Prepares the current zone for play: builds its navigation, moves the nav map to the
		/// zone's offset, activates playmakers, spawns ordinary, boss and turret pawns from their
		/// inactive records, rebuilds WaveGoalScore, activates leading delayed waves and finally
		/// raises the post-start hook.
		/// </summary>
		public IEnumerator StartBattleZone()
		{
			if (null != OnPreStartBattleZone)
				OnPreStartBattleZone(CurrentBattleZoneCreator);

			// Each zone starts again from its first wave.
			CurrentWaveIndex = 0;

			if (null != CurrentBattleZoneCreator)
				CurrentBattleZoneCreator.GenereatePolyNav2D();

			yield return null;

			//! Making Stage Pos
			var offsetPos = Vector3.right * (CurrentBattleZoneInfoIndex * ZoneSpaceMultiplier * HHGame.MakePixelPerfectUnit);
			offsetPos.y = offsetPos.z;

			if (null != polyNav)
			{
				polyNav.transform.position = offsetPos;
				polyNav.GenerateMap();
			}

			if (null != CurrentBattleZoneInfo && null != CurrentBattleZoneInfo.playMakers)
			{
				for (int i = 0, n = CurrentBattleZoneInfo.playMakers.Count; i < n; i++)
				{
					// One frame is yielded before each activation, so playmakers come up one per
					// frame.
					yield return null;
					CurrentBattleZoneInfo.playMakers[i].SetActive(true);
				}
			}

			if (Singleton<HHPlayerSetting>.instance.VolumeSFX > 0.0f && null != CurrentBattleZoneInfo && !string.IsNullOrEmpty(CurrentBattleZoneInfo.AmbientSoundPackge))
			{
				NxSingleton<HHZoneAmbientSoundPlayer>.instance.Play(CurrentBattleZoneInfo.AmbientSoundPackge);
			}

			HHTeamGame gameInfo = NxWorldInfo.instance.GameInfo as HHTeamGame;
			// A non-team game stops here after the scene setup: no pawns spawn, WaveGoalScore
			// keeps its previous value and the post-start hook is not raised.
			if (null == gameInfo)
			{
				bCompleteStartBattleZone = true;
				yield break;
			}

			HHArchetypeDataManager archetypeDataMgr = NxSingleton<HHArchetypeDataManager>.instance;

			// The goal is rebuilt from zero for this zone.
			WaveGoalScore = 0;
			int GamePawnsCount = (null != CurrentBattleZoneInfo && null != CurrentBattleZoneInfo.GamePawns) ? CurrentBattleZoneInfo.GamePawns.Count : 0;
			for (int i = 0; i < GamePawnsCount; i++)
			{
				HHGamePawnActor pawn = CurrentBattleZoneInfo.GamePawns[i];

				// Only default, boss and turret pawns spawn here; squad pawns wait for
				// SummonMinions and wave pawns for the AI spawner.
				if (
					pawn.PawnType == (int)HHGamePawnActor.EPawnType.EPawnType_Default ||
					pawn.PawnType == (int)HHGamePawnActor.EPawnType.EPawnType_Boss ||
					pawn.PawnType == (int)HHGamePawnActor.EPawnType.EPawnType_Turret
				)
				{
					HHPlayerReplicationInfo PlayerReplicationInfo = NxPlayerReplicationInfo.FindInactivePRI(pawn.GUID) as HHPlayerReplicationInfo;
					// Pawns without an inactive record, such as ones never prepared by
					// CreateControllerPool, are skipped.
					if (null != PlayerReplicationInfo)
					{
						PlayerReplicationInfo.IsBoss = pawn.bZoneBoss;
						PlayerReplicationInfo.PawnAppearanceType = (HHGamePawnActor.EPawnAppearanceType)pawn.PawnAppearanceType;
						PlayerReplicationInfo.PawnType = (HHGamePawnActor.EPawnType)pawn.PawnType;
						PlayerReplicationInfo.CID = pawn.CID;
						PlayerReplicationInfo.PlayerLevel = pawn.PlayerLevel;
						PlayerReplicationInfo.HealthPoint = pawn.HP;
						PlayerReplicationInfo.Health = pawn.HP;
						PlayerReplicationInfo.HealthMax = pawn.HP;
						PlayerReplicationInfo.AttackPower = pawn.ATK;
						PlayerReplicationInfo.PhysicsDefensePower = pawn.PDEF;
						PlayerReplicationInfo.MagicDefensePower = pawn.MDEF;

						PlayerReplicationInfo.DefaultImmuneKnockdownRate = pawn.ImmuneKnockdownRate * 0.01f;
						PlayerReplicationInfo.DefaultImmuneKnockbackRate = pawn.ImmuneKnockbackRate * 0.01f;
						PlayerReplicationInfo.DefaultImmuneStunRate = pawn.ImmuneStunRate * 0.01f;
						PlayerReplicationInfo.DefaultImmunePowerdownRate = pawn.ImmunePowerdownRate * 0.01f;

						if (null != pawn.TrappedPawnGUID && pawn.TrappedPawnGUID.Count > 0)
						{
							// Each trapped pawn adds one to the goal: a holder with 3 trapped
							// GUIDs adds 3.
							WaveGoalScore += pawn.TrappedPawnGUID.Count;

							PlayerReplicationInfo.HasTreasureBoxType = TreasureBoxType.Pawn;
						}

						HHTeamInfo teamInfo = gameInfo.GetTeam(pawn.TeamNumber) as HHTeamInfo;
						if (null != teamInfo)
							PlayerReplicationInfo.SetTeam(teamInfo);

						HHCharacterInfoArchetype ci = archetypeDataMgr.GetCharacterInfoArchetype(pawn.CID);
						if (null != ci)
						{
							PlayerReplicationInfo.PlayerName = ci.Name;
							PlayerReplicationInfo.CriticalChanceRate = ci.CRI;
							PlayerReplicationInfo.CriticalDamageMultiplier = ci.CDMG;
							PlayerReplicationInfo.EvasionRate = ci.AGI;
							PlayerReplicationInfo.MovementSpeed = ci.MSPD;
						}

						HHAIController AIController = null;
						HHAIPawn Pawn = null;
						// Map positions are relative to the zone, so the zone offset is added.
						Vector3 SpawnLocation = pawn.SpawnLocation() + offsetPos;
						if (PlayerReplicationInfo.PawnType != HHGamePawnActor.EPawnType.EPawnType_Destructible)
						{
							// A zone boss takes the pool's single boss controller, a turret takes
							// a turret controller, and any other pawn a regular controller.
							if (pawn.bZoneBoss)
								AIController = NxSingleton<HHAIControllerPool>.instance.BossController;
							else if (PlayerReplicationInfo.PawnType == HHGamePawnActor.EPawnType.EPawnType_Turret)
								AIController = NxSingleton<HHAIControllerPool>.instance.GetAITurretController();
							else
								AIController = NxSingleton<HHAIControllerPool>.instance.GetAIController();

							if (null == AIController)
								continue;

							PlayerReplicationInfo.SetOwner(AIController);
							// RestartPlayer spawns and possesses the pawn at the computed
							// location; the pawn is then read back from the controller.
							gameInfo.RestartPlayer(AIController, SpawnLocation, Quaternion.identity, NetworkViewID.unassigned);
							Pawn = AIController.Pawn as HHAIPawn;
						}
						else
							Pawn = NxGamePawn.SpawnDefaultPawnFor(typeof(HHDestructiblePawn), PlayerReplicationInfo, SpawnLocation, Quaternion.identity) as HHAIPawn;

						if (null == Pawn)
						{
							// On a failed spawn the controller goes back to the pool and the
							// record is registered inactive again.
							NxSingleton<HHAIControllerPool>.instance.ReleaseAIController(AIController);
							NxPlayerReplicationInfo.AddInactivePRI(PlayerReplicationInfo);
							continue;
						}

						// x takes Scale2D.x with its sign, while y uses the absolute value of
						// Scale2D.y: pawn scale (1,1,1) with Scale2D (-1,-2) becomes (-1,2,1),
						// stored both as current and original scale.
						Vector3 Scale3D = Pawn.Scale3D;
						Scale3D.x *= pawn.Scale2D.x;
						Scale3D.y *= Mathf.Abs(pawn.Scale2D.y);
						Pawn.originScale3D = Scale3D;
						Pawn.Scale3D = Scale3D;
						Pawn.LastStartTime = Time.time;

						// Default pawns and turrets add to the goal; boss pawns are not counted
						// here.
						if(PlayerReplicationInfo.PawnType == HHGamePawnActor.EPawnType.EPawnType_Default || PlayerReplicationInfo.PawnType == HHGamePawnActor.EPawnType.EPawnType_Turret)
							WaveGoalScore++;
						NxPlayerReplicationInfo.AddActivePRI(PlayerReplicationInfo);

						// One frame per spawned pawn.
						yield return null;
					}
				}
			}

			// Any waves at the head of the list with WaveMethod 1 are activated right away and
			// their pawns added to the goal.
			ActivateDelayedSpawner();

			// The completion flag is set before the post-start hook runs.
			bCompleteStartBattleZone = true;

			if (null != OnPostStartBattleZone)
				OnPostStartBattleZone(CurrentBattleZoneCreator);
		}

		/// <summary>
		/// Deactivates the zone's playmakers one per frame, moves each of the zone's pawns that
		/// still has an active record back to the inactive set, and then advances to the next zone.
		/// </summary>
		public IEnumerator EndBattleZone()
		{
			if (null != CurrentBattleZoneInfo && null != CurrentBattleZoneInfo.playMakers)
			{
				for (int i = 0, n = CurrentBattleZoneInfo.playMakers.Count; i < n; i++)
				{
					yield return null;
					CurrentBattleZoneInfo.playMakers[i].SetActive(false);
				}
			}

			int GamePawnsCount = CurrentBattleZoneInfo.GamePawns.Count;
			for (int i = 0; i < GamePawnsCount; i++)
			{
				HHPlayerReplicationInfo PlayerReplicationInfo =
					NxPlayerReplicationInfo.FindActivePRI(CurrentBattleZoneInfo.GamePawns[i].GUID) as HHPlayerReplicationInfo;
				if (null != PlayerReplicationInfo)
					NxPlayerReplicationInfo.AddInactivePRI(PlayerReplicationInfo);
			}

			// After the last zone this makes the index equal to the count, so CheckLastZone
			// becomes true and CurrentBattleZoneInfo returns null.
			CurrentBattleZoneInfoIndex++;
			yield return null;
		}
		#endregion

		#region Battle Zone

		/// <summary>
		/// Cached zone count set by LoadLevel and CreateControllerPool and zeroed by Reset; every
		/// zone loop here is bounded by it.
		/// </summary>
		public int BattleZoneInfosCount { get; private set; }

		/// <summary>
		/// Return true if the current battle zone is the last.
		/// </summary>
		public bool CheckLastZone()
		{
			// True only once EndBattleZone has moved past the final zone, not while it is being
			// played: with 3 zones the index must reach 3.
			return (null != BattleZoneInfos && CurrentBattleZoneInfoIndex == BattleZoneInfosCount);
		}
		/// <summary>
		/// Return true if the current battle zone has boss.
		/// </summary>
		public bool HasZoneBoss()
		{
			if (null != CurrentBattleZoneInfo)
				return CurrentBattleZoneInfo.bHasZoneBoss;
			return false;
		}
		/// <summary>
		/// Return true if the next battle zone has boss.
		/// </summary>
		public bool NextZoneHasBoss()
		{
			if (null != NextBattleZoneInfo)
				return NextBattleZoneInfo.bHasZoneBoss;
			return false;
		}
		/// <summary>
		/// A pawn controlled by a controller was killed. Try to spawn a new pawn 
		/// and possibly the next wave. If the wave is complete and there are no 
		/// more additional waves then this is the end of the battle zone.
		/// </summary>
		/// <param name="Killer">The killer, zero if there was no killer.</param>
		/// <param name="KilledPlayer">Controller that control killed pawn.</param>
		/// <param name="KilledPawn">Live pawn if controller is player, or Pawn if controller is not player (AI).</param>
		public void Killed(HHTeamGame GameInfo, NxController Killer, NxController KilledPlayer, NxGamePawn KilledPawn)
		{
			// Deaths of summoned AI, of player-controlled pawns and with a null killed controller
			// do not lower the goal.
			bool bIsSummoned = false;
			if (KilledPlayer as HHAIController)
			{
				if ((KilledPlayer as HHAIController).isSummonedController)
					bIsSummoned = true;
			}

			if (!bIsSummoned && null != KilledPlayer && !KilledPlayer.bIsPlayer)
				WaveGoalScore--;

			// The goal is clamped at zero; if a wave remains the goal is set to its pawn count and
			// the wave is spawned, otherwise the BattlezoneEnd state is pushed only when a next
			// zone exists, so the last zone ends elsewhere.
			if (WaveGoalScore <= 0)
			{
				WaveGoalScore = 0;

				if (HasNextWave())
				{
					// Set here and again in SpawnWave to the same wave's pawn count, so further
					// kills during the wave's first frame do not end it early.
					WaveGoalScore = CurrentBattleZoneInfo.WaveGamePawns[CurrentWaveIndex].GamePawnGUID.Count;

					if (null != WorkerCoroutinePools)
						WorkerCoroutinePools.AddJob(SpawnWave());
					else
						StartCoroutine(SpawnWave());
				}
				else
				{
					if (null != NextBattleZoneInfo)
						GameInfo.PushStateExt(HHGameStateMachine.EHHGameState.BattlezoneEnd);
				}
			}
		}

		bool HasNextWave()
		{
			// True while CurrentWaveIndex still points inside the zone's wave list; false when the
			// zone has no waves.
			if (null == CurrentBattleZoneInfo ||
				null == CurrentBattleZoneInfo.WaveGamePawns ||
				CurrentBattleZoneInfo.WaveGamePawns.Count <= CurrentWaveIndex
				)
				return false;

			return true;
		}
		bool NextWaveIsDelayedSpawner()
		{
			if (!HasNextWave())
				return false;

			WaveGameActor WaveGamePawns = CurrentBattleZoneInfo.WaveGamePawns[CurrentWaveIndex];
			// A wave with WaveMethod 1 is the kind ActivateDelayedSpawner activates at once rather
			// than waiting for kills.
			if (WaveGamePawns.WaveMethod == 1)
				return true;

			return false;
		}
		void ActivateDelayedSpawner()
		{
			// Activates consecutive WaveMethod 1 waves from the current index; the index advances
			// even when ActivateActor returns false, and the goal grows only on success. Methods
			// [1,1,0] at index 0 activate waves 0 and 1 and stop with the index at 2.
			while (NextWaveIsDelayedSpawner())
			{
				WaveGameActor WaveGamePawns = CurrentBattleZoneInfo.WaveGamePawns[CurrentWaveIndex];

				if (ActorFactoryAIActor.ActivateActor(CurrentBattleZoneInfo, WaveGamePawns))
					WaveGoalScore += WaveGamePawns.GamePawnGUID.Count;

				CurrentWaveIndex++;
			}
		}

		public HHGamePawnActor GetGamePawn(long pawnGUID)
		{
			// A GUID of 0 is treated as no pawn.
			if (pawnGUID == 0 || null == CurrentBattleZoneInfo)
				return null;

			HHGamePawnActor gamePawn = CurrentBattleZoneInfo.FindGamePawn(pawnGUID);
			return gamePawn;
		}

		#endregion

		#region Wave

		public bool bDoingSpawnWave { get; private set; }
		/// <summary>
		/// Waits one frame, announces the wave as a 1-based number over the total (index 0 of 3
		/// waves shows 1 of 3), resets the goal to the wave's pawn count, then activates it and any
		/// WaveMethod 1 waves that follow.
		/// </summary>
		IEnumerator SpawnWave()
		{
			// Stays true for the whole run, including the first waiting frame.
			bDoingSpawnWave = true;
			yield return null;

			HHTeamGame gameInfo = NxWorldInfo.instance.GameInfo as HHTeamGame;
			if(null == gameInfo)
			{
				bDoingSpawnWave = false;
				yield break;
			}

			gameInfo.BroadcastWaveMessage(CurrentWaveIndex + 1, CurrentBattleZoneInfo.WaveGamePawns.Count);

			WaveGameActor WaveGamePawns = CurrentBattleZoneInfo.WaveGamePawns[CurrentWaveIndex];
			WaveGoalScore = WaveGamePawns.GamePawnGUID.Count;

			// Only a wave of another method is activated and advanced past here.
			if (WaveGamePawns.WaveMethod != 1)
			{
				ActorFactoryAIActor.ActivateActor(CurrentBattleZoneInfo, WaveGamePawns);
				CurrentWaveIndex++;

				ActivateDelayedSpawner();
			}

			bDoingSpawnWave = false;
		}
		#endregion

		#region Minions
		/// <summary>
		/// Spawn all summoned minions that indicated by GuardianKnight
		/// </summary>
		public void SummonMinions(HHAIBossController AIBossOwner, HHAIBossPawn OwnerPawn)
		{
			// Ignored for a null boss or pawn, for a boss outside the world, or while a summon is
			// still in progress, so only one summon runs at a time.
			if (null == AIBossOwner || null == OwnerPawn || AIBossOwner.AtOutsideOfWorld() || bSummonMinions)
				return;

			bSummonMinions = true;

			// Marks the AI controller pool as not complete before the summon begins.
			NxSingleton<HHAIControllerPool>.instance.bCompleteCreatePoolCoroutine = false;

			if (null != WorkerCoroutinePools)
				WorkerCoroutinePools.AddJob(SpawnMinions(AIBossOwner, OwnerPawn));
			else
				StartCoroutine(SpawnMinions(AIBossOwner, OwnerPawn));
		}
		bool bSummonMinions = false;
		/// <summary>
		/// Spawns every squad pawn of the current zone around the boss, each one searched for
		/// starting from where the previous one landed, so the group spreads outward from the boss
		/// position.
		/// </summary>
		IEnumerator SpawnMinions(HHAIBossController AIBossOwner, HHAIBossPawn OwnerPawn)
		{
			HHTeamGame gameInfo = NxWorldInfo.instance.GameInfo as HHTeamGame;
			if (null == gameInfo)
			{
				bSummonMinions = false;
				yield break;
			}

			HHArchetypeDataManager archetypeDataMgr = NxSingleton<HHArchetypeDataManager>.instance;

			Vector3 StartSpot = OwnerPawn.Location;

			// Search offset of 50 pixel-perfect units on x and the team game's overlap depth on y
			// and z.
			Vector3 overlapDepthOffset = new Vector3(50 * HHGame.MakePixelPerfectUnit, HHTeamGame.overlapDepth, HHTeamGame.overlapDepth);
			int GamePawnsCount = (null != CurrentBattleZoneInfo && null != CurrentBattleZoneInfo.GamePawns) ? CurrentBattleZoneInfo.GamePawns.Count : 0;
			for (int i = 0; i < GamePawnsCount; i++)
			{
				HHGamePawnActor pawn = CurrentBattleZoneInfo.GamePawns[i];

				if (pawn.PawnType == (int)HHGamePawnActor.EPawnType.EPawnType_Squad)
				{
					Vector3 SpawnLocation = gameInfo.FindBestSpot(StartSpot, overlapDepthOffset, 25);
					// outOfTheWay is the no-spot-found result; the pawn then spawns at the start
					// spot itself.
					if (SpawnLocation == NxHelper.outOfTheWay)
						SpawnLocation = StartSpot;
					// The next minion's search starts from this pawn's spot.
					StartSpot = SpawnLocation;

					HHPlayerReplicationInfo PlayerReplicationInfo = NxPlayerReplicationInfo.FindInactivePRI(pawn.GUID) as HHPlayerReplicationInfo;
					if (null != PlayerReplicationInfo)
					{
						PlayerReplicationInfo.IsBoss = pawn.bZoneBoss;
						PlayerReplicationInfo.PawnAppearanceType = (HHGamePawnActor.EPawnAppearanceType)pawn.PawnAppearanceType;
						PlayerReplicationInfo.PawnType = (HHGamePawnActor.EPawnType)pawn.PawnType;
						PlayerReplicationInfo.CID = pawn.CID;
						PlayerReplicationInfo.PlayerLevel = pawn.PlayerLevel;
						PlayerReplicationInfo.HealthPoint = pawn.HP;
						PlayerReplicationInfo.Health = pawn.HP;
						PlayerReplicationInfo.HealthMax = pawn.HP;
						PlayerReplicationInfo.AttackPower = pawn.ATK;
						PlayerReplicationInfo.PhysicsDefensePower = pawn.PDEF;
						PlayerReplicationInfo.MagicDefensePower = pawn.MDEF;

						PlayerReplicationInfo.DefaultImmuneKnockdownRate = pawn.ImmuneKnockdownRate * 0.01f;
						PlayerReplicationInfo.DefaultImmuneKnockbackRate = pawn.ImmuneKnockbackRate * 0.01f;
						PlayerReplicationInfo.DefaultImmuneStunRate = pawn.ImmuneStunRate * 0.01f;
						PlayerReplicationInfo.DefaultImmunePowerdownRate = pawn.ImmunePowerdownRate * 0.01f;

						if (null != pawn.TrappedPawnGUID && pawn.TrappedPawnGUID.Count > 0)
						{
							// Trapped pawns on a minion add one each to the goal, as in
							// StartBattleZone.
							WaveGoalScore += pawn.TrappedPawnGUID.Count;

							PlayerReplicationInfo.HasTreasureBoxType = TreasureBoxType.Pawn;
						}

						HHTeamInfo teamInfo = gameInfo.GetTeam(pawn.TeamNumber) as HHTeamInfo;
						if (null != teamInfo)
							PlayerReplicationInfo.SetTeam(teamInfo);

						HHCharacterInfoArchetype ci = archetypeDataMgr.GetCharacterInfoArchetype(pawn.CID);
						if (null != ci)
						{
							PlayerReplicationInfo.PlayerName = ci.Name;
							PlayerReplicationInfo.CriticalChanceRate = ci.CRI;
							PlayerReplicationInfo.CriticalDamageMultiplier = ci.CDMG;
							PlayerReplicationInfo.EvasionRate = ci.AGI;
							PlayerReplicationInfo.MovementSpeed = ci.MSPD;
						}

						// Squad minions always take a regular controller and are linked to the
						// summoning boss as their master.
						HHAIController AIController = NxSingleton<HHAIControllerPool>.instance.GetAIController();
						if (null == AIController)
							continue;
						PlayerReplicationInfo.SetOwner(AIController);
						AIController.MasterController = AIBossOwner;
						gameInfo.RestartPlayer(AIController, SpawnLocation, Quaternion.identity, NetworkViewID.unassigned);
						HHAIPawn Pawn = AIController.Pawn as HHAIPawn;

						if (null == Pawn)
						{
							// A failed spawn unlinks the master before returning the controller
							// and re-registering the record as inactive.
							AIController.MasterController = null;
							NxSingleton<HHAIControllerPool>.instance.ReleaseAIController(AIController);
							NxPlayerReplicationInfo.AddInactivePRI(PlayerReplicationInfo);
							continue;
						}

						Vector3 Scale3D = Pawn.Scale3D;
						Scale3D.x *= pawn.Scale2D.x;
						Scale3D.y *= Mathf.Abs(pawn.Scale2D.y);
						Pawn.originScale3D = Scale3D;
						Pawn.Scale3D = Scale3D;
						// New minions get spawn protection with 2.0 and a zeroed attack counter.
						Pawn.SpawnProtection(2.0f);
						AIController.AttackCounter = 0.0f;
						Pawn.LastStartTime = Time.time;

						// The boss keeps track of its squad through this call.
						AIBossOwner.AddSummonedSquad(Pawn);
						NxPlayerReplicationInfo.AddActivePRI(PlayerReplicationInfo);

						NxEmitterBase emitter = NxSingleton<NxEmitterPool>.instance.GetEmitter("Effects.Common.P_DonutTeleporter");
						if (null != emitter)
						{
							emitter.transform.position = Pawn.Location;
							// Dividing by 1.0 leaves the emitter size multiplier equal to the
							// pawn's collision width.
							emitter.startSizeMultiplier = Pawn.CollisionSize2D.x / 1.0f;
							emitter.SetOwner(Pawn);
							emitter.ActivateSystem();
						}

						yield return null;
					}
				}
			}

			// The guard is cleared only after every squad pawn is handled; Reset also clears it
			// because cancelled coroutines never reach this line.
			bSummonMinions = false;
		}
		#endregion

		#region SummonPawn
		/// <summary>
		/// Spawns one pawn described in the current zone near StartSpot, reusing its inactive
		/// record; returns null when there is no team game, the GUID is unknown, no inactive record
		/// exists, no controller is free or the spawn fails.
		/// </summary>
		public HHGamePawn SpawnPawn(long GamePawnGUID, Vector3 StartSpot)
		{
			HHTeamGame gameInfo = NxWorldInfo.instance.GameInfo as HHTeamGame;
			if (null == gameInfo)
				return null;

			HHArchetypeDataManager archetypeDataMgr = NxSingleton<HHArchetypeDataManager>.instance;

			HHGamePawnActor pawn = GetGamePawn(GamePawnGUID);
			if (pawn == null)
				return null;

			Vector3 overlapDepthOffset = new Vector3(50 * HHGame.MakePixelPerfectUnit, HHTeamGame.overlapDepth, HHTeamGame.overlapDepth);
			Vector3 SpawnLocation = gameInfo.FindBestSpot(StartSpot, overlapDepthOffset, 25);
			if (SpawnLocation == NxHelper.outOfTheWay)
				SpawnLocation = StartSpot;

			HHPlayerReplicationInfo PlayerReplicationInfo = NxPlayerReplicationInfo.FindInactivePRI(pawn.GUID) as HHPlayerReplicationInfo;
			if (null == PlayerReplicationInfo)
				return null;

			PlayerReplicationInfo.IsBoss = pawn.bZoneBoss;
			PlayerReplicationInfo.PawnAppearanceType = (HHGamePawnActor.EPawnAppearanceType)pawn.PawnAppearanceType;
			PlayerReplicationInfo.PawnType = (HHGamePawnActor.EPawnType)pawn.PawnType;
			PlayerReplicationInfo.CID = pawn.CID;
			PlayerReplicationInfo.PlayerLevel = pawn.PlayerLevel;
			PlayerReplicationInfo.HealthPoint = pawn.HP;
			PlayerReplicationInfo.Health = pawn.HP;
			PlayerReplicationInfo.HealthMax = pawn.HP;
			PlayerReplicationInfo.AttackPower = pawn.ATK;
			PlayerReplicationInfo.PhysicsDefensePower = pawn.PDEF;
			PlayerReplicationInfo.MagicDefensePower = pawn.MDEF;

			PlayerReplicationInfo.DefaultImmuneKnockdownRate = pawn.ImmuneKnockdownRate * 0.01f;
			PlayerReplicationInfo.DefaultImmuneKnockbackRate = pawn.ImmuneKnockbackRate * 0.01f;
			PlayerReplicationInfo.DefaultImmuneStunRate = pawn.ImmuneStunRate * 0.01f;
			PlayerReplicationInfo.DefaultImmunePowerdownRate = pawn.ImmunePowerdownRate * 0.01f;

			// Treasure-box data is cleared, so a pawn spawned this way carries no box or trapped
			// pawns.
			PlayerReplicationInfo.HasTreasureBoxType = TreasureBoxType.None;
			PlayerReplicationInfo.TreasureBoxUID = 0;
			PlayerReplicationInfo.TrappedPawnGUID = null;

			HHTeamInfo teamInfo = gameInfo.GetTeam(pawn.TeamNumber) as HHTeamInfo;
			if (null != teamInfo)
				PlayerReplicationInfo.SetTeam(teamInfo);

			HHCharacterInfoArchetype ci = archetypeDataMgr.GetCharacterInfoArchetype(pawn.CID);
			if (null != ci)
			{
				PlayerReplicationInfo.PlayerName = ci.Name;
				PlayerReplicationInfo.CriticalChanceRate = ci.CRI;
				PlayerReplicationInfo.CriticalDamageMultiplier = ci.CDMG;
				PlayerReplicationInfo.EvasionRate = ci.AGI;
				PlayerReplicationInfo.MovementSpeed = ci.MSPD;
			}

			HHAIController AIController = null;
			// A zone boss takes the pool's boss controller; everything else a regular one.
			if (pawn.bZoneBoss)
				AIController = NxSingleton<HHAIControllerPool>.instance.BossController;
			else
				AIController = NxSingleton<HHAIControllerPool>.instance.GetAIController();

			if (null == AIController)
				return null;

			PlayerReplicationInfo.SetOwner(AIController);
			gameInfo.RestartPlayer(AIController, SpawnLocation, Quaternion.identity, NetworkViewID.unassigned);
			HHAIPawn Pawn = AIController.Pawn as HHAIPawn;

			if (null == Pawn)
			{
				// A failed spawn returns the controller and re-registers the record as inactive.
				NxSingleton<HHAIControllerPool>.instance.ReleaseAIController(AIController);
				NxPlayerReplicationInfo.AddInactivePRI(PlayerReplicationInfo);
				return null;
			}

			Vector3 Scale3D = Pawn.Scale3D;
			Scale3D.x *= pawn.Scale2D.x;
			Scale3D.y *= Mathf.Abs(pawn.Scale2D.y);
			Pawn.originScale3D = Scale3D;
			Pawn.Scale3D = Scale3D;
			Pawn.SpawnProtection(2.0f);
			AIController.AttackCounter = 0.0f;
			Pawn.LastStartTime = Time.time;

			// Unlike StartBattleZone, this spawn does not change WaveGoalScore.
			NxPlayerReplicationInfo.AddActivePRI(PlayerReplicationInfo);

			return Pawn;
		}

		public HHGamePawn SpawnPawn(HHPlayerReplicationInfo PlayerReplicationInfo, HHAIController OwnerController, Vector3 StartSpot)
		{
			// A life span of 0 is passed on.
			return SpawnPawn(PlayerReplicationInfo, OwnerController, StartSpot, 0);
		}

		/// <summary>
		/// Spawns a pawn for a record prepared by the caller, under OwnerController as master; no
		/// stats or scale are applied from map data, and OwnerController must be non-null because
		/// the pawn is added to its squad.
		/// </summary>
		public HHGamePawn SpawnPawn(HHPlayerReplicationInfo PlayerReplicationInfo, HHAIController OwnerController, Vector3 StartSpot, float lifeSpan)
		{
			if (null == PlayerReplicationInfo)
				return null;

			HHTeamGame gameInfo = NxWorldInfo.instance.GameInfo as HHTeamGame;
			if (null == gameInfo)
				return null;

			Vector3 overlapDepthOffset = new Vector3(50 * HHGame.MakePixelPerfectUnit, HHTeamGame.overlapDepth, HHTeamGame.overlapDepth);
			Vector3 SpawnLocation = gameInfo.FindBestSpot(StartSpot, overlapDepthOffset, 25);
			if (SpawnLocation == NxHelper.outOfTheWay)
				SpawnLocation = StartSpot;

			HHAIController AIController = NxSingleton<HHAIControllerPool>.instance.GetAIController();
			if (null == AIController)
				return null;

			PlayerReplicationInfo.SetOwner(AIController);
			// Reference to master controller
			AIController.MasterController = OwnerController;

			gameInfo.RestartPlayer(AIController, SpawnLocation, Quaternion.identity, NetworkViewID.unassigned);
			HHAIPawn Pawn = AIController.Pawn as HHAIPawn;

			if (null == Pawn)
			{
				AIController.MasterController = null;
				NxSingleton<HHAIControllerPool>.instance.ReleaseAIController(AIController);
				NxPlayerReplicationInfo.AddInactivePRI(PlayerReplicationInfo);
				return null;
			}

			OwnerController.AddSummonedSquad(Pawn);

			Vector3 Scale3D = Pawn.Scale3D;
			// The pawn's current scale becomes its original scale, with no Scale2D applied.
			Pawn.originScale3D = Scale3D;
			Pawn.SpawnProtection(2.0f);
			AIController.AttackCounter = 0.0f;
			Pawn.LastStartTime = Time.time;
			// Negative life spans are clamped to 0: -5 becomes 0.
			Pawn.LifeSpan = Mathf.Max(lifeSpan, 0.0f);

			NxPlayerReplicationInfo.AddActivePRI(PlayerReplicationInfo);
			return Pawn;
		}
		#endregion

		#region Background Music
		/// <summary>
		/// The level of background music.
		/// </summary>
		[Description("The level of background music.")]
		string _thisLevelBackgroundMusic;
		/// <summary>
		/// Backslashes become forward slashes and null becomes empty: a\b\c is stored as a/b/c.
		/// </summary>
		public string BackgroundMusic
		{
			get { return _thisLevelBackgroundMusic; }
			set
			{
				if (!string.IsNullOrEmpty(value))
					_thisLevelBackgroundMusic = value.Replace('\\', '/');
				else
					_thisLevelBackgroundMusic = string.Empty;
			}
		}

		/// <summary>
		/// Start playing background music.
		/// </summary>
		public void PlayMusic()
		{
			PlayMusic(BackgroundMusic);
		}

		/// <summary>
		/// Start playing background music.
		/// </summary>
		/// <param name="InBackgroundMusic">Path of background music to wanna play.</param>
		public void PlayMusic(string InBackgroundMusic)
		{
			// Stored even when music is muted, so a later PlayMusic() call can use it.
			BackgroundMusic = InBackgroundMusic;

			if (Singleton<HHPlayerSetting>.instance.VolumeBGM <= 0f)
				return;

			// Runs in player builds and in editor play mode, and skips the editor while not
			// playing.
			if (!Application.isEditor || Application.isPlaying)
			{
				// The song player lives on the world info object and is added there the first time
				// it is needed.
				NxSongPlayer songPlayer = NxWorldInfo.GetComponentHelper<NxSongPlayer>();
				if (null == songPlayer)
					songPlayer = NxWorldInfo.AddComponentHelper<NxSongPlayer>();

				if (null != songPlayer && !string.IsNullOrEmpty(InBackgroundMusic))
				{
					songPlayer.SetVolume(Singleton<HHPlayerSetting>.instance.VolumeBGM);
					songPlayer.Play(Singleton<NxEngineConfigure>.instance.MusicPath, InBackgroundMusic, true);
				}
			}
		}
		#endregion

		#region Behaviours

		protected override void OnAwake()
		{
			// A spawner GameObject and a worker coroutine pool are created only when none was
			// assigned.
			if (null == ActorFactoryAIActor)
				ActorFactoryAIActor = new GameObject("HHAISpawner", new Type[] { typeof(HHAISpawner) }).GetComponent<HHAISpawner>();

			if (null == WorkerCoroutinePools)
				WorkerCoroutinePools = new NxCoroutinePool(this, 3);
		}

		/// <summary>
		/// Destroys zone instances and clears the list, but the cached prefab assets stay loaded
		/// until the stage type changes. Running coroutines are cancelled, which can leave the
		/// bComplete flags as they were.
		/// </summary>
		public override void Reset()
		{
			// Each zone instance is destroyed and its reference nulled before the list itself is
			// cleared.
			if (null != BattleZoneInfos)
			{
				for (int i = 0, n = BattleZoneInfos.Count; i < n; i++)
				{
					if (null != BattleZoneInfos[i].ZonePrefab)
					{
						GameObject.Destroy(BattleZoneInfos[i].ZonePrefab.gameObject);
						BattleZoneInfos[i].ZonePrefab = null;
					}
				}
				BattleZoneInfos.Clear();
			}

			BattleZoneInfosCount = 0;

			CurrentBattleZoneInfoIndex = 0;
			CurrentWaveIndex = 0;

			// Deactivates actors held by the spawner.
			if (null != ActorFactoryAIActor)
				ActorFactoryAIActor.DeactivateActor();

			if (null != WorkerCoroutinePools)
				WorkerCoroutinePools.CancelAllCoroutine();
			// Cleared here because cancelled SpawnMinions coroutines never clear it themselves.
			bSummonMinions = false;

			if (null != DroppedTreasureBoxPools)
			{
				// The treasure box pool is cleaned and dropped; a later CreateControllerPool
				// builds a new one when needed.
				DroppedTreasureBoxPools.CleanUp();
				DroppedTreasureBoxPools = null;
			}
		}

		/// <summary>
		/// Does what Reset does for zones and the box pool, and also destroys the spawner object
		/// and stops and drops the coroutine pool, leaving neither for later use.
		/// </summary>
		protected override void OnApplicationQuit()
		{
			if (null != BattleZoneInfos)
			{
				for (int i = 0, n = BattleZoneInfos.Count; i < n; i++)
				{
					if (null != BattleZoneInfos[i].ZonePrefab)
					{
						GameObject.Destroy(BattleZoneInfos[i].ZonePrefab.gameObject);
						BattleZoneInfos[i].ZonePrefab = null;
					}
				}

				BattleZoneInfos.Clear();
			}

			if (null != DroppedTreasureBoxPools)
			{
				DroppedTreasureBoxPools.CleanUp();
				DroppedTreasureBoxPools = null;
			}

			if (null != ActorFactoryAIActor)
			{
				GameObject.Destroy(ActorFactoryAIActor.gameObject);
				ActorFactoryAIActor = null;
			}

			if (null != WorkerCoroutinePools)
			{
				WorkerCoroutinePools.StopAllCoroutine();
				WorkerCoroutinePools = null;
			}

			base.OnApplicationQuit();
		}
		#endregion

		#region Auto Pilot Functions
		public HHLevelZoneNavigationPoint PickNavigationPoint()
		{
			// All zone helpers below forward to the current zone's instance and return a neutral
			// value when no zone is active or instantiated.
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return null;

			return CurrentBattleZoneInfo.ZonePrefab.PickNavigationPoint();
		}
		public HHLevelZoneNavigationPoint ChooseNavigationPoint(NxController Player, byte TeamNum)
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return null;

			return CurrentBattleZoneInfo.ZonePrefab.ChooseNavigationPoint(Player, TeamNum);
		}
		public HHLevelZoneNavigationPoint FindClosetNavigationPoint(NxActor Other)
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return null;

			return CurrentBattleZoneInfo.ZonePrefab.FindClosetNavigationPoint(Other);
		}
		public List<HHLevelZonePlayerStart> GetPlayerStarts()
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return null;

			return CurrentBattleZoneInfo.ZonePrefab.ZonePlayerStarts;
		}
		public HHLevelZonePlayerStart FindPlayerStart(NxController Player, byte TeamNum, byte SlotIndex)
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return null;

			return CurrentBattleZoneInfo.ZonePrefab.FindPlayerStart(Player, TeamNum, SlotIndex);
		}

		public Vector3 CurrentZoneLocation
		{
			get
			{
				if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
					return Vector3.zero;

				// Vector3.zero stands in for the location when no zone instance exists.
				return CurrentBattleZoneInfo.ZonePrefab.Location;
			}
		}

		public void SetFlash(Color flashColor)
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return;

			CurrentBattleZoneInfo.ZonePrefab.SetFlash(flashColor);
		}
		public void SetFlash(Color flashColor, float duration)
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return;

			CurrentBattleZoneInfo.ZonePrefab.SetFlash(flashColor, duration);
		}
		public void SetGrayscaled()
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return;

			CurrentBattleZoneInfo.ZonePrefab.Grayscaled();
		}
		public void SetFullColor()
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return;

			CurrentBattleZoneInfo.ZonePrefab.FullColor();
		}

		public void ClearWorldMatColor()
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return;

			CurrentBattleZoneInfo.ZonePrefab.ClearWorldMatColor();
		}
		public void SetWorldMatColor(Color NewWorldMatColor)
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return;

			CurrentBattleZoneInfo.ZonePrefab.SetWorldMatColor(NewWorldMatColor);
		}
		public void SetWorldMatColor(Color NewWorldMatColor, float NewOverlayDuration)
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return;

			CurrentBattleZoneInfo.ZonePrefab.SetWorldMatColor(NewWorldMatColor, NewOverlayDuration);
		}

		/// <summary>
		/// Check if the specified testLocation is still in the world.
		/// </summary>
		public bool CheckStillInWorld(Vector3 testLocation, Bounds testBound)
		{
			// With no active zone instance every location counts as outside the world.
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return false;

			return CurrentBattleZoneInfo.ZonePrefab.CheckStillInWorld(testLocation, testBound);
		}

		public bool CheckStillInWorld(Vector3 testLocation, float testBound)
		{
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab)
				return false;

			return CurrentBattleZoneInfo.ZonePrefab.CheckStillInWorld(testLocation, testBound);
		}
		#endregion
		#region Helper Function
		public static Vector3 GetBoundsInside()
		{
			// Picks a random point around the nav collider's center, offset by (0.5 - r) times the
			// half-size extents on x and y; if r lies in 0 to 1 the point stays within half an
			// extent of the center. Center x 10, extent 4 and r = 0.25 give x = 11.
			PolyNav2D.PolyNav2D polyNav = PolyNav2D.PolyNav2D.current;
			if (null != polyNav && null != polyNav.masterCollider)
			{
				Vector3 retPos = polyNav.masterCollider.bounds.center;
				retPos.x += (0.5f - NxWorldInfo.Random.value) * polyNav.masterCollider.bounds.extents.x;
				retPos.y += (0.5f - NxWorldInfo.Random.value) * polyNav.masterCollider.bounds.extents.y;
				// z copies y, the same depth convention used after snapping.
				retPos.z = retPos.y;

				if (!polyNav.PointIsValid(retPos))
				{
					// A point outside the walkable area is snapped to the closest edge point.
					retPos = polyNav.GetCloserEdgePoint(retPos);
					retPos.z = retPos.y;
				}

				return retPos;
			}

			// outOfTheWay is returned when there is no nav map or collider.
			return NxHelper.outOfTheWay;
		}
		public static Vector3 GetBoundsCenter()
		{
			PolyNav2D.PolyNav2D polyNav = PolyNav2D.PolyNav2D.current;
			if (null != polyNav && null != polyNav.masterCollider)
			{
				return polyNav.masterCollider.bounds.center;
			}

			return NxHelper.outOfTheWay;
		}
		public static Vector3 GetBoundsSize()
		{
			PolyNav2D.PolyNav2D polyNav = PolyNav2D.PolyNav2D.current;
			if (null != polyNav && null != polyNav.masterCollider)
			{
				// Returns the bounds' extents, which are half the box size on each axis.
				return polyNav.masterCollider.bounds.extents;
			}

			return NxHelper.outOfTheWay;
		}

		/// <summary>
		/// Adjust the scale of an actor that moving in z-Axis.
		/// </summary>
		public float AdjustActorScale(Vector3 worldPos)
		{
			// Returns the neutral scale 1.0 when no zone instance exists or the position is the
			// outOfTheWay marker.
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab || worldPos.Equals(NxHelper.outOfTheWay))
				return 1.0f;

			return CurrentBattleZoneInfo.ZonePrefab.AdjustActorScale(worldPos);
		}

		/// <summary>
		/// Adjust the scale of an actor that moving in z-Axis.
		/// </summary>
		public float AdjustProjectileScale(Vector3 worldPos)
		{
			// Same guards and neutral 1.0 as AdjustActorScale, using the zone's projectile scaling
			// instead.
			if (null == CurrentBattleZoneInfo || null == CurrentBattleZoneInfo.ZonePrefab || worldPos.Equals(NxHelper.outOfTheWay))
				return 1.0f;

			return CurrentBattleZoneInfo.ZonePrefab.AdjustProjectileScale(worldPos);
		}
		#endregion

	}
}
/** @} */
