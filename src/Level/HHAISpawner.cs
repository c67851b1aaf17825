/*
 * Spawns waves of AI-controlled pawns for a battle zone. ActivateActor builds one nested factory
 * from the zone info and wave data, runs its Initialize to set the counters, links it into a
 * singly linked list and queues its ActivateActorFactory coroutine on a coroutine pool owned by
 * this component. That coroutine waits for world startup and a start delay. Each step then picks a
 * spawn point and a pawn entry and spawns through CreateActor, which fills a reused replication
 * info, takes an AI controller from the pool and restarts it at the chosen spot. DeactivateActor
 * flags every listed factory to stop and cancels the pooled coroutines, and OnDestroy calls it.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Collections.Generic;
using Telnolor;
using Telnolor.Helper;
using Telnolor.Core;
using Telnolor.Pool;
using Telnolor.Network;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Pool;
using Telnolor.HiddenHeart.Level;


using UnityEngine;

namespace Telnolor.HiddenHeart.Level
{
	public class HHAISpawner : MonoBehaviour 
	{
		/// <summary>
		/// One instance per activated wave. It keeps the selection modes and the two cursors into
		/// the location and pawn lists, which persist across frames of its coroutine.
		/// </summary>
		[Serializable]
		private class HHActorFactoryAIActor
		{
			/// <summary>
			/// These are the spawner's cached references from OnEnable, so a call made before
			/// OnEnable passes whatever those properties hold at that time.
			/// </summary>
			public HHActorFactoryAIActor(NxWorldInfo WorldInfo, HHLevelManager LevelManager)
			{
				this.WorldInfo	= WorldInfo;
				this.LevelManager = LevelManager;
			}

			#region :: Properties ::
			// 배치될 레벨 몬스터 데이터
			public HHLevelZoneCreator ZonePrefab { get; set; }

			public HHLevelManager LevelManager { get; set; }
			private NxWorldInfo WorldInfo { get; set; }

			/// <summary>
			/// Each GUID is resolved through LevelManager.GetGamePawn, and the list's count caps
			/// how many spawns this factory makes in total.
			/// </summary>
			public List<long> GamePawnGUID { get; set; }

			/// <summary>
			/// Set true once the coroutine passes its empty-list guard and reset to false only when
			/// its loop exits; IsActivate reports it.
			/// </summary>
			public bool bIsSpawning;
			// 몇 마리씩 스폰할까
			public int SpawnCount;
			// 몬스터 딜레이
			public float SpawnDelay = 1.0f;
			// 스폰 딜레이
			public float DelayedStart;
			// 몬스터 배치선택
			public WaveGameActor.EPointSelection	ActorSelection;
			// 위치 배치선택
			public WaveGameActor.EPointSelection	PointSelection;

			// 운영툴에서 만들어진 배치 리스트
			public List<HHLevelZoneNavigationPoint>		NavSpawnLocations;
			/// <summary>
			/// These are navigation point GUIDs stored as longs; each is converted to a string and
			/// matched against the GUID of the NavSpawnLocations entries.
			/// </summary>
			public List<long> SpawnLocations;

			/// <summary>
			/// Both cursors start at -1, so the first Normal step yields 0. In Reverse mode they
			/// start at the list count, so the first step yields count - 1.
			/// </summary>
			private int		LastSpawnedLocationIdx;
			private int		LastSpawnedActorIdx;

			private int 	SpawnLocationCount;
			private int		SpawnActorListCount;

			/// <summary>
			/// Counts spawn attempts: it increments even when CreateActor returns null, so failed
			/// spawns still use up entries.
			/// </summary>
			private int		AccumSpawnedCount;
			#endregion :: Properties ::

			/// <summary>
			/// Must run before ActivateActorFactory starts. It returns true only when there is at
			/// least one location and at least one pawn GUID; a null GUID list gives a count of -1
			/// and fails.
			/// </summary>
			public bool Initialize()
			{
				bStopCoroutine	= false;
				bIsSpawning		= false;

				SpawnLocationCount = (SpawnLocations != null) ? SpawnLocations.Count : 0;
				SpawnActorListCount	= (GamePawnGUID != null) ? GamePawnGUID.Count : -1;

				// Example: Reverse with 4 locations starts at 4, then steps 3, 2, 1, 0 and wraps
				// back to 3.
				LastSpawnedLocationIdx	= (PointSelection == WaveGameActor.EPointSelection.PS_Reverse) ? SpawnLocationCount : -1;
				LastSpawnedActorIdx		= (ActorSelection == WaveGameActor.EPointSelection.PS_Reverse) ? SpawnActorListCount : -1;

				AccumSpawnedCount		= 0;
				
				return (SpawnLocationCount > 0 && SpawnActorListCount > 0);
			}

			public bool IsActivate { get { return bIsSpawning; } }

			public void DeactivateActor()
			{
				bStopCoroutine		= true;
			}


			/// <summary>
			/// Set by DeactivateActor. The wave loop checks it and CreateActor checks it before
			/// spawning, but the startup and delay waits do not, so a stop is noticed at the next
			/// spawn or wave boundary.
			/// </summary>
			public bool bStopCoroutine { get; set; }

			public IEnumerator ActivateActorFactory()
			{
				// Initialize already rejects these counts, so this stops a coroutine that was
				// started without a successful Initialize.
				if(SpawnLocationCount == 0 || SpawnActorListCount == 0)
				{
					yield break;
				}

				bIsSpawning = true;
				while(WorldInfo.bStartup == false)
				{
					yield return null;
				}

				float	SpawnDelayTimer			= DelayedStart;
				// DelayedStart is counted down by frame delta time; zero or a negative value skips
				// the wait.
				while(SpawnDelayTimer > 0.0f)
				{
					yield return null;
					SpawnDelayTimer -= Time.deltaTime;
				}

				// Holds the pawn indices already drawn in Random mode for the life of this
				// coroutine, so each random pick is an entry not used before.
				List<int> 	uniqueRandom = new List<int>();
				while(bStopCoroutine == false)
				{
					// The clamped value is written back, so SpawnCount 0 spawns one pawn per wave.
					SpawnCount			= Mathf.Max( 1, SpawnCount );// Prevent zero-value

					// One wave
					for(int i = 0; i < SpawnCount && AccumSpawnedCount < SpawnActorListCount; ++i)
					{
						// Spot Selection
						switch(PointSelection)
						{
						// Example with 3 locations: -1 becomes 0, then 1, 2, and back to 0.
						case WaveGameActor.EPointSelection.PS_Normal:
							LastSpawnedLocationIdx = (LastSpawnedLocationIdx + 1) % SpawnLocationCount;
							break;        
						// A draw equal to the previous location steps to the next index. Example:
						// the last index was 2 of 3 and the draw is 2, so the wrap gives 0.
						case WaveGameActor.EPointSelection.PS_Random:
							int SpawnedLocationIdx = NxWorldInfo.Random.Range(0, SpawnLocationCount - 1);
							if(LastSpawnedLocationIdx == SpawnedLocationIdx)
							{
								SpawnedLocationIdx = ( SpawnedLocationIdx + 1) % SpawnLocationCount;
							}
							LastSpawnedLocationIdx = SpawnedLocationIdx;
							break;        
						case WaveGameActor.EPointSelection.PS_Reverse:
							// In C# the remainder keeps the sign of the dividend, so 0 - 1 gives
							// -1; the check below wraps that to the last index.
							LastSpawnedLocationIdx = (LastSpawnedLocationIdx - 1) % SpawnLocationCount;
							if(LastSpawnedLocationIdx < 0)
							{
								LastSpawnedLocationIdx = SpawnLocationCount - 1;
							}
							break;        
						}

						// Actor Selection
						switch(ActorSelection)
						{
						case WaveGameActor.EPointSelection.PS_Normal:
							LastSpawnedActorIdx = (LastSpawnedActorIdx + 1) % SpawnActorListCount;
							break;
						// Draws again until the index is not in uniqueRandom, so no pawn entry is
						// picked twice by this factory.
						case WaveGameActor.EPointSelection.PS_Random:
							LastSpawnedActorIdx = NxWorldInfo.Random.Range(0, SpawnActorListCount - 1);
							while(uniqueRandom.Contains(LastSpawnedActorIdx))
							{
								LastSpawnedActorIdx = NxWorldInfo.Random.Range(0, SpawnActorListCount - 1);
							}
							uniqueRandom.AddUnique(LastSpawnedActorIdx);
							break;
						case WaveGameActor.EPointSelection.PS_Reverse:
							LastSpawnedActorIdx = (LastSpawnedActorIdx - 1) % SpawnActorListCount;
							if(LastSpawnedActorIdx < 0)
							{
								LastSpawnedActorIdx = SpawnActorListCount - 1;
							}
							break;
						}

						// Create AI
						if(SpawnLocationCount > 0)
						{
							// If no navigation point matches the GUID, CreateActor receives null
							// and falls back to the pawn's own SpawnLocation.
							CreateActor(FindLevelZoneNavigationPoint(SpawnLocations[LastSpawnedLocationIdx].ToString()));
						}
						else
						{
							CreateActor(null);
						}

						// Increase spawned count
						AccumSpawnedCount++;

						// Yields after every spawn, so a wave spreads one pawn per frame.
						yield return null;
					}

					// All actors of this Actor Factory have been spawned
					if(bStopCoroutine == true || AccumSpawnedCount >= SpawnActorListCount)
					{
						// Ends after the last pawn entry or a stop request without waiting the
						// SpawnDelay.
						break;
					}

					// SpawnDelay separates waves, not the individual pawns inside a wave.
					SpawnDelayTimer			= SpawnDelay;
					while(SpawnDelayTimer > 0.0f)
					{
						yield return null;
						SpawnDelayTimer -= Time.deltaTime;
					}
				}

				bIsSpawning = false;
				yield break;
			}

			/// <summary>
			/// Linear search by GUID string. Returns null for a null list, an empty GUID or no
			/// match.
			/// </summary>
			private HHLevelZoneNavigationPoint FindLevelZoneNavigationPoint(string guidNavigationPoint)
			{
				if(NavSpawnLocations == null || string.IsNullOrEmpty(guidNavigationPoint))
				{
					return null;
				}
				for(int i = 0, cnt = NavSpawnLocations.Count; i < cnt; i++)
				{
					if(NavSpawnLocations[i].GUID == guidNavigationPoint)
					{
						return NavSpawnLocations[i];
					}
				}
				return null;
			}

			/// <summary>
			/// Reads LastSpawnedActorIdx, so it must run after the actor selection step. Returns
			/// null without spawning when stopped, when the game is not an HHTeamGame, or when
			/// there is no pawn data, no inactive replication info or no controller.
			/// </summary>
			private NxActor	CreateActor(HHLevelZoneNavigationPoint StartSpot)
			{
				if(bStopCoroutine == true) return null;

				HHTeamGame gameInfo = WorldInfo.GameInfo as HHTeamGame;
				if(gameInfo == null)
				{
					return null;
				}

				HHArchetypeDataManager	ArchetypeDataManager = NxSingleton<HHArchetypeDataManager>.instance;

				HHGamePawnActor GamePawnInfo		= LevelManager.GetGamePawn(GamePawnGUID[LastSpawnedActorIdx]);
				if(GamePawnInfo == null)
				{
					return null;
				}

				// A null StartSpot means no navigation point matched, so the pawn data supplies
				// the location.
				Vector3 SpawnLocation	= (StartSpot != null) ? StartSpot.position : GamePawnInfo.SpawnLocation();

				// A result equal to NxHelper.outOfTheWay means FindSpot found no spot, and the
				// unadjusted location is kept.
				Vector3 SpawnSpotLocation = gameInfo.FindSpot(SpawnLocation, Vector2.one, 6);
				if(SpawnSpotLocation != NxHelper.outOfTheWay)
				{
					SpawnLocation = SpawnSpotLocation;
				}
				// The spawn reuses an inactive replication info keyed by the pawn GUID; if none
				// exists, nothing is spawned.
				HHPlayerReplicationInfo NewPRI			= NxPlayerReplicationInfo.FindInactivePRI(GamePawnInfo.GUID) as HHPlayerReplicationInfo;
				if(NewPRI != null)
				{
					NewPRI.IsBoss						= GamePawnInfo.bZoneBoss;
					NewPRI.PawnAppearanceType			= (HHGamePawnActor.EPawnAppearanceType)GamePawnInfo.PawnAppearanceType;
					NewPRI.PawnType						= (HHGamePawnActor.EPawnType)GamePawnInfo.PawnType;
					NewPRI.CID							= GamePawnInfo.CID;
					NewPRI.PlayerLevel					= GamePawnInfo.PlayerLevel;
					NewPRI.HealthPoint					= GamePawnInfo.HP;
					NewPRI.Health						= GamePawnInfo.HP;
					NewPRI.HealthMax					= GamePawnInfo.HP;
					NewPRI.AttackPower					= GamePawnInfo.ATK;

					NewPRI.PhysicsDefensePower			= GamePawnInfo.PDEF;
					NewPRI.MagicDefensePower			= GamePawnInfo.MDEF;
					// The pawn data holds the immunity rates as percentages, so 50 becomes 0.5.
					NewPRI.DefaultImmuneKnockdownRate	= GamePawnInfo.ImmuneKnockdownRate	* 0.01f;	// Knockback은 무적일수 있으나 KnockDown은 무적이 아닐 수도...
					NewPRI.DefaultImmuneKnockbackRate	= GamePawnInfo.ImmuneKnockbackRate	* 0.01f;
					NewPRI.DefaultImmuneStunRate		= GamePawnInfo.ImmuneStunRate		* 0.01f;
					NewPRI.DefaultImmunePowerdownRate	= GamePawnInfo.ImmunePowerdownRate	* 0.01f;
					NewPRI.HasTreasureBoxType			= (TreasureBoxType)GamePawnInfo.HasTreasureBoxType;
					NewPRI.TreasureBoxUID				= GamePawnInfo.TreasureBoxUID;

					HHTeamInfo CurrTeam = gameInfo.GetTeam(GamePawnInfo.TeamNumber) as HHTeamInfo;
					if(CurrTeam != null)
					{
						NewPRI.SetTeam(CurrTeam);
					}
					HHCharacterInfoArchetype CharacterArchetype	= ArchetypeDataManager.GetCharacterInfoArchetype(GamePawnInfo.CID);
					if(CharacterArchetype != null)
					{
						NewPRI.PlayerName					= CharacterArchetype.Name;
						NewPRI.CriticalChanceRate			= CharacterArchetype.CRI;
						NewPRI.CriticalDamageMultiplier		= CharacterArchetype.CDMG;
						NewPRI.EvasionRate					= CharacterArchetype.AGI;
						NewPRI.MovementSpeed				= CharacterArchetype.MSPD;
					}
					// Bosses share the pool's single BossController; every other pawn gets a
					// controller from the pool.
					HHAIController	AIController			= null;
					if(GamePawnInfo.bZoneBoss)	
					{
						AIController		= NxSingleton<HHAIControllerPool>.instance.BossController;
					}
					else
					{
						AIController = NxSingleton<HHAIControllerPool>.instance.GetAIController();
					}

					if(AIController == null)
					{
						return null;
					}
					NewPRI.SetOwner(AIController);
					// RestartPlayer is expected to give the controller a Pawn, which the next line
					// reads.
					gameInfo.RestartPlayer(AIController, SpawnLocation, Quaternion.identity, NetworkViewID.unassigned);
				
					HHAIPawn NewPawn		= AIController.Pawn as HHAIPawn;

					// Rolls back the spawn: the controller goes back to the pool and the
					// replication info back to the inactive set.
					if(NewPawn == null)
					{
						NxSingleton<HHAIControllerPool>.instance.ReleaseAIController(AIController);
						NxPlayerReplicationInfo.AddInactivePRI(NewPRI);
						return null;
					}
					// X is multiplied by the signed Scale2D.x, so a negative value mirrors the
					// pawn, while Y uses its absolute value. Example: Scale3D (1,1,1) with Scale2D
					// (-2,-1.5) gives (-2,1.5,1).
					Vector3		NewPawnScale				= NewPawn.Scale3D;
					NewPawnScale.x							*= GamePawnInfo.Scale2D.x;
					NewPawnScale.y							*= Mathf.Abs(GamePawnInfo.Scale2D.y);
					NewPawn.originScale3D					= NewPawnScale;
					NewPawn.Scale3D							= NewPawnScale;
					NewPawn.SpawnProtection(2.0f);
					AIController.AttackCounter				= 0.0f;
					NewPawn.LastStartTime					= Time.time;
			
					// The replication info moves to the active set only after a pawn exists.
					NxPlayerReplicationInfo.AddActivePRI(NewPRI);

					return NewPawn;
				}
				return null;
			}
		}

		#region :: Field ::
		
		// Linked List
		private NxSinglyLinkedList<HHActorFactoryAIActor>	ActorFactoryAIActor;
		/// <summary>
		/// Created in OnEnable or, if still null, in ActivateActor; its coroutines run on this
		/// MonoBehaviour.
		/// </summary>
		private NxCoroutinePool								ActorFactoryAIActorPool;
		
		//---------------------------------------------------------------------------
		#endregion :: Field ::

		#region :: Properties ::
		// 레벨매니저 레퍼런스 얻어오기
		private HHLevelManager LevelManager { get; set; }
		// World 레퍼런스 얻어오기
		private NxWorldInfo	WorldInfo { get; set; }
		#endregion :: Properties ::
		
		//---------------------------------------------------------------------------
		#region :: MonoBehaviour Methods ::
		
		private void OnEnable()
		{
            //TIP: Hide this game object in the Hierarchy View and the Inspector.
            // do not modify.
            gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;

			// Keeps the spawner and its running factories across scene loads.
			DontDestroyOnLoad(gameObject);
			if(ActorFactoryAIActorPool == null)
			{
				ActorFactoryAIActorPool = new NxCoroutinePool(this, 3);
			}

			// World 레퍼런스 얻어오기
			WorldInfo			= NxWorldInfo.instance;
			
			// 레벨매니저 레퍼런스 얻어오기
			LevelManager		= NxSingleton<HHLevelManager>.instance;
		}
		
		/// <summary>
		/// Stops every factory before dropping the pool reference.
		/// </summary>
		private void OnDestroy()
		{
			DeactivateActor();

			if(ActorFactoryAIActorPool != null)
			{
				ActorFactoryAIActorPool = null;
			}
		}

		//---------------------------------------------------------------------------
		#endregion :: MonoBehaviour Methods ::
		
		//---------------------------------------------------------------------------
		#region :: Public Methods ::
		public bool ActivateActor(ZoneInfos CurrentBattleZoneInfo, WaveGameActor WaveGamePawns)
		{
			// Recreated here so a call after OnDestroy cleared the pool, or one before OnEnable,
			// still has a pool.
			if(ActorFactoryAIActorPool == null)
			{
				ActorFactoryAIActorPool = new NxCoroutinePool(this, 3);
			}

			if(CurrentBattleZoneInfo == null || WaveGamePawns == null) 
			{
				return false;
			}

			HHActorFactoryAIActor aInfo		= new HHActorFactoryAIActor(WorldInfo, LevelManager);

			aInfo.ZonePrefab				= CurrentBattleZoneInfo.ZonePrefab;
			aInfo.GamePawnGUID				= WaveGamePawns.GamePawnGUID;
			aInfo.SpawnCount				= WaveGamePawns.SpawnCount;
			aInfo.ActorSelection			= (WaveGameActor.EPointSelection)WaveGamePawns.ActorSelection;
			aInfo.PointSelection			= (WaveGameActor.EPointSelection)WaveGamePawns.PointSelection;
			aInfo.DelayedStart				= WaveGamePawns.DelayedStart;
			aInfo.SpawnDelay				= WaveGamePawns.SpawnDelay;
			aInfo.SpawnLocations			= WaveGamePawns.SpawnLocations;
			// The navigation points that SpawnLocations GUIDs are matched against come from the
			// zone prefab.
			aInfo.NavSpawnLocations			= CurrentBattleZoneInfo.ZonePrefab.ZoneNavigationPoints;

			// Only a factory that passes Initialize is linked and started; otherwise nothing runs
			// and false is returned.
			if(aInfo.Initialize())
			{
				// The result of Add replaces the head reference.
				ActorFactoryAIActor			= ActorFactoryAIActor.Add(aInfo);
				ActorFactoryAIActorPool.AddJob(aInfo.ActivateActorFactory());

				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Walks the list setting each factory's stop flag, clears the list, then cancels the
		/// pooled coroutines.
		/// </summary>
		public void DeactivateActor()
		{
			var FactoryAIActorNode					= ActorFactoryAIActor;
			while(FactoryAIActorNode != null)
			{
				if(FactoryAIActorNode.Node != null)	FactoryAIActorNode.Node.DeactivateActor();
				
				FactoryAIActorNode = FactoryAIActorNode.Next;
			}
			ActorFactoryAIActor				= null;

			if(ActorFactoryAIActorPool != null)
			{
				ActorFactoryAIActorPool.CancelAllCoroutine();
			}
		}
		
		//---------------------------------------------------------------------------
		#endregion :: Public Methods ::	
	}

}
