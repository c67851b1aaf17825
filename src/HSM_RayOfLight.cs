/*
 * Places the owner on top of its interaction pawn for LifeSpan seconds, invulnerable and with
 * movement and physics disabled, then puts it back. The start saves the owner's location, moves it
 * above the other pawn, hides its blob shadow and plays the animation; Tick counts down and ends
 * the move; the end restores location and shadow.
 */
using Telnolor.Core;
using System;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HSM_RayOfLight : HSM_SkillMoveBase
	{
		private float LifeSpan;

		private float remainingLifeSpan;

		private HHGamePawn InteractionPawn
		{
			get;
			set;
		}

		private Vector3 savedLocation
		{
			get;
			set;
		}

		/// <summary>
		/// Set once here, so the move keeps the owner still for its whole duration.
		/// </summary>
		public HSM_RayOfLight()
		{
			_bDisableMovement = true;
			bDisablePhysics = true;
		}

		public override bool bIsInvulnerable { get { return true; } }

		public override Type AICommandClass
		{
			get
			{
				return typeof(Telnolor.HiddenHeart.HHAICmd_Skill_RayOfLight);
			}
		}

		protected override void OnSkillInventoryUpdate()
		{
			base.OnSkillInventoryUpdate();
			LifeSpan = Mathf.Max(NxGameInfo.GetFloatOption(OptionObject, "LifeSpan"), 0f);
		}

		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			InteractionPawn = HHPawnOwner.InteractionPawn;

			// Consumed enemy
			if (bIsPowerdownTimedInventory)
			{
				ApplyTimedInventory(InteractionPawn);
			}

			// Save owner location
			savedLocation = HHPawnOwner.Location;

			// Location change
			Vector3 scratchLocation = InteractionPawn.Location + InteractionPawn.GetCollisionHeight() * Vector3.up;
			HHPawnOwner.Location = scratchLocation;
			// NOTE : Disable current self blob shadow
			HHPawnOwner.ToggleBlobShadow(false);

			// Initialize variables
			NumNotifies = (SkillAnimNotifyEvents != null) ? SkillAnimNotifyEvents.Length : 0;
			lastEventTime = 0f;
			lastCurrentEventIndex = -1;
			bDoingSkillAttack = true;
			bulletTimeDuration = -1f;
			remainingLifeSpan = LifeSpan;

			// play its animation
			if (HHPawnOwner != null)
			{
				HHPawnOwner.SM_Play(AnimName, 1.0f, true, true, PlayBlendOutTime);
			}
		}

		public override void Tick(float DeltaTime)
		{
			// The remaining time is reset from LifeSpan at each start and counted down here.
			remainingLifeSpan -= DeltaTime;
			// A LifeSpan of 0 ends the move on its first tick.
			if (remainingLifeSpan <= 0.0f)
			{
				HHPawnOwner.EndSpecialMove();
			}
			base.Tick(DeltaTime);
		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			// Restore Owner location
			HHPawnOwner.Location = savedLocation;
			// NOTE : Restore blob shadow
			HHPawnOwner.ToggleBlobShadow(true);

			base.SpecialMoveEnded(PrevMove, NextMove);
		}
	}
}
