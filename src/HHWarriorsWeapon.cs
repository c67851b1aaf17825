/*
 * Warrior weapon that changes how its base weapon fires. StartFire turns a ranged weapon's pawn
 * toward its enemy. InstantFire queries the area between the trace points and applies hits to
 * actors of other teams, recording same-team actors in HitEnemys so later queries skip them.
 * ProjectileFire spawns a projectile only where NxHelper.isAuthourity holds, picks its type by the
 * archetype and whether an enemy exists, then sets its target, damage and damage type.
 */
using UnityEngine;
using System;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Effects;

using Telnolor.HiddenHeart.Archetype;

using Telnolor.AssetBundleHelper;
using Telnolor.Helper;
using Telnolor.Pool;

namespace Telnolor.HiddenHeart
{
	public class HHWarriorsWeapon : HHGameWeapon
	{
		public HHWarriorsWeapon():base()
		{
			
		}
		
		public override void StartFire (byte FireModeNum)
		{
			base.StartFire(FireModeNum);
			// Melee weapons keep their facing, and the turn happens after the base StartFire has
			// run.
			if(!bMeleeWeapon&&myGamePawn!=null&&myGamePawn.Enemy!=null)
				myGamePawn.ChangeDirection(myGamePawn.Enemy.Location);
			
		}
		
		public override void InstantFire ()
		{
			Vector2 startTrace = InstantFireStartTrace();	// use weapon's current X and Y position on viewplane
			Vector2 endTrace = InstantFireEndTrace(startTrace);
	
			// check if hit something
			Vector2 physicalFireDirection = GetPhysicalFireDirection();
			// Only the first hitCount entries of the shared buffer belong to this query.
			int hitCount = HHPhysics.OverlapAreaNonAlloc(Instigator,startTrace,endTrace,HHHelper.preallocatedActors );
			for( int loopCounter = 0; loopCounter < hitCount; ++loopCounter )
			{
				// Actors already in HitEnemys are skipped before any team check.
				if(HitEnemys.Contains(HHHelper.preallocatedActors[loopCounter]))
					continue;
				
				// don't hit my self
				if( !Instigator.IsSameTeam(HHHelper.preallocatedActors[loopCounter]) )
				{ ProcessInstantHit( (byte)CurrentFireMode, WeaponFiringNotifyIndex, HHHelper.preallocatedActors[loopCounter], physicalFireDirection, 1 ); }
				else
				{
					// Only same-team actors are recorded here.
					HitEnemys.Add(HHHelper.preallocatedActors[loopCounter]);
				}
			}
		}
		
		public override IProjectile ProjectileFire ()
		{
			// Called before the authority check, so it runs even where no projectile is spawned.
			WeaponFired( CurrentFireMode, Vector3.zero );
			
			// SPAWN ON SERVER SIDE ONLY..
			if( NxHelper.isAuthourity() )
			{
				HHProjectileArchetype projArchetype = GetProjectileArchetype();
				if(projArchetype!=null)
				{
					Vector3 fireStart = ProjectileFireStartTrace(GetMuzzleFlashSockets());	// use weapon's current X and Y position on viewplane
					Vector3 fireEnd = ProjectileFireEndTrace(myGamePawn.Enemy, projArchetype);
					HHProjectile spawnedProjectile = null;
					// With no enemy, Equals on the Type matches exactly. Only the two base classes
					// named below are replaced by their local tracer or parabola types, and any
					// other class is spawned through the archetype.
					if(myGamePawn.Enemy==null)
					{		
						//无敌人是激活尾迹弹道
						if(projArchetype.ProjectileClass.Equals(typeof(HHProj_TracerBase)))
						{
							spawnedProjectile = NxHelper.SpawnLocal<HHProj_Tracer>(fireStart,Quaternion.identity,Instigator);
						}
						else if(projArchetype.ProjectileClass.Equals(typeof(HHProj_ParabolaBase)))
						{
							spawnedProjectile = NxHelper.SpawnLocal<HHProj_Parabola>(fireStart,Quaternion.identity,Instigator);
						}		
						else
						{
							spawnedProjectile = projArchetype.SpawnProjectile( fireStart, Quaternion.identity, Instigator);
						}
					}
					else
					{
						//追踪弹道
						spawnedProjectile = projArchetype.SpawnProjectile( fireStart, Quaternion.identity, Instigator);
					}
					if( spawnedProjectile != null )
					{
						spawnedProjectile.thisProjectileArchetype = projArchetype;
						// The offset from start to end is passed as given, together with the
						// enemy, which may be null.
						spawnedProjectile.Init(fireEnd - fireStart, myGamePawn.Enemy, fireEnd);
						// Damage falls back to 1 when myGamePawn converts to false.
						spawnedProjectile.Damage = (float)(myGamePawn?myGamePawn.TotalAttackPower:1);	//getting damage value including weapon data and upgades
						spawnedProjectile.MyDamageType = GetDamageType((byte)CurrentFireMode, WeaponFiringNotifyIndex);
						return spawnedProjectile;
					}
				}
			}
			// Reached when not on the authority, when there is no archetype, or when spawning
			// returned null.
			return null;
		}
		
	}
}
