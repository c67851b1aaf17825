/*
 * Base melee skill. Animation notifies go to NotifyEvent, which picks a hit shape from the
 * archetype's range type and passes each opposing actor found to ProcessInstantHit; that method
 * builds the hit info and calls TakeDamage with the owner's attack power. HitEnemys is cleared
 * when the move starts and ends. Each sweep adds every same-team actor it meets to HitEnemys so
 * later sweeps skip them, but leaves damaged opposing actors out of it. OnSkillInventoryUpdate
 * sizes DamageRadius and reads muzzle socket names, and the sweeps use those values. Sweeps share
 * the HHHelper.preallocatedActors buffer.
 */
using System;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.HiddenHeart.SpineExtends;
using UnityEngine;
using Spine;

namespace Telnolor.HiddenHeart {
	public class HSM_SpecialMeleeAttack : HSM_SpecialAttackBase {
		#region Exposed Variables
		/// <summary>
		/// Filled from the MuzzleFlashSocket option in OnSkillInventoryUpdate; it stays null when
		/// that option is absent.
		/// </summary>
		protected string[] MuzzleFlashSocketNames;
		#endregion

		#region Internals
		/// <summary>
		/// Actors the current use should skip. It is cleared at the start and end of the move.
		/// </summary>
		protected List<NxActor> HitEnemys = new List<NxActor>();
		#endregion

		#region Constructors
		public HSM_SpecialMeleeAttack()
			: base() {
		}
		#endregion

		#region Properties
		/// <summary>
		/// 반드시 대상이 필요하지 않은 Skill은 무시하도록 처리했다.
		/// </summary>
		public override bool RequireTarget { get { 
			// Melee, Area, AreaOfFront and Start need a target; Whole and any other value do not.
			switch((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType) {
				case SkillRangeType.Melee:
				case SkillRangeType.Area:				
				case SkillRangeType.AreaOfFront:
				case SkillRangeType.Start:
					return true;
				case SkillRangeType.Whole:
					return false;
			}
			return false;
		} }
		public override Type AICommandClass { get { return HHHelper.AICmd_Skill_MeleeAttackClass; } }
		#endregion

		public bool HasMuzzleFlashSocket() {
			return MuzzleFlashSocketNames != null;
		}
		public string GetMuzzleFlashSocketName(int NotifyIndex) {
			if (MuzzleFlashSocketNames == null)
				return "FirePoint";
			// An out-of-range index falls back to the last name. For example, with names {A, B},
			// index 5 or -1 gives B.
			if (NotifyIndex < 0 || MuzzleFlashSocketNames.Length <= NotifyIndex)
				return MuzzleFlashSocketNames[MuzzleFlashSocketNames.Length - 1];
			return MuzzleFlashSocketNames[NotifyIndex];
		}

		protected override void OnSkillInventoryUpdate() {
			base.OnSkillInventoryUpdate();

			// Area and AreaOfFront widen DamageRadius by 1.5 times the collision radius; for
			// example, radius 4 with collision radius 1 gives 5.5. Melee with no radius set uses
			// weapon range plus collision radius.
			if ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType == SkillRangeType.Area) {
				DamageRadius += HHPawnOwner.GetCollisionRadius() * 1.5f;
			} else if ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType == SkillRangeType.AreaOfFront) {
				DamageRadius += HHPawnOwner.GetCollisionRadius() * 1.5f;
			} else if ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType == SkillRangeType.Melee && DamageRadius == 0f) {
				DamageRadius = HHPawnOwner.GetWeaponRange() + HHPawnOwner.GetCollisionRadius();
			}

			if (NxGameInfo.HasOption(OptionObject, "MuzzleFlashSocket")) {
				string MuzzleFlashSocketList = NxGameInfo.ParseOption(OptionObject, "MuzzleFlashSocket");
				MuzzleFlashSocketNames = HHHelper.ToStringArray(MuzzleFlashSocketList);
			}
		}

		#region Implementations
		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove) {
			// Clearing before the base start lets a new use hit everyone again.
			HitEnemys.Clear();
			HHPawnOwner.ChangeDirection();
			base.SpecialMoveStarted(bForced, PrevMove);
			// The timed inventory is applied at start unless bIsPowerdownTimedInventory is set.
			if (!bIsPowerdownTimedInventory) {
				ApplyTimedInventory(HHPawnOwner);
			}
		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove) {
			HitEnemys.Clear();
			base.SpecialMoveEnded(PrevMove, NextMove);
		}

		protected override void NotifyTick(int NotifyIndex, float AnimCurrentTime, float AnimTimeStep, float InTotalDuration) {
			// Each tick runs the same dispatch as an event, so tick-driven skills sweep every
			// frame, limited only by HitEnemys.
			NotifyEvent(NotifyIndex, AnimCurrentTime);
		}
		protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime) {

			HHTeamGame MyGame = NxWorldInfo.instance.GameInfo as HHTeamGame;
			if (MyGame == null || HHPawnOwner == null || HHPawnOwner.myWeapon == null)
				return;
			if (HHPawnOwner.WorldInfo == null) {
				HHPawnOwner.WorldInfo = NxWorldInfo.instance;
			}
			// Area sweeps a circle around the pawn, Whole reaches every pawn, AreaOfFront sweeps
			// the front area or hits the enemy, and Start sweeps a circle at the muzzle socket.
			// Any other type goes to the virtual InstantFire with the current enemy.
			if ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType == SkillRangeType.Area) {
				InstantFireAround(GetDamageType(NotifyIndex));
			} else if ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType == SkillRangeType.Whole) {
				InstantFireWhole(GetDamageType(NotifyIndex));
			} else if ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType == SkillRangeType.AreaOfFront) {
				InstantFire(GetDamageType(NotifyIndex));
			} else if ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType == SkillRangeType.Start) {
				InstantFire(GetDamageType(NotifyIndex), HHPawnOwner.myWeapon.GetMuzzleFlashSockets(GetMuzzleFlashSocketName(NotifyIndex)));
			} else {
				InstantFire(HHPawnOwner.Enemy, GetDamageType(NotifyIndex));
			}
		}


		/// <summary>
		/// This base version ignores HitActor and sweeps the trace area in front; subclasses may
		/// override it to use the target.
		/// </summary>
		protected virtual void InstantFire(NxActor HitActor, string DamageType) {
			Vector2 TraceStart = InstantFireStartTrace(DamageRadius);
			Vector2 TraceEnd = InstantFireEndTrace(TraceStart, DamageRadius);

			Vector2 FireDir = GetPhysicalFireDirection();
			int ActorCount = HHPhysics.OverlapAreaNonAlloc(HHPawnOwner, TraceStart, TraceEnd, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
			for (int i = 0; i < ActorCount; ++i) {
				if (HitEnemys.Contains(HHHelper.preallocatedActors[i]))
					continue;
				if (!HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HHHelper.preallocatedActors[i], HHPawnOwner)) {
					ProcessInstantHit(HHHelper.preallocatedActors[i], FireDir, 1, DamageType);
				} else {
					HitEnemys.Add(HHHelper.preallocatedActors[i]);
				}
			}
		}

		protected void InstantFire(string DamageType) {
			Vector2 TraceStart = InstantFireStartTrace(DamageRadius);
			Vector2 TraceEnd = InstantFireEndTrace(TraceStart, DamageRadius);

			Vector2 FireDir = GetPhysicalFireDirection();
			// An area sweep runs when radius damage is enabled or there is no enemy; otherwise
			// only the current enemy is hit.
			if (bApplyRadiusDamage || HHPawnOwner.Enemy == null) {
				int ActorCount = HHPhysics.OverlapAreaNonAlloc(HHPawnOwner, TraceStart, TraceEnd, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
				for (int i = 0; i < ActorCount; ++i) {
					if (HitEnemys.Contains(HHHelper.preallocatedActors[i]))
						continue;
					if (!HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HHHelper.preallocatedActors[i], HHPawnOwner)) {
						ProcessInstantHit(HHHelper.preallocatedActors[i], FireDir, 1, DamageType);
					} else {
						HitEnemys.Add(HHHelper.preallocatedActors[i]);
					}
				}
			} else {
				ProcessInstantHit(HHPawnOwner.Enemy, FireDir, 1, DamageType);
			}
		}

		protected void InstantFire(string DamageType, Transform MuzzleFlashSocket) {
			Vector3 TraceStart = ProjectileFireStartTrace(MuzzleFlashSocket);
			Vector3 FireDir = GetPhysicalFireDirection();
			// The circle of DamageRadius is centered on the trace start derived from the muzzle
			// socket.
			int ActorCount = HHPhysics.OverlapCircleNonAlloc(TraceStart, DamageRadius, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
			for (int i = 0; i < ActorCount; ++i) {
				if (HitEnemys.Contains(HHHelper.preallocatedActors[i]))
					continue;
				// This sweep checks team through the pawn itself, so it does not read WorldInfo.
				if (!HHPawnOwner.IsSameTeam(HHHelper.preallocatedActors[i])) {
					ProcessInstantHit(HHHelper.preallocatedActors[i], FireDir, 1, DamageType);
				} else {
					HitEnemys.Add(HHHelper.preallocatedActors[i]);
				}
			}
		}

		protected void InstantFireAround(string DamageType) {
			// Nothing is hit without a WorldInfo or with a radius of zero or less.
			if (HHPawnOwner.WorldInfo == null || DamageRadius <= 0f)
				return;

			Vector2 FireDir = GetPhysicalFireDirection();
			int ActorCount = HHPhysics.OverlapCircleNonAlloc(HHPawnOwner.Location, DamageRadius, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
			for (int i = 0; i < ActorCount; ++i) {
				if (HitEnemys.Contains(HHHelper.preallocatedActors[i]))
					continue;
				if (!HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HHHelper.preallocatedActors[i], HHPawnOwner)) {
					ProcessInstantHit(HHHelper.preallocatedActors[i], FireDir, 1, DamageType);
				} else {
					HitEnemys.Add(HHHelper.preallocatedActors[i]);
				}
			}
		}

		protected void InstantFireWhole(string DamageType) {
			Vector2 FireDir = GetPhysicalFireDirection();
			// Walks the linked list of all pawns through NextPawn, with no range limit.
			for (NxGamePawn p = NxGamePawn.AllPawns; p != null; p = p.NextPawn) {
				if (HitEnemys.Contains(p))
					continue;
				if (!HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(p, HHPawnOwner)) {
					// Each target's hit direction points from the owner toward that target,
					// replacing the fire direction.
					FireDir = (p.Location - HHPawnOwner.Location).normalized;
					ProcessInstantHit(p, FireDir, 1, DamageType);
				} else {
					HitEnemys.Add(p);
				}
			}
		}

		protected void InstantFireFront(string DamageType) {
			Vector2 FireDir = GetPhysicalFireDirection();
			float RangeSqr = MathHelperInternal.Squared(DamageRadius);
			for (NxGamePawn p = NxGamePawn.AllPawns; p != null; p = p.NextPawn) {
				if (HitEnemys.Contains(p))
					continue;
				if (!HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(p, HHPawnOwner)) {
					// Pawns behind the firing direction are skipped; a pawn at exactly the owner's
					// x passes either way.
					if(FireDir.x > 0f) {
						if (p.Location.x < HHPawnOwner.Location.x)
							continue;
					} else {
						if (p.Location.x > HHPawnOwner.Location.x)
							continue;
					}
					// Squared distances are compared, so no square root is needed. For example,
					// radius 3 gives 9, and an offset of (2,2) gives 8, which is a hit.
					if(MathHelperInternal.SizeSquared2D(p.Location - HHPawnOwner.Location) > RangeSqr)
						continue;
					ProcessInstantHit(p, FireDir, 1, DamageType);
				} else {
					HitEnemys.Add(p);
				}
			}
		}

		/// <summary>
		/// Returns false only for a null actor. Damage is always the owner's TotalAttackPower,
		/// whatever NumHits is.
		/// </summary>
		protected bool ProcessInstantHit(NxActor HitActor, Vector2 RealTracerDir, int NumHits, string DamageType) {
			int TotalDamage = 0;
			if (HitActor != null) {
				TotalDamage = HHPawnOwner.TotalAttackPower;
				HHHitInfo MyHitInfo;
				MyHitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
				MyHitInfo.ImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
				MyHitInfo.CriticalImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
				NxActor.NxHitInfo HitInfo;
				HitInfo.collider = null;
				HitInfo.normal = RealTracerDir;
				HitInfo.point = Vector3.zero;
				HitInfo.OptionObject = MyHitInfo;
				// Momentum is 100 times the offset from owner to target. For example, a target 2
				// units to the right gets (200,0,0).
				HitActor.TakeDamage(TotalDamage, HHPawnOwner.Controller, Vector3.zero,
					100f * (HitActor.Location - HHPawnOwner.Location), DamageType, HHPawnOwner, ref HitInfo);
				return true;
			} else {
				return false;
			}
		}

		public override void AnimNotify_TakeDamage(HHSpineAnimNotifyScriptable_TakeDamage animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry) {
			// The notify is ignored without data, a socket name or a damage type.
			if (animNotifyData == null || string.IsNullOrEmpty(animNotifyData.Socketname) || string.IsNullOrEmpty(animNotifyData.MyDamageType))
				return;
			
			Vector3 TraceStart = ProjectileFireStartTrace(HHPawnOwner.GetSocket(animNotifyData.Socketname));
			Vector3 FireDir = GetPhysicalFireDirection();
			// The notify's checkRadius is scaled by MakePixelPerfectUnit into world units, around
			// the named socket.
			int ActorCount = HHPhysics.OverlapCircleNonAlloc(TraceStart, animNotifyData.checkRadius * HHGame.MakePixelPerfectUnit, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
			for (int i = 0; i < ActorCount; ++i) {
				if (HitEnemys.Contains(HHHelper.preallocatedActors[i]))
					continue;
				if (!HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HHHelper.preallocatedActors[i], HHPawnOwner)) {
					ProcessInstantHit(HHHelper.preallocatedActors[i], FireDir, 1, animNotifyData.MyDamageType);
				} else {
					HitEnemys.Add(HHHelper.preallocatedActors[i]);
				}
			}
		}
		#endregion
	}
}
