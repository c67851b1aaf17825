/*
 * Runs a melee special move that damages non-team actors inside a circle. One burst at full
 * DamageRadius fires on each animation notify event. Between events, each notify tick fires a ring
 * that grows from the pawn's collision radius to DamageRadius over the notify's duration. The ring
 * is centred on a muzzle point fixed once per pulse, or on the pawn itself for around-range
 * skills. HitEnemys is cleared at the start and end of the move, and actors already in it are
 * skipped by every overlap pass. All passes share the preallocated actor buffer filled by
 * HHPhysics.OverlapCircleNonAlloc.
 */
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HSM_Thunderclap : HSM_SpecialMeleeAttack
	{
		/// <summary>
		/// A zero vector means "not yet computed". It is recomputed on the next tick after being
		/// reset.
		/// </summary>
		private Vector3 MuzzleFlashSocket;
		private Vector3 FireDir;
		private float CheckRadius;
		/// <summary>
		/// Captured in CacheOwner, so the growing ring always starts at the owner's collision
		/// radius.
		/// </summary>
		private float InitialCheckRadius;
		/// <summary>
		/// Time accumulated across ticks since the last event or move start, and used as the lerp
		/// input for CheckRadius.
		/// </summary>
		private float accumEventTimer;

		public override void CacheOwner(HHGamePawn InPawn)
		{
			base.CacheOwner(InPawn);
			InitialCheckRadius = InPawn.GetCollisionRadius();
		}

		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			// Clears the skip list before the base start runs, so a new use of the move can hit
			// actors listed by the previous one.
			HitEnemys.Clear();

			HHPawnOwner.ChangeDirection();

			base.SpecialMoveStarted(bForced, PrevMove);

			// The timed inventory is applied only when this skill is not a power-down timed
			// inventory.
			if (!bIsPowerdownTimedInventory)
			{
				ApplyTimedInventory(HHPawnOwner);
			}

			CheckRadius = InitialCheckRadius;
			accumEventTimer = 0.0f;
			MuzzleFlashSocket = Vector3.zero;
		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			HitEnemys.Clear();
			accumEventTimer = 0.0f;
			MuzzleFlashSocket = Vector3.zero;

			base.SpecialMoveEnded(PrevMove, NextMove);
		}

		/// <summary>
		/// The timer advances before the owner and weapon guard, so time still accumulates on ticks
		/// that fire nothing.
		/// </summary>
		protected override void NotifyTick(int NotifyIndex, float AnimCurrentTime, float AnimTimeStep, float InTotalDuration)
		{
			accumEventTimer += AnimTimeStep;

			if (HHPawnOwner == null || HHPawnOwner.myWeapon == null)
			{
				return;
			}

			if (HHPawnOwner.WorldInfo == null)
			{
				HHPawnOwner.WorldInfo = Telnolor.Core.NxSingleton<Telnolor.Core.NxWorldInfo>.instance;
			}

			// Mathf.Lerp clamps the fraction to 0..1. With a start radius of 0.5, DamageRadius 3,
			// duration 1 and 0.4 elapsed, the radius is 0.5 + 2.5 × 0.4 = 1.5, and it stays at 3
			// once the duration has passed.
			CheckRadius = Mathf.Lerp(InitialCheckRadius, DamageRadius, accumEventTimer / InTotalDuration);

			if ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType == SkillRangeType.SR_AROUND)
			{
				InstantFireThunderclapAroundPersist(base.GetDamageType(NotifyIndex));
			}
			else
			{
				InstantFireThunderclapPersist(base.GetDamageType(NotifyIndex));
			}
		}

		private void InstantFireThunderclapPersist(string DamageType)
		{
			if (HHPawnOwner.WorldInfo == null)
				return;

			// The start point is traced once per pulse and reused, so the ring stays put even if
			// the pawn moves during the pulse.
			if (Telnolor.Helper.MathHelperInternal.IsZero(MuzzleFlashSocket))
			{
				MuzzleFlashSocket = InstantFireStartTrace(0.0f);
			}

			FireDir = GetPhysicalFireDirection();

			int hitCount = Telnolor.HiddenHeart.HHPhysics.OverlapCircleNonAlloc(MuzzleFlashSocket, CheckRadius, Telnolor.HiddenHeart.HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
			for (int i = 0; i < hitCount; i++)
			{
				// Listed actors are skipped. Teammates are added below, so each later tick ignores
				// them without testing the team again.
				if (HitEnemys.Contains(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i]))
					continue;

				if (!HHPawnOwner.IsSameTeam(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i]))
				{
					ProcessInstantHit(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i], FireDir, 1, DamageType);
				}
				else
				{
					HitEnemys.Add(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i]);
				}
			}
		}

		private void InstantFireThunderclapAroundPersist(string DamageType)
		{
			if (HHPawnOwner.WorldInfo == null)
				return;

			FireDir = GetPhysicalFireDirection();

			// Around-range skills centre the ring on the pawn's current location each tick instead
			// of on a fixed muzzle point.
			int hitCount = Telnolor.HiddenHeart.HHPhysics.OverlapCircleNonAlloc(HHPawnOwner.Location, CheckRadius, Telnolor.HiddenHeart.HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
			for (int i = 0; i < hitCount; i++)
			{
				if (HitEnemys.Contains(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i]))
					continue;

				if (!HHPawnOwner.IsSameTeam(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i]))
				{
					ProcessInstantHit(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i], FireDir, 1, DamageType);
				}
				else
				{
					HitEnemys.Add(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i]);
				}
			}
		}

		/// <summary>
		/// Resetting the timer and the muzzle point here restarts the growing ring from its initial
		/// radius after each burst.
		/// </summary>
		protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
		{
			accumEventTimer = 0.0f;
			MuzzleFlashSocket = Vector3.zero;

			if (HHPawnOwner == null || HHPawnOwner.myWeapon == null)
			{
				return;
			}

			InstantFireThunderclap(GetDamageType(NotifyIndex));
		}

		private void InstantFireThunderclap(string DamageType)
		{
			// The burst starts from the pawn's "Thunderclap" socket, traced through the projectile
			// start trace, and always uses the full DamageRadius.
			Vector3 SfxSocketLoc = base.ProjectileFireStartTrace(HHPawnOwner.GetSocket( "Thunderclap" ));
			Vector3 InFireDir = GetPhysicalFireDirection();

			int hitCount = Telnolor.HiddenHeart.HHPhysics.OverlapCircleNonAlloc(SfxSocketLoc, DamageRadius, Telnolor.HiddenHeart.HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
			for (int i = 0; i < hitCount; i++)
			{
				if (HitEnemys.Contains(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i]))
					continue;

				if (!HHPawnOwner.IsSameTeam(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i]))
				{
					ProcessInstantHit(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i], InFireDir, 1, DamageType);
				}
				else
				{
					HitEnemys.Add(Telnolor.HiddenHeart.HHHelper.preallocatedActors[i]);
				}
			}
		}
	}
}
