/*
 * Fires a tracer projectile from the weapon's muzzle on each animation notify. The enemy's
 * location at move start is saved and used as the aim point whenever the enemy is gone at fire
 * time. Firing happens only in a team game with a projectile archetype and a weapon.
 */
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using System;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HSM_MouseTrap : HSM_SpecialAttackBase
	{
		private Vector3 LastEnemyLocation;

		public override Type AICommandClass
		{
			get
			{
				return HHHelper.AICmd_Skill_RangeAttackClass;
			}
		}

		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			HHPawnOwner.ChangeDirection();
			base.SpecialMoveStarted(bForced, PrevMove);
			if (!bIsPowerdownTimedInventory)
			{
				ApplyTimedInventory(HHPawnOwner);
			}
			// The owner must have an Enemy when the move starts; this location is the fallback aim
			// point.
			LastEnemyLocation = HHPawnOwner.Enemy.Location;
		}

		protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
		{
			HHTeamGame teamGame = NxSingleton<NxWorldInfo>.instance.GameInfo as HHTeamGame;

			// NOP
			if (teamGame == null || thisProjectileArchetype == null ||
				thisProjectileArchetype.ProjectileClass == null || HHPawnOwner.myWeapon == null)
			{
				return;
			}

			ProjectileFire(GetDamageType(NotifyIndex));
		}

		protected virtual NxProjectile ProjectileFire(string DamageType)
		{
			return ProjectileFire(DamageType, HHPawnOwner.myWeapon.GetMuzzleFlashSockets());
		}

		protected virtual NxProjectile ProjectileFire(string DamageType, Transform MuzzleFlashSocket)
		{
			NxActor targetEnemy = HHPawnOwner.Enemy;
			Vector3 spawnMuzzleLocation = ProjectileFireStartTrace(MuzzleFlashSocket);

			// Falls back to the saved point when targetEnemy tests false.
			Vector3 FireEndTraceWithVariance = (targetEnemy) ? targetEnemy.Location : LastEnemyLocation;

			// Spawn a projectile
			HHProjectile SpawnProj = NxHelper.SpawnLocal<HHProj_TracerExt>(spawnMuzzleLocation, Quaternion.identity, HHPawnOwner, NetworkViewID.unassigned);
			if (SpawnProj != null)
			{
				SpawnProj.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
				SpawnProj.thisProjectileArchetype = thisProjectileArchetype;
				SpawnProj.MyDamageType = DamageType;
				if (bIsPowerdownTimedInventory)
				{
					SpawnProj.timedInventoryArchetype = SkillInventory.timedInventoryArchetype;
				}

				// A null target makes the tracer fly to the point rather than follow a pawn.
				SpawnProj.Init(FireEndTraceWithVariance - spawnMuzzleLocation, null, FireEndTraceWithVariance);
				SpawnProj.Damage = HHPawnOwner.TotalAttackPower;

				return SpawnProj;
			}
			return null;
		}
	}
}
