/*
 * Melee charge skill that damages, on every animation tick, each opposing actor overlapping the
 * pawn's own collision box, while movement is disabled and collision ignored. Every actor found,
 * opposing or allied, is added to HitEnemys, so each is processed at most once per use.
 */
using System;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.SpineExtends;
using UnityEngine;
using Spine;

namespace Telnolor.HiddenHeart {
	public class HSM_SpecialChargeIn : HSM_SpecialMeleeAttack {
		public HSM_SpecialChargeIn()
			: base() {
			bDisableMovement = true;
			bIgnoreCollision = true;
		}

		public override Type AICommandClass { get { return typeof(HHAICmd_Skill_ChargeIn); } }
		public override bool RequireTarget { get { return true; } }

		protected override void NotifyTick(int NotifyIndex, float AnimCurrentTime, float AnimTimeStep, float InTotalDuration) {
			Vector3 PawnDir = HHPawnOwner.GetPawnDirection();

			Vector3 MyLocation = HHPawnOwner.Location;
			Vector3 TraceStart = MyLocation;
			Vector3 TraceEnd = MyLocation;

			// The box spans the collision radius on x and half the height on y around the pawn,
			// and the z limits span half the height. For example, radius 0.5 and height 2 at the
			// origin give x -0.5..0.5, y -1..1 and z -1..1.
			TraceStart.x -= HHPawnOwner.GetCollisionRadius();
			TraceStart.y -= HHPawnOwner.GetCollisionHeight() * 0.5f;
			TraceEnd.x += HHPawnOwner.GetCollisionRadius();
			TraceEnd.y += HHPawnOwner.GetCollisionHeight() * 0.5f;

			string DamageType = GetDamageType(NotifyIndex);
			int ActorCount = HHPhysics.OverlapAreaNonAlloc(HHPawnOwner, TraceStart, TraceEnd, HHHelper.preallocatedActors, (MyLocation.z - HHPawnOwner.GetCollisionHeight() * 0.5f), (MyLocation.z + HHPawnOwner.GetCollisionHeight() * 0.5f));
			for (int i = 0; i < ActorCount; ++i) {
				if (HitEnemys.Contains(HHHelper.preallocatedActors[i]))
					continue;
				if (!HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HHHelper.preallocatedActors[i], HHPawnOwner)) {
					// Unlike the base sweeps, struck enemies are also recorded here, so a charge
					// hits each enemy only once.
					ProcessInstantHit(HHHelper.preallocatedActors[i], PawnDir, 1, DamageType);
					HitEnemys.Add(HHHelper.preallocatedActors[i]);
				} else {
					HitEnemys.Add(HHHelper.preallocatedActors[i]);
				}
			}
		}

		/// <summary>
		/// Left empty so that event notifies deal no damage; damage comes only from NotifyTick.
		/// </summary>
		protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime) {
			
		}
	}
}
