/*
 * Spawner actor that reads its pawn entries from a GUID list. The base class runs the wave
 * coroutine and picks the indices; this class supplies the list count and CreateActor. CreateActor
 * fills a reused replication info from pawn and archetype data, takes an AI controller from the
 * pool, restarts it at the given location and scales the resulting pawn. It spawns exactly at the
 * location passed in and reads the base's CurrentSpawnedActorIdx.
 */
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Network;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Pool;
using Telnolor.HiddenHeart.Networks;

using UnityEngine;

namespace Telnolor.HiddenHeart.Level
{
	public class HHActorFactoryAIActor : HHActorFactoryActor
	{
		#region :: Field ::
		/// <summary>
		/// -1 means not yet computed. A null GUID list also yields -1, so every read checks the
		/// list again until it is set.
		/// </summary>
		private int	_SpawnActorListCount = -1;
		protected override int SpawnActorListCount { get { if(_SpawnActorListCount == -1) _SpawnActorListCount = (GamePawnGUID != null) ? GamePawnGUID.Count : -1;  return _SpawnActorListCount; } }
		
		//---------------------------------------------------------------------------
		#endregion :: Field ::
		
		//---------------------------------------------------------------------------
		#region :: Properties ::
		public List<long> GamePawnGUID { get; set; }
		//---------------------------------------------------------------------------
		#endregion :: Properties ::
		
		//---------------------------------------------------------------------------
		#region :: NxActorBase Methods ::
		public override void Reset ()
		{
			// Cleared before base.Reset because base.Reset reads SpawnActorListCount to seed the
			// Reverse cursor, so it must see the current list's count.
			_SpawnActorListCount = -1;

			base.Reset ();
		}

		protected override void OnAwake()
		{
			// The Hierarchy View hides the object, but the Inspector still shows it.
			base.OnAwake();

			//TIP: Hide this game object in the Hierarchy View.
			// do not modify.
			gameObject.hideFlags = HideFlags.HideInHierarchy;
		}

		//---------------------------------------------------------------------------
		#endregion :: NxActorBase Methods ::	
		
		//---------------------------------------------------------------------------
		#region :: NxActor Methods ::
		public override NxActor	CreateActor(Vector3 StartSpotLocation)
		{
			HHTeamGame gameInfo = NxWorldInfo.instance.GameInfo as HHTeamGame;
			if(gameInfo == null)
			{
				return null;
			}

			HHArchetypeDataManager	ArchetypeDataManager = NxSingleton<HHArchetypeDataManager>.instance;

			// The base coroutine sets CurrentSpawnedActorIdx just before calling, so this reads
			// the entry chosen for the current spawn.
			HHGamePawnActor GamePawnInfo		= LevelManager.GetGamePawn(GamePawnGUID[CurrentSpawnedActorIdx]);
			if(GamePawnInfo == null)
			{
				return null;
			}

            // The spawn reuses an inactive replication info keyed by the pawn GUID; if none
            // exists, the method returns null without spawning.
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
				NewPRI.DefaultImmuneKnockdownRate	= GamePawnInfo.ImmuneKnockdownRate	* 0.01f;	// Knockback은 무적일수 있으나 KnockDown은 무적이 아닐 수도...
				// The pawn data holds the immunity rates as percentages, so 25 becomes 0.25.
				NewPRI.DefaultImmuneKnockbackRate	= GamePawnInfo.ImmuneKnockbackRate	* 0.01f;
				NewPRI.DefaultImmuneStunRate		= GamePawnInfo.ImmuneStunRate		* 0.01f;
				NewPRI.DefaultImmunePowerdownRate	= GamePawnInfo.ImmunePowerdownRate	* 0.01f;
				NewPRI.HasTreasureBoxType			= (TreasureBoxType)GamePawnInfo.HasTreasureBoxType;
				NewPRI.TreasureBoxUID				= GamePawnInfo.TreasureBoxUID;

                HHTeamInfo CurrTeam					= gameInfo.GetTeam(GamePawnInfo.TeamNumber) as HHTeamInfo;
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

                // The location is used as given, with identity rotation, and the new Pawn is read
                // from the controller afterwards.
                gameInfo.RestartPlayer(AIController, StartSpotLocation, Quaternion.identity, NetworkViewID.unassigned);
				
                HHAIPawn NewPawn		= AIController.Pawn as HHAIPawn;

                // Rolls back the spawn: the controller goes back to the pool and the replication
                // info back to the inactive set.
                if(NewPawn == null)
                {
                    NxSingleton<HHAIControllerPool>.instance.ReleaseAIController(AIController);
                    NxPlayerReplicationInfo.AddInactivePRI(NewPRI);
                    return null;
                }
                // X takes the signed Scale2D.x, which can mirror the pawn, while Y takes its
                // absolute value; originScale3D stores the result as well.
                Vector3		NewPawnScale				= NewPawn.Scale3D;
                NewPawnScale.x							*= GamePawnInfo.Scale2D.x;
                NewPawnScale.y							*= Mathf.Abs(GamePawnInfo.Scale2D.y);
                NewPawn.originScale3D					= NewPawnScale;
                NewPawn.Scale3D							= NewPawnScale;
                NewPawn.SpawnProtection(2.0f);
                AIController.AttackCounter				= 0.0f;
                NewPawn.LastStartTime					= Time.time;
			
                // The replication info moves to the active set only once a pawn exists.
                NxPlayerReplicationInfo.AddActivePRI(NewPRI);

                return NewPawn;
            }
            return null;
		}
		//---------------------------------------------------------------------------
		#endregion :: NxActor Methods ::
	}
}
