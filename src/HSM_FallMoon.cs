/*
 * Fires falling projectiles or direct damage actors at enemies on each animation notify of the
 * skill. In the two area range types, NotifyEvent keeps calling FindEnemy, which walks the global
 * pawn list and returns the first live opposing pawn not yet in HitEnemy, adding it there so each
 * pass in the same notify picks a different pawn. HitEnemy is cleared after every area notify and
 * at the start and end of the move. Other range types fire once per notify, at the controller's
 * valid enemy or at the first pawn FindEnemy finds. A projectile starts above the camera's top
 * edge, shifted sideways by its motion type.
 */
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HSM_FallMoon : HSM_SpellMagicBase
	{
		/// <summary>
		/// Screen height times this gives a 45 degree slant, e.g. a screen height of 10 starts the
		/// projectile 7.07 units to the side of the target.
		/// </summary>
		private const float Cos045 = 0.707f;

		private Vector3 ProjectileFireStartTrace = Vector3.zero,
				ProjectileFireEndTrace = Vector3.zero;

		/// <summary>
		/// Pawns already chosen in the current notify, so FindEnemy skips them until the list is
		/// cleared.
		/// </summary>
		private List<NxGamePawn> HitEnemy = new List<NxGamePawn>();

		/// <summary>
		/// Area skills pick their own targets from the pawn list, so only the other range types
		/// need a target first.
		/// </summary>
		public override bool RequireTarget
		{
			get
			{
				switch ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType)
				{
					case SkillRangeType.LocalArea:
					case SkillRangeType.Area: return false;
				}
				return true;
			}
		}

		public override Type AICommandClass
		{
			get
			{
				return HHHelper.AICmd_Skill_FallMoonClass;
			}
		}

		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			// Start from an empty list so hits from an earlier cast do not exclude pawns now.
			HitEnemy.Clear();
			HHPawnOwner.ChangeDirection();
			// A power-down timed inventory goes onto each projectile below instead of onto the
			// owner.
			if (!bIsPowerdownTimedInventory)
			{
				ApplyTimedInventory(HHPawnOwner);
			}
			base.SpecialMoveStarted(bForced, PrevMove);
		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			HitEnemy.Clear();
			base.SpecialMoveEnded(PrevMove, NextMove);
		}


		protected override void NotifyTick(int NotifyIndex, float AnimCurrentTime, float AnimTimeStep, float InTotalDuration)
		{
			NotifyEvent(NotifyIndex, AnimCurrentTime);
		}

		protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
		{
			if (HHPawnOwner == null || HHPawnOwner.Controller == null)
			{
				return;
			}
			if (thisProjectileArchetype == null || thisProjectileArchetype.ProjectileClass == null)
			{
				return;
			}


			// Stays true only for area types; the loop then ends when FindEnemy runs out of pawns
			// and returns null.
			bool bMoreEnemy = true;

			do
			{
				NxActor targetEnemy = null;

				switch ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType)
				{
					case SkillRangeType.LocalArea:
						// LocalArea limits the search to DamageRadius; Area passes 0, which
						// FindEnemy treats as no distance limit.
						targetEnemy = FindEnemy(DamageRadius);
						break;
					case SkillRangeType.Area:
						targetEnemy = FindEnemy(0f);
						break;
					default:
						// Single-target types fire once: at the controller's enemy if valid, else
						// at the first pawn FindEnemy finds.
						if (!HHPawnOwner.Controller.HasValidEnemy())
						{
							targetEnemy = FindEnemy(0f);
						}
						else
						{
							targetEnemy = HHPawnOwner.Enemy;
						}
						bMoreEnemy = false;
						break;
				}
				if (targetEnemy == null)
				{
					break;
				}

				// In a do-while, continue jumps to the bMoreEnemy test; the skipped pawn is
				// already in HitEnemy, so area loops move on to the next pawn.
				if (targetEnemy is NxGamePawn && ((NxGamePawn)targetEnemy).AtOutsideOfWorld())
				{
					// hidden enemy case
					continue;
				}

				ProjectileFireEndTrace = ((NxActorBase)targetEnemy).Location;
				// The target's depth is set equal to its y.
				ProjectileFireEndTrace.z = ProjectileFireEndTrace.y;

				// A spine flight asset with no explosion package spawns a damage actor right at
				// the target, with no flight.
				if (HHHelper.IsSpineAnimationAsset(thisProjectileArchetype.ProjFlightPackage) && string.IsNullOrEmpty(thisProjectileArchetype.ProjExplosionPackage))
				{
					HHDamageActor.CreateInstance(HHPawnOwner, ProjectileFireEndTrace, SkillInventory, HHPawnOwner.TotalAttackPower, GetDamageType(NotifyIndex), targetEnemy);
				}
				else
				{
					// The start height is the camera's top edge plus minOrthographicSize, above
					// the visible area.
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
							// Picks either diagonal side at random for each projectile.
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

						// The flight vector is end minus start; the owner's Enemy is passed as
						// target even when an area search chose another pawn.
						SpawnedProjectile.Init(ProjectileFireEndTrace - ProjectileFireStartTrace, HHPawnOwner.Enemy, ProjectileFireEndTrace);
						SpawnedProjectile.Damage = HHPawnOwner.TotalAttackPower;
					}
				}
			}
			while (bMoreEnemy);

			// Only area types clear here, so the next notify can hit the same pawns again.
			switch ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType)
			{
				case SkillRangeType.LocalArea:
				case SkillRangeType.Area:
					HitEnemy.Clear();
					break;
			}
		}

		/// <summary>
		/// Returns null when the list holds no pawn that passes every test below.
		/// </summary>
		private NxGamePawn FindEnemy(float checkDistance)
		{
			Vector3 selfLocation = ((NxActorBase)HHPawnOwner).Location;
			for (NxGamePawn enemy = NxGamePawn.AllPawns; enemy != null; enemy = enemy.NextPawn)
			{
				if (HHPawnOwner == enemy ||
						WorldInfo.GameInfo.OnSameTeam(HHPawnOwner, enemy) ||
						((NxActor)enemy).bDeleteMe || enemy.Health <= 0 || enemy.Controller == null ||
						((NxActor)enemy).bDeleteMe || enemy.Controller.IsDead())
				{
					// NOP
					continue;
				}

				// SizeSquared2D is compared with the radius squared, so pawns up to the radius
				// away are admitted.
				if (checkDistance > 0 && MathHelperInternal.SizeSquared2D(selfLocation - ((NxActorBase)enemy).Location) > checkDistance * checkDistance)
				{
					// NOP
					continue;
				}

				// Keeps one pawn from being chosen twice before HitEnemy is cleared.
				if (HitEnemy.Contains(enemy))
				{
					// NOP
					continue;
				}
				HitEnemy.Add(enemy);
				return enemy;
			}
			return null;
		}
	}
}
