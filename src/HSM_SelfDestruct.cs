/*
 * Special attack that needs a target, keeps the pawn invulnerable and names HHAICmd_Kamikaze as
 * its AI command. Damage is dealt from TakeDamage animation notifies: each notify gathers actors
 * in a circle around a socket and hits every one not on the owner's team for the owner's
 * TotalAttackPower. Ending the move calls selfDestructed on the pawn after the base end handling.
 */
using System;
using UnityEngine;

using Telnolor;
using Telnolor.Pool;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Effects;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.CameraExtend;

namespace Telnolor.HiddenHeart {
    public class HSM_SelfDestruct : HSM_SpecialAttackBase
    {
		public HSM_SelfDestruct() 
		{
		    SpecialMove = HHGamePawn.ESpecialMove.SM_SelfDestruct;
		    AnimName = "selfDestruct";
			_bDisableMovement = true;
			bDisablePhysics = true;
		}

		public override bool RequireTarget { get { return true; } }

		public override bool bIsInvulnerable { get { return true; } }
		public override Type AICommandClass { get { return typeof(HHAICmd_Kamikaze); } }
		
		protected override bool InternalCanDoSpecialMove()
		{
			// Blocked while the pawn is dead, barred from skills, stunned, knocked down or knocked
			// back.
			return HHPawnOwner != null && HHPawnOwner.Health > 0 && HHPawnOwner.bCanNotBeUsedSkill == 0 && !HHPawnOwner.IsStunned() && !HHPawnOwner.IsKnockdown() && !HHPawnOwner.IsKnockback();
		}
		
		public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
		{
			// Once started, no other move can override it from this side.
			return false;
		}
		
		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			base.SpecialMoveEnded(PrevMove, NextMove);
			// Called after the base end handling.
			HHPawnOwner.selfDestructed();
		}

		protected bool ProcessInstantHit(NxActor HitActor, Vector2 RealTracerDir, int NumHits, string DamageType)
		{
			int hitdamage = 0;
			// Damage is the owner's full TotalAttackPower for each actor hit, with no falloff by
			// distance.
			hitdamage = HHPawnOwner.TotalAttackPower;

			HHHitInfo thisHitInfo = new HHHitInfo();
			thisHitInfo.thisSkillInventoryArchetype = null;
			thisHitInfo.ImpactEffect = null;
			thisHitInfo.CriticalImpactEffect = null;

			NxActor.NxHitInfo HitInfo;
			HitInfo.collider = null;
			// The hit normal is the fire direction; no hit point, collider or impact effects are
			// supplied.
			HitInfo.normal = (Vector3)RealTracerDir;
			HitInfo.point = Vector3.zero;
			HitInfo.OptionObject = thisHitInfo;

			// Momentum is 100 times the offset from pawn to target, so an actor 2 units away is
			// pushed with magnitude 200.
			HitActor.TakeDamage(hitdamage, HHPawnOwner.Controller, Vector3.zero, 100 * (HitActor.Location - HHPawnOwner.Location), DamageType, HHPawnOwner, ref HitInfo);
			return true;
		}
		
		public override void AnimNotify_TakeDamage(HHSpineAnimNotifyScriptable_TakeDamage animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, Spine.TrackEntry trackEntry)
		{
			// Notify data without a socket name or damage type deals no damage.
			if(animNotifyData == null || string.IsNullOrEmpty(animNotifyData.Socketname) || string.IsNullOrEmpty(animNotifyData.MyDamageType))
				return;
			
			var origin = ProjectileFireStartTrace(HHPawnOwner.GetSocket(animNotifyData.Socketname));
			var realTracerDir =  GetPhysicalFireDirection();
			// Radius is checkRadius scaled by MakePixelPerfectUnit; results go into the shared
			// preallocated array, and only the first actorCount entries are valid.
			var actorCount = HHPhysics.OverlapCircleNonAlloc(origin, animNotifyData.checkRadius * HHGame.MakePixelPerfectUnit, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);

			for(int i=0; i<actorCount; i++)
			{
				if(!HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HHHelper.preallocatedActors[i], HHPawnOwner))
				{
					ProcessInstantHit(HHHelper.preallocatedActors[i], realTracerDir, 1, animNotifyData.MyDamageType);
				}
			}
		}
		
    }
}
