/*
 * Runs a spell special move that drops damage at a series of spots fixed when the move starts.
 * Each notify event uses the next spot. If the projectile's flight asset is a Spine animation, it
 * spawns a damage actor there; otherwise it deals radius damage and plays the explosion effect and
 * sound on the spot. With a non-zero sequence interval, the spots step outward along x in the
 * pawn's facing. With a zero interval, they are random: inside SkillRange around the pawn for
 * around-range skills, or anywhere inside the level bounds otherwise. SeqIntervalIndex is the
 * shared cursor.
 */
using System.Collections.Generic;
using UnityEngine;

using NxHelper = Telnolor.Helper.NxHelper;

namespace Telnolor.HiddenHeart
{
	using CombatHitInfo = HHHitInfo;

	public class HSM_WrathoftheForest : HSM_SpellMagicBase
	{
		private List<Vector3> SpawnLocations = new List<Vector3>();
		/// <summary>
		/// Every overlapped actor from TakeDamage is appended here, and the list is cleared at the
		/// start and end of the move.
		/// </summary>
		protected List<Telnolor.Core.NxActor> HitEnemys = new List<Core.NxActor>();
		// For delayed fire
		private int SeqIntervalIndex;

		/// <summary>
		/// Returns 0 without a skill archetype, which switches the spot rule to random placement.
		/// </summary>
		private float SeqInterval
		{
			get
			{
				if (SkillInventory != null && SkillInventory.thisSkillInventoryArchetype != null)
				{
					return SkillInventory.thisSkillInventoryArchetype.SeqInterval;
				}
				else
				{
					return 0.0f;
				}
			}
		}

		public override bool RequireTarget
		{
			get
			{
				// Once any notify has used a spot, the move reports that it needs a target,
				// whatever the range type.
				if (SeqIntervalIndex > 0)
				{
					return true;
				}

				switch ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType)
				{
				case SkillRangeType.SR_SPREAD:
					return false;
				case SkillRangeType.SR_AROUND:
					return true;
				case SkillRangeType.SR_EXPLOSIVE:
					return false;
				}

				return false;
			}
		}

		private void PreCalcSpawnLocation()
		{
			SpawnLocations.Clear();
			SeqIntervalIndex = 0;

			float PawnRadius = HHPawnOwner.GetCollisionRadius();
			// The interval is scaled to world units and negated when the pawn is flipped, so the
			// sign gives the stepping direction.
			float SeqInter = SeqInterval * HHGame.MakePixelPerfectUnit * (HHPawnOwner.IsFlip ? -1 : 1);

			// One spot is made per animation notify, so NotifyEvent runs out of spots exactly when
			// the notifies run out.
			for (int i = 0; i < NumNotifies; i++)
			{
				Vector3 SLoc = HHPawnOwner.Location;

				if (SeqInter == 0.0f)
				{
					if ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType == SkillRangeType.SR_AROUND)
					{
						// Spots are random inside a circle of radius SkillRange on x/y around the
						// pawn. Z copies y and the result is passed through RestrictLocation.
						SLoc = Telnolor.Core.NxWorldInfo.Random.insideUnitCircle * SkillRange;
						SLoc.x += HHPawnOwner.Location.x;
						SLoc.y += HHPawnOwner.Location.y;
						SLoc.z = SLoc.y;
						SLoc = HHAIController.RestrictLocation(SLoc);
					}
					else
					{
                        SLoc = Telnolor.HiddenHeart.Level.HHLevelManager.GetBoundsInside();
					}
				}
				else
				{
					SeqIntervalIndex++;

					// The first step clears the pawn's radius and each step adds one interval.
					// With radius 0.5 and interval 2, x moves by 2.5, 4.5, 6.5; flipped, it moves
					// by -2.5, -4.5, -6.5.
					SLoc.x += PawnRadius * Mathf.Sign(SeqInter) + SeqInter * SeqIntervalIndex;
					SLoc.z = SLoc.y;
				}

				SpawnLocations.Add(SLoc);
			}

			// Resets the cursor so the first NotifyEvent uses SpawnLocations[0].
			SeqIntervalIndex = 0;
		}

		public override System.Type AICommandClass
		{
			get
			{
				return Telnolor.HiddenHeart.HHHelper.AICmd_Skill_WrathoftheForestClass;
			}
		}

		protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
		{
			if (thisProjectileArchetype == null || thisProjectileArchetype.ProjectileClass == null)
			{
				return;
			}

			// Notifies past the prepared count do nothing, as does any notify while the projectile
			// archetype or class is missing.
			if (SpawnLocations.Count <= SeqIntervalIndex)
			{
				return;
			}

			Vector3 SpawnLoc = SpawnLocations[SeqIntervalIndex];
			SeqIntervalIndex++;

			if (HHHelper.IsSpineAnimationAsset(thisProjectileArchetype.ProjFlightPackage))
			{
				// Spine-based projectiles are handled by a spawned damage actor, which gets the
				// owner's attack power and enemy. No immediate damage or explosion is applied
				// here.
				Telnolor.HiddenHeart.Level.HHDamageActor.CreateInstance(HHPawnOwner, SpawnLoc, SkillInventory, HHPawnOwner.TotalAttackPower, base.GetDamageType(NotifyIndex), HHPawnOwner.Enemy);
			}
			else
			{
				TakeDamage(SpawnLoc, base.GetDamageType(NotifyIndex));

				SpawnExplosionEffects(SpawnLoc, Vector3.up);
			}
		}

		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			HitEnemys.Clear();

			// The owner turns only for stepped spots. This happens before PreCalcSpawnLocation
			// reads IsFlip for the stepping sign.
			if (SeqInterval != 0.0f)
			{
				HHPawnOwner.ChangeDirection();
			}

			base.SpecialMoveStarted(bForced, PrevMove);

			// Spots are built after the base start has run, so they use the owner's state at that
			// point.
			PreCalcSpawnLocation();
		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			SpawnLocations.Clear();
			HitEnemys.Clear();
			SeqIntervalIndex = 0;

			base.SpecialMoveEnded(PrevMove, NextMove);
		}

		private void SpawnExplosionEffects(Vector3 HitLocation, Vector3 HitNormal)
		{
			if (thisProjectileArchetype != null)
			{
				Telnolor.Engine.Effects.NxEmitterBase P_ProjExplosion = thisProjectileArchetype.P_ProjExplosion;
				if (P_ProjExplosion != null)
				{
					// The archetype's emitter is reused directly. It is detached, moved to the hit
					// point, and given 180° of yaw when the pawn is flipped.
					P_ProjExplosion.transform.parent = null;
					P_ProjExplosion.transform.position = HitLocation;
					P_ProjExplosion.transform.rotation = Quaternion.Euler(P_ProjExplosion.transform.rotation.eulerAngles + Vector3.up * (HHPawnOwner.IsFlip ? 180 : 0));
					P_ProjExplosion.ActivateSystem();
				}

				// The explosion sound plays only when the SFX volume setting is above zero, and
				// then at that volume.
				if (Telnolor.Helper.Singleton<Networks.HHPlayerSetting>.instance.VolumeSFX > 0.0f && thisProjectileArchetype.ExplosionSound != null)
				{
					AudioSource.PlayClipAtPoint(thisProjectileArchetype.ExplosionSound, HitLocation, Telnolor.Helper.Singleton<Networks.HHPlayerSetting>.instance.VolumeSFX);
				}
			}
		}

		public void TakeDamage(Vector3 HitLocation, string DamageType)
		{
			// The archetype's damage radius is scaled to world units with the same factor used for
			// the spot interval.
			float TmpDamageRadius = thisProjectileArchetype.DamageRadius * HHGame.MakePixelPerfectUnit;

			// Get damage from owner pawn
			int iDamage = HHPawnOwner.TotalAttackPower;

			int hitCount = Telnolor.HiddenHeart.HHPhysics.OverlapCircleNonAlloc(HitLocation, TmpDamageRadius, Telnolor.HiddenHeart.HHHelper.preallocatedActors, float.MinValue, float.MaxValue);

			// Returns before building hit info when nothing overlaps.
			if (hitCount == 0)
				return;

			CombatHitInfo hinfo = new CombatHitInfo();

			hinfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
			hinfo.ImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
			// The critical impact effect is set to the normal impact effect, so both look the
			// same.
			hinfo.CriticalImpactEffect = thisSkillInventoryArchetype.ImpactEffect;

			for (int i = 0; i < hitCount; i++)
			{
				Telnolor.Core.NxActor Victim = Telnolor.HiddenHeart.HHHelper.preallocatedActors[i];

				// Damage goes only to non-null projectile targets that are not on the owner's
				// team, with a fixed momentum argument of 1000.
				if (Victim != null && Victim.bProjTarget && !WorldInfo.GameInfo.OnSameTeam(Victim, HHPawnOwner))
				{
					Victim.TakeRadiusDamage(HHPawnOwner.Controller, iDamage, TmpDamageRadius,
					DamageType, 1000.0f, HitLocation, false, HHPawnOwner, hinfo);
				}

				HitEnemys.Add(Victim);
			}
		}
	}
}
