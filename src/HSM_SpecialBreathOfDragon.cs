/*
 * Plays an exit animation for the owning pawn and, when that animation ends, brings the pawn back
 * in from a randomly chosen side of the level through the entrance move, with this move chained to
 * run again afterwards. SpecialMoveStarted computes one spot left and one spot right of the level
 * bounds and picks one of them. SM_AnimEndNotify later reads both spots and the choice, so that
 * state is shared between the two calls. While the move runs, it reports invulnerability and
 * immunity to stun, knockdown, knockback and power-down.
 */
using System;
using Telnolor.Core;
using Telnolor.HiddenHeart.Level;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.SpineExtends;
using UnityEngine;
using Spine;
namespace Telnolor.HiddenHeart {
	public class HSM_SpecialBreathOfDragon : HSM_SpecialAttackBase {
		/// <summary>
		/// Index, 0 or 1, into DefaultStartSpot; it is set when the move starts and read when the
		/// exit animation ends.
		/// </summary>
		int SelectedStartSpot = 0;
		Vector3[] DefaultStartSpot = new Vector3[] { Vector3.zero, Vector3.zero };

		public HSM_SpecialBreathOfDragon()
			: base() {
			AnimName = "Out1";
			_bDisableMovement = true;
			bDisablePhysics = true;
		}

		#region Properties
		public override bool bIsInvulnerable { get { return true; } }
		public override bool bImmuneStun { get { return true; } }
		public override bool bImmuneKnockdown { get { return true; } }
		public override bool bImmuneKnockback { get { return true; } }
		public override bool bImmunePowerDown { get { return true; } }
		public override Type AICommandClass { get { return HHHelper.AICmd_Skill_BreathOfDragonClass; } }
		#endregion

		#region Implementations
		protected override bool InternalCanDoSpecialMove() {
			return HHPawnOwner != null && HHPawnOwner.Health > 0;
		}

		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove) {

			Vector3 boundCenter = HHLevelManager.GetBoundsCenter();
			Vector3 boundSize = HHLevelManager.GetBoundsSize();
			// When the level manager returns the outOfTheWay value for the bounds center, the
			// local player's camera position is used as the center instead.
			if (boundCenter == NxHelper.outOfTheWay)
				boundCenter = HHNetworkPlayer.LocalPC.PlayerCamera.transform.position;
			// The two spots sit one bounds width left and right of the center. For example, center
			// x 10 and size x 30 give spots at x -20 and x 40.
			DefaultStartSpot[0].x = boundCenter.x - boundSize.x;
			DefaultStartSpot[0].y = boundCenter.y;
			DefaultStartSpot[0].z = DefaultStartSpot[0].y;
			DefaultStartSpot[1].x = boundCenter.x + boundSize.x;
			DefaultStartSpot[1].y = DefaultStartSpot[0].y;
			DefaultStartSpot[1].z = DefaultStartSpot[1].y;
			// Keeps only the low bit of the random number, so the pick is 0 or 1. For example, 37
			// & 1 gives 1, the right-hand spot.
			SelectedStartSpot = (NxWorldInfo.Random.Range(0, 100) & 1);

			if (HHPawnOwner != null) {
				bDoingExit = true;
				// A positive AnimationDuration stretches the clip to that length; otherwise it
				// plays at SpeedModifier.
				if (AnimationDuration > 0f) {
					HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration);
				} else {
					HHPawnOwner.SM_Play(AnimName, SpeedModifier);
				}
			}

		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove) {
			bDoingExit = false;
			base.SpecialMoveEnded(PrevMove, NextMove);
		}

		public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount) {
			bDoingExit = false;
			// Re-entry needs the pawn's entrance move; without it, the base end handling runs
			// instead.
			HSM_Enterance m_Enterance = HHPawnOwner.FindSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance) as HSM_Enterance;
			if (m_Enterance != null) {
				if (AIOwner != null) {
					AIOwner.RetrunFromOutsideOfWorld(DefaultStartSpot[SelectedStartSpot]);
				}
				// The pawn is turned toward the spot it did not enter from, so it faces across the
				// level.
				if (SelectedStartSpot == 0) {
					HHPawnOwner.ChangeDirection(DefaultStartSpot[1]);
				} else {
					HHPawnOwner.ChangeDirection(DefaultStartSpot[0]);
				}
				// Chaining this move onto the entrance makes the breath attack run again once the
				// pawn has entered.
				m_Enterance.ChainedSpecialMove = HHGamePawn.ESpecialMove.SM_BreathOfDragon;
				HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance, true);
			} else {
				base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
			}
		}
		#endregion
		#region Internals
		Vector3 PickSpot() {
			return Vector3.zero;
		}
		#endregion
	}
}
