/*
 * Base actor for wave spawners. It holds the selection modes, the spawn point list and the
 * cursors. ActivateActor starts ActivateActorFactory by name. That coroutine waits for startup,
 * counts down DelayedStart, then spawns waves of SpawnCount through virtual CreateActor at the
 * chosen point's position, pausing whenever the match is not in progress. Subclasses override
 * SpawnActorListCount and CreateActor; the base returns 0 and null, so the base alone spawns
 * nothing. Reset recomputes the counts and cursors, and DeactivateActor stops the coroutine and
 * resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Network;

using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Pool;

using UnityEngine;

namespace Telnolor.HiddenHeart.Level
{
	public class HHActorFactoryActor : NxActor
	{
		#region :: Field ::
		protected	HHPlayerController		localPC;

		// 한 Monster Wave 의 Actor 몬스터 간 Spawn 간격
		public float SpawnDelay = 1.0f;

		/// <summary>
		/// The coroutine uses LastSpawnedActorIdx as the spawn location cursor.
		/// CurrentSpawnedActorIdx is the pawn entry cursor that subclass CreateActor reads.
		/// </summary>
		protected int		LastSpawnedActorIdx;
		protected int		CurrentSpawnedActorIdx;

		protected int		SpawnLocationCount;

		protected int		AccumSpawnedCount;

		public	bool		bIsSpawning;
		public int 			SpawnCount;
		public float		DelayedStart;
		public WaveGameActor.EPointSelection		ActorSelection;
		public WaveGameActor.EPointSelection		PointSelection;
		public List<HHLevelZoneNavigationPoint>		SpawnLocations;
		//---------------------------------------------------------------------------
		#endregion :: Field ::

		//---------------------------------------------------------------------------
		#region :: Properties ::
		protected	virtual int		SpawnActorListCount		{ get { return 0; }	}

		public			HHLevelZoneCreator		ZonePrefab		{ get; set; }
		public			HHLevelManager			LevelManager	{ get; set; }
		//---------------------------------------------------------------------------
		#endregion :: Properties ::
		
		//---------------------------------------------------------------------------
		#region :: MonoBehaviour Methods ::
		protected override void OnStart()
		{
			// The local player controller is cached here and refreshed again in Reset.
			localPC		= HHNetworkPlayer.LocalPC;

			LevelManager = NxSingleton<HHLevelManager>.instance;
		}
		//---------------------------------------------------------------------------
		#endregion :: MonoBehaviour Methods ::
		
		//---------------------------------------------------------------------------
		#region :: NxActorBase Methods ::
		public override void Reset()
		{
			base.Reset();
			
			localPC				= HHNetworkPlayer.LocalPC;
			bIsSpawning			= false;
		    SpawnLocationCount	= (SpawnLocations != null)	? SpawnLocations.Count		: 0;

			// -1 makes the first Normal step 0. In Reverse mode the cursor starts at the count, so
			// the first step gives count - 1.
			LastSpawnedActorIdx		= (PointSelection == WaveGameActor.EPointSelection.PS_Reverse) ? SpawnLocationCount	: -1;
			// This reads the virtual SpawnActorListCount, so a subclass's count must be valid
			// before Reset runs.
			CurrentSpawnedActorIdx	= (ActorSelection == WaveGameActor.EPointSelection.PS_Reverse) ? SpawnActorListCount : -1;

			AccumSpawnedCount	= 0;
		}
		//---------------------------------------------------------------------------
		#endregion :: NxActorBase Methods ::	
		
		//---------------------------------------------------------------------------
		#region :: Public Methods ::
		public		bool		IsActivate {	get { return bIsSpawning; }	}

		public virtual void ActivateActor()
		{
			// Prevents a second coroutine from running while one is already spawning.
			if(bIsSpawning == true) return;
			// The string form of StartCoroutine is needed so StopCoroutine can stop the coroutine
			// by the same name.
			StartCoroutine("ActivateActorFactory");
		}

		public virtual void DeactivateActor()
		{
			if(bIsSpawning == true)
			{
				StopCoroutine("ActivateActorFactory");
			}
			// Reset runs even when nothing was spawning, so the cursors and counters always return
			// to their start values.
			Reset();
		}
		
		private IEnumerator ActivateActorFactory()
		{
			// Ends at once when there are no points, or when the subclass count is 0, as it is for
			// the base class.
			if(SpawnLocationCount == 0 || SpawnActorListCount == 0)
			{
				yield break;
			}

			bIsSpawning = true;
			while(NxWorldInfo.instance.bStartup == false)
			{
				yield return null;
			}

			HHTeamGame gameInfo = NxWorldInfo.instance.GameInfo as HHTeamGame;

			float	SpawnDelayTimer = DelayedStart;
			// Delay time only elapses on frames while the match is in progress; a paused match
			// freezes the countdown.
			while(SpawnDelayTimer > 0.0f)
			{
				while(gameInfo.MatchIsInProgress() == false)
				{
					yield return null;
				}
				yield return null;
				SpawnDelayTimer -= Time.deltaTime;
			}

			List<int> 	uniqueRandom = new List<int>();
			while(true)
			{
				SpawnCount			= Mathf.Max( 1, SpawnCount );// Prevent zero-value

				// Maybe the same as spawned wave
				for(int i = 0; i < SpawnCount && AccumSpawnedCount < SpawnActorListCount; ++i)
				{
					// Spot Selection
					switch(PointSelection)
					{
					case WaveGameActor.EPointSelection.PS_Normal:
						LastSpawnedActorIdx = (LastSpawnedActorIdx + 1) % SpawnLocationCount;
						break;        
					case WaveGameActor.EPointSelection.PS_Random:
						// Random points may repeat here; there is no check against the previous
						// pick.
						LastSpawnedActorIdx = NxWorldInfo.Random.Range(0, SpawnLocationCount - 1);
						break;        
					case WaveGameActor.EPointSelection.PS_Reverse:
						// C# remainder keeps the dividend's sign, so 0 - 1 gives -1, and the check
						// below wraps it to the last point.
						LastSpawnedActorIdx = (LastSpawnedActorIdx - 1) % SpawnLocationCount;
						if(LastSpawnedActorIdx < 0)
						{
							LastSpawnedActorIdx = SpawnLocationCount - 1;
						}
						break;        
					}

					// Actor Selection
					switch(ActorSelection)
					{
					case WaveGameActor.EPointSelection.PS_Normal:
						CurrentSpawnedActorIdx = (CurrentSpawnedActorIdx + 1) % SpawnActorListCount;
						break;
					case WaveGameActor.EPointSelection.PS_Random:
						CurrentSpawnedActorIdx = NxWorldInfo.Random.Range(0, SpawnActorListCount - 1);
						while(uniqueRandom.Contains(CurrentSpawnedActorIdx))
						{
							CurrentSpawnedActorIdx = NxWorldInfo.Random.Range(0, SpawnActorListCount - 1);
						}
						uniqueRandom.AddUnique(CurrentSpawnedActorIdx);
						break;
					case WaveGameActor.EPointSelection.PS_Reverse:
						CurrentSpawnedActorIdx = (CurrentSpawnedActorIdx - 1) % SpawnActorListCount;
						break;
					}

					// The chosen point's position is passed, so the subclass spawns exactly there.
					CreateActor( SpawnLocations[LastSpawnedActorIdx].position );
					
					// Increase spawned count
					AccumSpawnedCount++;
					yield return null;

					// After each spawn, the next one waits while the match is not in progress.
					while(gameInfo.MatchIsInProgress() == false)
					{
						yield return null;
					}
				}

				// All actors of this Actor Factory have been spawned
				if(AccumSpawnedCount >= SpawnActorListCount)
				{
					// Once the subclass count of spawns is reached, the wave loop ends without the
					// inter-wave delay.
					break;
				}

				SpawnDelayTimer	= SpawnDelay;
				while(SpawnDelayTimer > 0.0f)
				{
					while(gameInfo.MatchIsInProgress() == false)
					{
						yield return null;
					}
					yield return null;
					SpawnDelayTimer -= Time.deltaTime;
				}
			}
		
			bIsSpawning = false;
			yield break;
		}
		//---------------------------------------------------------------------------
		public		virtual		NxActor			CreateActor(Vector3 InLocation)
		{
			// Default spawns nothing; subclasses return the created pawn.
			return null;
		}
		//---------------------------------------------------------------------------
		#endregion :: Public Methods ::
	}
}
