/*
 * Drops a sequence of meteors, one per animation notify. At move start PreCalcSpawnLocation fills
 * SpawnLocations with one point per notify: random points near the owner or anywhere in level
 * bounds when SeqInterval is zero, or a line stepping away in the owner's facing direction
 * otherwise. Each NotifyEvent then takes the next point, using SeqIntervalIndex as its cursor, and
 * spawns a damage actor there or a projectile falling from above the camera. A nonzero cursor
 * marks the shower as in progress for RequireTarget.
 */
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HSM_MeteorShower : HSM_SpellMagicBase
	{
		/// <summary>
		/// Screen height times this gives a 45 degree slant for diagonal projectiles.
		/// </summary>
		private const float Cos045 = 0.707f;

		private int SeqIntervalIndex;
		private List<Vector3> SpawnLocations = new List<Vector3>();

		private Vector3 ProjectileFireStartTrace = Vector3.zero,
			ProjectileFireEndTrace = Vector3.zero;

		/// <summary>
		/// 0 when no skill archetype is set, which selects the scattered shower layout.
		/// </summary>
		private float SeqInterval
		{
			get
			{
				if (SkillInventory != null && SkillInventory.thisSkillInventoryArchetype != null)
				{
					return SkillInventory.thisSkillInventoryArchetype.SeqInterval;
				}
				return 0f;
			}
		}

		public override bool RequireTarget
		{
			get
			{
				// This represents that this skill is still activated.
				if (SeqIntervalIndex > 0)
				{
					return true;
				}

				// Only LocalArea needs a target before starting; Line, Area and any other type do
				// not.
				switch ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType)
				{
					case SkillRangeType.Line:
						return false;
					case SkillRangeType.LocalArea:
						return true;
					case SkillRangeType.Area:
						return false;
				}
				return false;
			}
		}

		public override Type AICommandClass
		{
			get
			{
				return HHHelper.AICmd_Skill_MeteorShowerClass;
			}
		}

		private void PreCalcSpawnLocation()
		{
			SpawnLocations.Clear();

			SeqIntervalIndex = 0;

			float hitbox = HHPawnOwner.GetCollisionRadius();
			// Negative when the owner is flipped, so the line runs the way it faces.
			float moveUnit = SeqInterval * HHGame.MakePixelPerfectUnit * (HHPawnOwner.IsFlip ? -1 : 1);

			for (int idx = 0; idx < NumNotifies; ++idx)
			{
				Vector3 tmpVec = HHPawnOwner.Location;

				// SeqInterval 0 == meteor shower
				if (moveUnit == 0f)
				{
					if (SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.LocalArea)
					{
						// A random point within SkillRange of the owner, with depth equal to y,
						// pulled back by RestrictLocation.
						tmpVec = NxWorldInfo.Random.insideUnitCircle * SkillRange;
						tmpVec.x += HHPawnOwner.Location.x;
						tmpVec.y += HHPawnOwner.Location.y;
						tmpVec.z = tmpVec.y;
						tmpVec = HHAIController.RestrictLocation(tmpVec);
					}
					else
					{
						// Area skills use any point HHLevelManager gives inside the level bounds.
						tmpVec = HHLevelManager.GetBoundsInside();
					}
				}
				else
				{
					SeqIntervalIndex++;
					// E.g. with moveUnit -2 and hitbox 0.5, the first point is 2.5 and the second
					// 4.5 to the left of the owner, starting just past its collision edge.
					tmpVec.x += (Mathf.Sign(moveUnit) * hitbox) + (moveUnit * SeqIntervalIndex);
					tmpVec.z = tmpVec.y;
				}
				SpawnLocations.Add(tmpVec);
			}

			// The counter was only used for stepping, so it is reset to act as the read cursor
			// from 0.
			SeqIntervalIndex = 0;
		}

		protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
		{
			if (thisProjectileArchetype == null || thisProjectileArchetype.ProjectileClass == null)
			{
				return;
			}

			// Notifies beyond the precomputed points do nothing.
			if (SpawnLocations.Count <= SeqIntervalIndex)
			{
				return;
			}

			ProjectileFireEndTrace = SpawnLocations[SeqIntervalIndex];
			SeqIntervalIndex++;

			if (HHHelper.IsSpineAnimationAsset(thisProjectileArchetype.ProjFlightPackage) &&
				string.IsNullOrEmpty(thisProjectileArchetype.ProjExplosionPackage))
			{
				HHDamageActor.CreateInstance(HHPawnOwner, ProjectileFireEndTrace, SkillInventory, HHPawnOwner.TotalAttackPower, GetDamageType(NotifyIndex), HHPawnOwner.Enemy);
			}
			else
			{
				ProjectileFireStartTrace.y = HHNetworkPlayer.LocalPC.CameraBoundaryRightTop.y + HHNetworkPlayer.LocalPC.minOrthographicSize;
				ProjectileFireStartTrace.z = ProjectileFireEndTrace.z;

				switch ((ProjectileMotionType)thisProjectileArchetype.Motion)
				{
					case ProjectileMotionType.ParabolicDiagonalL:
						ProjectileFireStartTrace.x = ProjectileFireEndTrace.x - (HHGame.cachedScreenHeight * Cos045);
						break;
					case ProjectileMotionType.ParabolicDiagonalR:
						ProjectileFireStartTrace.x = ProjectileFireEndTrace.x + (HHGame.cachedScreenHeight * Cos045);
						break;
					case ProjectileMotionType.ParabolicDiagonalRL:
						if (NxWorldInfo.Random.value > 0.5f)
						{
							ProjectileFireStartTrace.x = ProjectileFireEndTrace.x - (HHGame.cachedScreenHeight * Cos045);
						}
						else
						{
							ProjectileFireStartTrace.x = ProjectileFireEndTrace.x + (HHGame.cachedScreenHeight * Cos045);
						}
						break;
					case ProjectileMotionType.Parabolic:
					case ProjectileMotionType.Vertical:
						ProjectileFireStartTrace.x = ProjectileFireEndTrace.x;
						break;
				}

				// Spawn a projectile
				HHProjectile SpawnedProjectile = thisProjectileArchetype.SpawnProjectile(ProjectileFireStartTrace, Quaternion.identity, HHPawnOwner);
				if (SpawnedProjectile != null)
				{
					SpawnedProjectile.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
					SpawnedProjectile.thisProjectileArchetype = thisProjectileArchetype;
					SpawnedProjectile.MyDamageType = GetDamageType(NotifyIndex);

					if (bIsPowerdownTimedInventory)
					{
						SpawnedProjectile.timedInventoryArchetype = SkillInventory.timedInventoryArchetype;
					}

					SpawnedProjectile.Init(ProjectileFireEndTrace - ProjectileFireStartTrace, HHPawnOwner.Enemy, ProjectileFireEndTrace);
					SpawnedProjectile.Damage = HHPawnOwner.TotalAttackPower;
				}
			}
		}

		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			// Only the line layout depends on facing, so turning is skipped for the scattered
			// shower.
			if (SeqInterval != 0f)
			{
				HHPawnOwner.ChangeDirection();
			}
			base.SpecialMoveStarted(bForced, PrevMove);
			// Runs after the base start and sizes the list from NumNotifies.
			PreCalcSpawnLocation();
		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			// Empties the list and resets the cursor so RequireTarget no longer reports an active
			// shower.
			SpawnLocations.Clear();
			SeqIntervalIndex = 0;
			base.SpecialMoveEnded(PrevMove, NextMove);
		}
	}
}
