/*
 * Defines the shared base for pawn special moves and two concrete moves: an attack and a burrow.
 * InitSpecialMove must run first, because CacheOwner stores the owning pawn, its player or AI
 * controller and its transform, and later calls read those. Moves then receive SpecialMoveStarted,
 * animation notifies, SM_AnimEndNotify and SpecialMoveEnded. The animation notifies take pooled
 * emitters, place them by socket, bone or skeleton transform, and can attach them to the skeleton.
 * Emitters handed to AnimNotify_PlayEffect are kept in a linked list that Freeze and Unfreeze
 * pause and resume. SpecialMoveEnded force-stops that list when the next move is a death, hit,
 * knock, stun or win.
 */
namespace Telnolor.HiddenHeart {
	using System;
	using System.ComponentModel;
	using Telnolor.Core;
	using Telnolor.Engine;
	using Telnolor.Engine.Controller;
	using Telnolor.Engine.Effects;
	using Telnolor.Helper;
	using Telnolor.HiddenHeart.SpineExtends;
	using Telnolor.Pool;
	using Newtonsoft.Json;
	using Spine;
	using UnityEngine;

	public abstract class HHSpecialMove : GameSpecialMove {
		/// <summary>
		/// HSM_Attack and HSM_Burrow set both of these flags to true in their constructors.
		/// </summary>
		public bool bDisablePhysics;
		public bool bIgnoreCollision;

		#region Common properties that can be initialized

		/// <summary>
		/// HSM_Burrow calls SM_PlayByDuration when this is above zero and otherwise plays at
		/// SpeedModifier. HSM_Attack overwrites this value from its weapon but still plays at
		/// SpeedModifier.
		/// </summary>
		[JsonProperty]
		[Description("AnimationDuration value is greater than 0, the numerical value, the animation plays while the playback. That is, the speed of the animation is changed. If these values \u200B\u200Bare valid, SpeedModifier value is ignored.")]
		public float AnimationDuration;

		[JsonProperty]
		[Description("Blend duration to play anim.")]
		protected float PlayBlendInTime;

		[JsonProperty]
		[Description(
			"Time before animation ends (in seconds) to blend out. \n -1.0f means no blend out.\n 0.0f = instant switch, no blend.\notherwise it's starting to blend out at AnimDuration - BlendOutTime seconds. "
		)]
		protected float PlayBlendOutTime;

		[Description("BlendOutTime - Time in seconds to blend the animation out.")]
		[JsonProperty]
		protected float StopBlendOutTime;

		/// <summary>
		/// Defaults to true and is exposed publicly through bDisableMovement.
		/// </summary>
		[JsonProperty]
		[Description("Disable movement (but doesn't necessarily stop physics, just blocks inputs.")]
		protected bool _bDisableMovement = true;

		[Description("Running speed/animation play rate modifier. If AnimationDuration values \u200B\u200Bare valid, SpeedModifier value is ignored.")]
		[JsonProperty]
		protected float SpeedModifier = 1f;

		[JsonProperty]
		[Description("Play the animation name")]
		public string AnimName = string.Empty;

		#endregion

		/// <summary>
		/// Set by CacheOwner, so this is null until InitSpecialMove has run.
		/// </summary>
		protected HHGamePawn HHPawnOwner;
		/// <summary>
		/// PCOwner and AIOwner are both casts of the same pawn controller, so a controller of
		/// neither type leaves both null.
		/// </summary>
		protected HHPlayerController PCOwner;
		protected HHAIController AIOwner;

		/// <summary>
		/// CacheOwner fetches the world info again if this early lookup came back null.
		/// </summary>
		public HHSpecialMove() {
			this.WorldInfo = NxSingleton<NxWorldInfo>.instance;
		}

		/// <summary>
		/// Every immunity defaults to false. HSM_Burrow overrides all of them to true.
		/// </summary>
		public virtual bool bIsInvulnerable => false;
		public virtual bool bImmuneStun => false;
		public virtual bool bImmuneKnockdown => false;
		public virtual bool bImmuneKnockback => false;
		public virtual bool bImmunePowerDown => false;

		/// <summary>
		/// Prefers the player controller over the AI controller, and returns null when the pawn has
		/// neither.
		/// </summary>
		protected NxController Controller {
			get {
				if (this.PCOwner != null) {
					return this.PCOwner;
				}

				if (this.AIOwner != null) {
					return this.AIOwner;
				}

				return null;
			}
		}

		/// <summary>
		/// Only AI-driven pawns have a command list. Hold position is cleared first so the pawn is
		/// free to move once its commands are dropped, and for a player pawn the call does nothing.
		/// </summary>
		protected void AbortCommandList() {
			if (this.AIOwner != null) {
				this.AIOwner.bHoldPosition = false;
				this.AIOwner.AbortCommandList();
			}
		}

		#region Cached Properties

		protected Transform cachedTransform;

		public bool bDisableMovement {
			get { return this._bDisableMovement; }
			set { this._bDisableMovement = value; }
		}
		
		// Always Apply root motion to Pawn
		public bool bAlwaysApplyRM { get; protected set; }

		public HHGamePawn.ESpecialMove SpecialMove { get; set; }

		// Trigger AI Command For This SpecialMove (NxAICommand.TYPE_SpecialMove)
		public virtual Type AICommandClass => null;

		// This Special Move requires Target.
		public virtual bool RequireTarget => false;

		// Indicate this pawn is doing entrance now.
		public bool bDoingEnterance {
			// Like the other bDoing flags below, this reads and writes the AI controller's state.
			// For a pawn without an AI controller, reads return false and writes are dropped.
			get {
				if (this.AIOwner != null) {
					return this.AIOwner.bDoingEnterance;
				}

				return false;
			}

			set {
				if (this.AIOwner != null) {
					this.AIOwner.bDoingEnterance = value;
				}
			}
		}

		// Indicate this pawn is doing exit now.
		public bool bDoingExit {
			get {
				if (this.AIOwner != null) {
					return this.AIOwner.bDoingExit;
				}

				return false;
			}

			set {
				if (this.AIOwner != null) {
					this.AIOwner.bDoingExit = value;
				}
			}
		}

		// Indicate this pawn is doing burrow now.
		public bool bDoingBurrow {
			get {
				if (this.AIOwner != null) {
					return this.AIOwner.bDoingBurrow;
				}

				return false;
			}

			set {
				if (this.AIOwner != null) {
					this.AIOwner.bDoingBurrow = value;
				}
			}
		}

		// Indicate this pawn is doing unburrow now.
		public bool bDoingUnburrow {
			get {
				if (this.AIOwner != null) {
					return this.AIOwner.bDoingUnburrow;
				}

				return false;
			}

			set {
				if (this.AIOwner != null) {
					this.AIOwner.bDoingUnburrow = value;
				}
			}
		}

		// Indicate this pawn is doing roar now.
		public bool bDoingRoar {
			get {
				if (this.AIOwner != null) {
					return this.AIOwner.bDoingRoar;
				}

				return false;
			}

			set {
				if (this.AIOwner != null) {
					this.AIOwner.bDoingRoar = value;
				}
			}
		}

		// Keep Attached Effects
		protected NxLinkedList<NxEmitterBase> attachedEmitters;

		protected NxWorldInfo WorldInfo { get; private set; }

		#endregion

		#region Methods

		protected Vector3 GetPawnDirection() {
			// Falls back to facing left when no owner is cached, as well as when the owner is
			// flipped.
			return this.HHPawnOwner != null && !this.HHPawnOwner.IsFlip ? Vector3.right : Vector3.left;
		}

		/// <summary>
		/// InPawn must be a non-null HHGamePawn, because its Controller is dereferenced right away.
		/// InitSpecialMove passes the pawn through an 'as' cast, so any other pawn type arrives
		/// here as null.
		/// </summary>
		public virtual void CacheOwner(HHGamePawn InPawn) {
			base.PawnOwner = InPawn;
			this.HHPawnOwner = InPawn;
			this.PCOwner = base.PawnOwner.Controller as HHPlayerController;
			this.AIOwner = base.PawnOwner.Controller as HHAIController;
			this.cachedTransform = this.HHPawnOwner.transform;
			this.WorldInfo       = this.WorldInfo ?? NxSingleton<NxWorldInfo>.instance;
		}

		public override void InitSpecialMove(NxGamePawn InPawn, object InHandle) {
			base.InitSpecialMove(InPawn, InHandle);
			this.CacheOwner(InPawn as HHGamePawn);
		}

		protected override bool InternalCanDoSpecialMove() {
			// The default rule lets a move start only while the owner is doing no special move,
			// that is SM_None.
			return this.HHPawnOwner != null && this.HHPawnOwner.SpecialMove == HHGamePawn.ESpecialMove.SM_None;
		}

		public virtual bool CanChainMove(HHGamePawn.ESpecialMove NextMove) {
			return false;
		}

		public virtual bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove) {
			return false;
		}

		public virtual bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove) {
			return false;
		}

		/// <summary>
		/// When the move's animation ends, the default is to return the pawn to SM_None. HSM_Burrow
		/// overrides this to chain into a follow-up move.
		/// </summary>
		public virtual void SM_AnimEndNotify(
			HHSkeletonAnimation skeletonAnimation, AnimationState state, int trackIndex, int loopCount) {
			if (this.HHPawnOwner != null) {
				this.HHPawnOwner.EndSpecialMove(HHGamePawn.ESpecialMove.SM_None);
			}
		}

		public virtual void AnimNotify_PlayBombardEffect(
			HHSpineAnimNotifyScriptable_PlayBombardEffects animNotifyData, HHSkeletonAnimation thisSkeletonAnimation,
			TrackEntry trackEntry) { }

		public virtual void AnimNotify_PlayBuffEnforceEffect(
			HHSpineAnimNotifyScriptable_BuffEnforce animNotifyData, HHSkeletonAnimation thisSkeletonAnimation,
			TrackEntry trackEntry) { }

		public virtual void AnimNotify_DrawGuidedProjectile(
			HHSpineAnimNotifyScriptable_GuidedProjectile animNotifyData, HHSkeletonAnimation thisSkeletonAnimation,
			TrackEntry trackEntry) {
			// Nothing is played without an owner, without notify data, or without an effect
			// package name.
			if (this.HHPawnOwner == null || animNotifyData == null ||
			    string.IsNullOrEmpty(animNotifyData.SpineEffectAssetPackage)) {
				return;
			}

			// The effect is played on the enemy pawn rather than the owner, and only while that
			// enemy's health is above zero.
			if (this.HHPawnOwner.EnemyPawn != null && this.HHPawnOwner.EnemyPawn.Health > 0) {
				this.HHPawnOwner.EnemyPawn.AnimNotify_PlayEffect(animNotifyData, animNotifyData.SpineEffectAssetPackage);
			}
		}

		public virtual void AnimNotify_TakeDamage(
			HHSpineAnimNotifyScriptable_TakeDamage animNotifyData, HHSkeletonAnimation thisSkeletonAnimation,
			TrackEntry trackEntry) { }

		/// <summary>
		/// Takes an emitter from the pool and places, attaches, configures and activates it. A
		/// non-empty SpineEffectAssetPackage argument overrides the notify's own package name.
		/// Returns false when the pool yields nothing or placement fails, and in the placement case
		/// the emitter goes back to the pool. HHPawnOwner must be set because its
		/// FireRateMultiplier is read. The emitter is not added to attachedEmitters here.
		/// </summary>
		protected bool PlayEffect(
			HHSpineAnimNotifyScriptable_PlayEffects animNotifyData, HHSkeletonAnimation thisSkeletonAnimation,
			TrackEntry trackEntry, string SpineEffectAssetPackage) {
			NxEmitterBase playEmitter = null;
			if (string.IsNullOrEmpty(SpineEffectAssetPackage)) {
				playEmitter = NxSingleton<NxEmitterPool>.instance.GetEmitter(animNotifyData.SpineEffectAssetPackage);
			}
			else {
				playEmitter = NxSingleton<NxEmitterPool>.instance.GetEmitter(SpineEffectAssetPackage);
			}

			if (playEmitter == null) {
				return false;
			}

			Vector3    Location;
			Quaternion Rotation;
			Vector3    Scale;

			// Spine emitters are placed from the notify data alone. Other emitters also fold in
			// their own prefab-local position and rotation through the longer overload.
			var spineEmitter = playEmitter as HHSpineEmitter;
			if (spineEmitter != null) {
				bool bSucceed = this.GetWorldLocationAndRotation(animNotifyData, thisSkeletonAnimation, out Location,
					out Rotation, out Scale);
				if (!bSucceed) {
					NxSingleton<NxEmitterPool>.instance.ReleaseEmitter(playEmitter);
					return false;
				}

				// If the notify names no animation, the Spine emitter plays "Effect".
				spineEmitter.AnimName              = string.IsNullOrEmpty(animNotifyData.animationName) ? "Effect" : animNotifyData.animationName;
				spineEmitter.SetOverlayColor(animNotifyData.SpineEffectOverlayColor);
				spineEmitter.CustomRenderQueue = animNotifyData.CustomRenderQueue;
					
			}
			else {
				var localRotation = playEmitter.transform.localRotation;
				var localLocation = playEmitter.transform.localPosition;
				bool bSucceed = this.GetWorldLocationAndRotation(animNotifyData, thisSkeletonAnimation, localLocation,
					localRotation, out Location, out Rotation, out Scale);
				if (!bSucceed) {
					NxSingleton<NxEmitterPool>.instance.ReleaseEmitter(playEmitter);
					return false;
				}
			}

			// Only the x component of the computed scale is used, and it becomes the emitter's
			// size multiplier.
			playEmitter.startSizeMultiplier = Scale.x;

			playEmitter.transform.rotation = Rotation;
			playEmitter.transform.position = Location;

			// A socket name takes priority over a bone name. A bone attachment also needs
			// bAttached, while a socket attachment happens whenever a name is given.
			if (!string.IsNullOrEmpty(animNotifyData.attachSocketname)) {
				thisSkeletonAnimation.AttachComponentToSocket(playEmitter, animNotifyData.attachSocketname);
			}
			else if (!string.IsNullOrEmpty(animNotifyData.attachBonename) && animNotifyData.bAttached) {
				thisSkeletonAnimation.AttachComponentToBone(playEmitter, animNotifyData.attachBonename);
			}

			playEmitter.SetOwner(this.HHPawnOwner);
			playEmitter.loop = animNotifyData.loop;

			// Effect playback follows the owner's fire rate multiplier.
			playEmitter.playbackSpeed = this.HHPawnOwner.FireRateMultiplier;

			// SpineEmitter는 NxAnim에 의존하여 구동되므로 Reset을 위한 Deactivate 호출을 하지 않아야 함
			if (spineEmitter == null) {
				// Toggling the object off and on resets a non-Spine emitter before it is
				// activated.
				playEmitter.gameObject.SetActive(false);
				playEmitter.gameObject.SetActive(true);
			}

			playEmitter.ActivateSystem();
			return true;
		}

		public virtual void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove) { }

		/// <summary>
		/// Attached emitters are stopped only when the next move interrupts this one (death, hit,
		/// knock, stun or a match win). In every other case they are left running, and the list is
		/// simply forgotten.
		/// </summary>
		public virtual void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove) {

			switch (NextMove) {
				case HHGamePawn.ESpecialMove.SM_DeathAnim:
				case HHGamePawn.ESpecialMove.SM_HitReaction:
				case HHGamePawn.ESpecialMove.SM_FullBodyHitReaction:
				case HHGamePawn.ESpecialMove.SM_Knockback:
				case HHGamePawn.ESpecialMove.SM_Knockdown:
				case HHGamePawn.ESpecialMove.SM_Stunned:
				case HHGamePawn.ESpecialMove.SM_WonTheMatch:
					this.ForceStopAttachedEmitters();
					break;
			}

			this.attachedEmitters = null;
		}

		public virtual void OnAnimNotify(AnimationState state, int trackIndex, int loopCount) { }

		public override void PrePerformPhysics(float DeltaTime) { }

		public override void PostProcessPhysics(float DeltaTime) { }

		public override void FixedTick(float DeltaTime) { }

		public virtual void processTouch(NxActor OtherActor, Vector3 HitLocation, Vector3 HitNormal) { }

		public void AnimNotify_PlayEffect(NxEmitterBase playEmitter) {
			// Only an emitter that is already playing is tracked, so one that never started is
			// never force-stopped, paused or resumed.
			if (playEmitter != null && playEmitter.isPlaying) {
				this.attachedEmitters = NxLinkedListExtensions.Add(this.attachedEmitters, playEmitter);
			}
		}

		/// <summary>
		/// DeactivateSystem is followed by RaiseSystemFinishedEvent for each playing emitter, and
		/// the list is then cleared.
		/// </summary>
		private void ForceStopAttachedEmitters() {
			for (NxLinkedList<NxEmitterBase> linkedEmitter = this.attachedEmitters;
			     linkedEmitter != null;
			     linkedEmitter = linkedEmitter.Next) {
				if (linkedEmitter.Node != null && linkedEmitter.Node.isPlaying) {
					linkedEmitter.Node.DeactivateSystem();
					linkedEmitter.Node.RaiseSystemFinishedEvent();
				}
			}

			this.attachedEmitters = null;
		}

		/// <summary>
		/// Pauses only emitters that are playing. The list is left intact so Unfreeze can find them
		/// again.
		/// </summary>
		public void Freeze() {
			for (var linkedEmitter = this.attachedEmitters;
			     linkedEmitter != null;
			     linkedEmitter = linkedEmitter.Next) {
				if (linkedEmitter.Node != null && linkedEmitter.Node.isPlaying) {
					linkedEmitter.Node.PauseSystem();
				}
			}
		}

		/// <summary>
		/// Resumes only emitters that are paused, so an emitter that stopped in the meantime stays
		/// stopped.
		/// </summary>
		public void Unfreeze() {
			for (var linkedEmitter = this.attachedEmitters;
			     linkedEmitter != null;
			     linkedEmitter = linkedEmitter.Next) {
				if (linkedEmitter.Node != null && linkedEmitter.Node.isPaused) {
					linkedEmitter.Node.ResumeSystem();
				}
			}
		}

		/// <summary>
		/// Places an effect relative to the notify's socket, else its bone, else the skeleton's own
		/// transform. It returns false only when the socket or bone lookup fails, and the outputs
		/// are then zero, identity and one. The scale matrix uses the absolute adjust scale, and
		/// the sign reaches only IsFlipedVert. For example, an adjust scale of (-1, 2, 1) enters
		/// TRS as (1, 2, 1). The output rotation is the local euler angles plus IsFlipedHorz, so
		/// the bone's own rotation does not affect it.
		/// </summary>
		protected bool GetWorldLocationAndRotation(
			HHSpineAnimNotifyScriptable_PlayEffects animNotifyData, HHSkeletonAnimation thisSkeletonAnimation,
			Vector3 localPosition, Quaternion localRotation, out Vector3 outLocation, out Quaternion outRotation,
			out Vector3 outScale) {
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale    = Vector3.one;

			Matrix4x4 BoneMatrix = Matrix4x4.identity;
			// The socket branch ignores SpineEffectOffset, SpineEffectAdjustRoll and the vertical
			// flip, and applies only the local transform and the absolute scale.
			if (!string.IsNullOrEmpty(animNotifyData.attachSocketname)) {
				if (!thisSkeletonAnimation.GetSocketWorldMatrix(animNotifyData.attachSocketname, ref BoneMatrix)) {
					return false;
				}

				Matrix4x4 LocalMatrix =
					BoneMatrix * Matrix4x4.TRS(localPosition, localRotation,
						MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));

				outLocation = MathHelperInternal.GetPosition(LocalMatrix);
				// Depth comes from the owner's z, or the skeleton's z when there is no owner,
				// offset by MakePixelPerfectUnit. The bone's own depth is discarded.
				outLocation.z = (this.HHPawnOwner != null ? this.HHPawnOwner.Location.z : thisSkeletonAnimation.transform.position.z) -
				                HHGame.MakePixelPerfectUnit;
				// Scale is taken from the bone matrix and the signed adjust scale, without the
				// local offset or rotation.
				outScale = MathHelperInternal.GetScale(BoneMatrix *
				                                       Matrix4x4.TRS(Vector3.zero,
					                                       Quaternion.identity,
					                                       animNotifyData.SpineEffectAdjustScale));
				outRotation = Quaternion.Euler(localRotation.eulerAngles +
				                               HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, HHPawnOwner));
			}
			else if (!string.IsNullOrEmpty(animNotifyData.attachBonename)) {
				if (!thisSkeletonAnimation.GetBoneWorldMatrix(animNotifyData.attachBonename, ref BoneMatrix)) {
					return false;
				}

				// Offset, vertical flip and roll are applied in bone space before the bone matrix
				// is composed on the left.
				Matrix4x4 LocalMatrix =Matrix4x4.TRS(localPosition +
					                   animNotifyData.SpineEffectOffset,
					Quaternion.Euler(localRotation.eulerAngles +
					                 HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) +
					                 Vector3.forward * animNotifyData.SpineEffectAdjustRoll),
					MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));

				Matrix4x4 newMatrix = BoneMatrix * LocalMatrix;
				
				outLocation = MathHelperInternal.GetPosition(newMatrix);
				outLocation.z = (this.HHPawnOwner != null ? this.HHPawnOwner.Location.z : thisSkeletonAnimation.transform.position.z) -
				                HHGame.MakePixelPerfectUnit;

				outScale = MathHelperInternal.GetScale( BoneMatrix * Matrix4x4.TRS(Vector3.zero,
					Quaternion.identity,
					animNotifyData.SpineEffectAdjustScale));
				outRotation = Quaternion.Euler(localRotation.eulerAngles +
				                               HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, HHPawnOwner));
			}
			else {
				Matrix4x4 LocalMatrix = Matrix4x4.TRS(localPosition +
					                    animNotifyData.SpineEffectOffset,
					Quaternion.Euler(localRotation.eulerAngles +
					                 HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) +
					                 Vector3.forward * animNotifyData.SpineEffectAdjustRoll),
					MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));

				// With no socket or bone, the skeleton component's localToWorldMatrix serves as
				// the parent transform.
				Matrix4x4 newMatrix = thisSkeletonAnimation.localToWorldMatrix * LocalMatrix;
				
				outLocation = MathHelperInternal.GetPosition(newMatrix);
				outLocation.z = (this.HHPawnOwner != null ? this.HHPawnOwner.Location.z : thisSkeletonAnimation.transform.position.z) -
				                HHGame.MakePixelPerfectUnit;

				outScale = MathHelperInternal.GetScale(thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero,
					Quaternion.identity,
					animNotifyData.SpineEffectAdjustScale));
				outRotation = Quaternion.Euler(localRotation.eulerAngles +
				                               HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, HHPawnOwner));
			}

			return true;
		}

		/// <summary>
		/// Works like the overload above but with no emitter-local transform. The output rotation
		/// is extracted from the composed matrix through HHHelper.Rotation, so here bone rotation,
		/// roll and the vertical flip do affect it. The same rule holds that the result is false
		/// only on a failed socket or bone lookup.
		/// </summary>
		protected bool GetWorldLocationAndRotation(
			HHSpineAnimNotifyScriptable_PlayEffects animNotifyData, HHSkeletonAnimation thisSkeletonAnimation,
			out Vector3 outLocation, out Quaternion outRotation, out Vector3 outScale) {
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale    = Vector3.one;

			Matrix4x4 BoneMatrix = Matrix4x4.identity;
			if (!string.IsNullOrEmpty(animNotifyData.attachSocketname)) {
				if (!thisSkeletonAnimation.GetSocketWorldMatrix(animNotifyData.attachSocketname, ref BoneMatrix)) {
					return false;
				}

				Matrix4x4 LocalMatrix = BoneMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity,
					                        MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));
				outLocation = MathHelperInternal.GetPosition(LocalMatrix);
				outLocation.z = (this.HHPawnOwner != null ? this.HHPawnOwner.Location.z : thisSkeletonAnimation.transform.position.z) -
				                HHGame.MakePixelPerfectUnit;
				// In the socket branch the scale comes from the same matrix as the position, which
				// uses the absolute adjust scale.
				outScale    = MathHelperInternal.GetScale(LocalMatrix);
				outRotation = HHHelper.Rotation(LocalMatrix);
			}
			else if (!string.IsNullOrEmpty(animNotifyData.attachBonename)) {
				if (!thisSkeletonAnimation.GetBoneWorldMatrix(animNotifyData.attachBonename, ref BoneMatrix)) {
					return false;
				}

				Matrix4x4 LocalMatrix = BoneMatrix * Matrix4x4.TRS(animNotifyData.SpineEffectOffset,
					Quaternion.Euler(HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) +
					                 Vector3.forward * animNotifyData.SpineEffectAdjustRoll),
					MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));
				outLocation = MathHelperInternal.GetPosition(LocalMatrix);
				outLocation.z = (this.HHPawnOwner != null ? this.HHPawnOwner.Location.z : thisSkeletonAnimation.transform.position.z) -
				                HHGame.MakePixelPerfectUnit;
				// The bone branch instead uses the signed adjust scale for the scale output.
				outScale = MathHelperInternal.GetScale(BoneMatrix *
				                                       Matrix4x4.TRS(Vector3.zero,
					                                       Quaternion.identity,
					                                       animNotifyData.SpineEffectAdjustScale));
				outRotation = HHHelper.Rotation(LocalMatrix);
			}
			else {
				Matrix4x4 LocalMatrix = thisSkeletonAnimation.localToWorldMatrix *
				                        Matrix4x4.TRS(animNotifyData.SpineEffectOffset,
					                        Quaternion.Euler(HHMathHelper.IsFlipedVert(
						                                         animNotifyData.SpineEffectAdjustScale) +
					                                         Vector3.forward *
					                                         animNotifyData.SpineEffectAdjustRoll),
					                        MathHelper.Abs(
						                        animNotifyData.SpineEffectAdjustScale));
				outLocation = MathHelperInternal.GetPosition(LocalMatrix);
				outLocation.z = (this.HHPawnOwner != null ? this.HHPawnOwner.Location.z : thisSkeletonAnimation.transform.position.z) -
				                HHGame.MakePixelPerfectUnit;
				outScale = MathHelperInternal.GetScale(thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero,
					Quaternion.identity,
					animNotifyData.SpineEffectAdjustScale));
				outRotation = HHHelper.Rotation(LocalMatrix);
			}

			return true;
		}

		#endregion
	}

	/// <summary>
	/// An attack move that needs a target and blocks movement and physics. It gets its animation
	/// from the owner's weapon and, for AI owners, raises bDoingAttack while running.
	/// </summary>
	public class HSM_Attack : HHSpecialMove {
		public HSM_Attack() {
			this.SpecialMove    = HHGamePawn.ESpecialMove.SM_Attack;
			this._bDisableMovement = true;
			this.bDisablePhysics   = true;
		}

		public override bool RequireTarget => true;

		/// <summary>
		/// Forwards to the AI controller, and for player-controlled pawns reads false and ignores
		/// writes.
		/// </summary>
		public bool bDoingAttack {
			get {
				if (this.AIOwner != null) {
					return this.AIOwner.bDoingAttack;
				}

				return false;
			}

			set {
				if (this.AIOwner != null) {
					this.AIOwner.bDoingAttack = value;
				}
			}
		}

		protected override bool InternalCanDoSpecialMove() {
			// Adds a health check above zero and a check that no special move is in progress to
			// the base SM_None check. The health check dereferences HHPawnOwner only after base
			// has confirmed it is non-null.
			return base.InternalCanDoSpecialMove() && this.HHPawnOwner.Health > 0 &&
			       !this.HHPawnOwner.IsDoingASpecialMove();
		}

		/// <summary>
		/// Hit reactions interrupt the attack unless the owner is a boss. Knockback, knockdown,
		/// recovery and stun interrupt it for every owner, and all other moves do not.
		/// </summary>
		public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove) {
			switch (NewMove) {
				case HHGamePawn.ESpecialMove.SM_HitReaction:
				case HHGamePawn.ESpecialMove.SM_FullBodyHitReaction:
					if (this.HHPawnOwner != null && this.HHPawnOwner.IsBoss) {
						return false;
					}

					return true;
				case HHGamePawn.ESpecialMove.SM_Knockback:
				case HHGamePawn.ESpecialMove.SM_Knockdown:
				case HHGamePawn.ESpecialMove.SM_RecoverFromKnockdown:
				case HHGamePawn.ESpecialMove.SM_Stunned:
					return true;
			}

			return false;
		}

		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove) {
			// Without a weapon, no animation is started and bDoingAttack stays false.
			if (this.HHPawnOwner != null && this.HHPawnOwner.myWeapon != null) {
				this.bDoingAttack = true;
				// The weapon fills AnimName and AnimationDuration, but playback below uses
				// SpeedModifier and does not pass the duration.
				this.HHPawnOwner.myWeapon.GetWeaponFiringInformation(out this.AnimName, out this.AnimationDuration);
				this.HHPawnOwner.SM_Play(this.AnimName, this.SpeedModifier);
			}
		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove) {
			if (this.HHPawnOwner != null && this.HHPawnOwner.myWeapon != null) {
				// Resets the weapon's time dilation to 1 before it is told firing finished and is
				// forced to end fire. The base call afterwards handles the attached emitters.
				this.HHPawnOwner.myWeapon.CustomTimeDilation = 1f;

				this.HHPawnOwner.myWeapon.HandleFinishedFiring();
				this.HHPawnOwner.myWeapon.ForceEndFire();
				this.bDoingAttack = false;
			}

			base.SpecialMoveEnded(PrevMove, NextMove);
		}
	}

	/// <summary>
	/// A burrow move that makes the pawn invulnerable and immune to every status while it runs. Its
	/// SpecialMove value is SM_Exit as assigned here. The "Out1" default is overwritten by the
	/// pawn's BurrowAnim when the move starts.
	/// </summary>
	public class HSM_Burrow : HHSpecialMove {
		public HSM_Burrow() {
			this.SpecialMove    = HHGamePawn.ESpecialMove.SM_Exit;
			// SM_None means the move simply ends when its animation finishes.
			this.ChainedSpecialMove = HHGamePawn.ESpecialMove.SM_None;
			this.AnimName          = "Out1";

			this._bDisableMovement = true;
			this.bDisablePhysics   = true;
		}

		public override bool bIsInvulnerable => true;
		public override bool bImmuneStun => true;
		public override bool bImmuneKnockdown => true;
		public override bool bImmuneKnockback => true;
		public override bool bImmunePowerDown => true;
		
		public HHGamePawn.ESpecialMove ChainedSpecialMove { get; set; }

		/// <summary>
		/// Does not call the base check, so the move can start even when another special move is
		/// active. It requires a live, undeleted, not-yet-burrowed pawn that has a burrow
		/// animation.
		/// </summary>
		protected override bool InternalCanDoSpecialMove() {
			return this.HHPawnOwner != null && this.HHPawnOwner.Health > 0 && !this.HHPawnOwner.bDeleteMe &&
			       !this.HHPawnOwner.bBurrowed && this.HHPawnOwner.HasBurrowAnim;
		}

		/// <summary>
		/// Nothing can interrupt a burrow once it has started.
		/// </summary>
		public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove) {
			return false;
		}

		/// <summary>
		/// Returns true for every move except SM_Unburrow.
		/// </summary>
		public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove) {
			switch (InMove) {
				case HHGamePawn.ESpecialMove.SM_Unburrow:
					return false;
			}

			return true;
		}

		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove) {
			if (this.HHPawnOwner != null) {
				// bBurrowed is set before the animation plays, which stops
				// InternalCanDoSpecialMove from allowing a second burrow. Nothing here clears it
				// again.
				this.HHPawnOwner.bBurrowed = true;
				this.bDoingBurrow      = true;

				AnimName = this.HHPawnOwner.BurrowAnim;
				// A positive AnimationDuration stretches the clip to that length; otherwise it
				// plays at SpeedModifier.
				if (this.AnimationDuration > 0f) {
					this.HHPawnOwner.SM_PlayByDuration(AnimName, this.AnimationDuration);
				}
				else {
					this.HHPawnOwner.SM_Play(AnimName, this.SpeedModifier);
				}
			}
		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove) {
			this.bDoingBurrow = false;
			base.SpecialMoveEnded(PrevMove, NextMove);
		}

		/// <summary>
		/// When a chained move is set and the pawn has it, that move is started with the second
		/// argument true instead of ending to SM_None. If the pawn lacks the chained move, the move
		/// ends normally through the base method.
		/// </summary>
		public override void SM_AnimEndNotify(
			HHSkeletonAnimation skeletonAnimation, AnimationState state, int trackIndex, int loopCount) {
			this.bDoingBurrow = false;
			if (this.ChainedSpecialMove != HHGamePawn.ESpecialMove.SM_None) {
				var move = this.HHPawnOwner.FindSpecialMove(ChainedSpecialMove);
				if (move != null) {
					this.HHPawnOwner.DoSpecialMove(ChainedSpecialMove, true);
				}
				else {
					base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
				}
			}
			else {
				base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
			}
		}
	}
}
