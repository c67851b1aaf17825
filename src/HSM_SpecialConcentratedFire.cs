/*
 * Melee skill whose notify events strike the owner's current enemy directly, or sweep the area in
 * front of the pawn when there is no live enemy.
 */
using System;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.SpineExtends;
using UnityEngine;
using Spine;

namespace Telnolor.HiddenHeart {
	public class HSM_SpecialConcentratedFire : HSM_SpecialMeleeAttack {
		public HSM_SpecialConcentratedFire() : base() {}
		public override bool RequireTarget { get { return true; } }
		#region Implementations
		protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime) {

			HHTeamGame MyGame = NxWorldInfo.instance.GameInfo as HHTeamGame;
			// Nothing fires unless the game is an HHTeamGame and the pawn and its weapon exist.
			if (MyGame == null || HHPawnOwner == null || HHPawnOwner.myWeapon == null)
				return;

			// The team checks in InstantFire read HHPawnOwner.WorldInfo.GameInfo, so a missing
			// WorldInfo is filled in first.
			if (HHPawnOwner.WorldInfo == null) {
				HHPawnOwner.WorldInfo = NxWorldInfo.instance;
			}
			InstantFire(HHPawnOwner.Enemy, GetDamageType(NotifyIndex));

		}

		protected override void InstantFire(NxActor HitActor, string DamageType) {
			if (HitActor != null && !HitActor.bDeleteMe) {
				// A live target is hit directly and is not recorded in HitEnemys, so every notify
				// strikes it again.
				ProcessInstantHit(HitActor, GetPhysicalFireDirection(), 1, DamageType);
			} else {
				Vector2 TraceStart = InstantFireStartTrace(DamageRadius);
				Vector2 TraceEnd = InstantFireEndTrace(TraceStart, DamageRadius);


				Vector2 FireDir = GetPhysicalFireDirection();
				int ActorCount = HHPhysics.OverlapAreaNonAlloc(HHPawnOwner, TraceStart, TraceEnd, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
				for (int i = 0; i < ActorCount; ++i) {
					if (HitEnemys.Contains(HHHelper.preallocatedActors[i]))
						continue;
					// In this sweep only same-team actors are recorded; opposing actors are left
					// out of HitEnemys and can be hit again by later notifies.
					if (!HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HHHelper.preallocatedActors[i], HHPawnOwner)) {
						ProcessInstantHit(HHHelper.preallocatedActors[i], FireDir, 1, DamageType);
					} else {
						HitEnemys.Add(HHHelper.preallocatedActors[i]);
					}
				}
			}
		}
		#endregion
	}
}
