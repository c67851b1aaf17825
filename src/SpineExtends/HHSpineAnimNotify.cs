/*
 * Spine animation notifies that run gameplay reactions at animation events.
 * HHSpineAnimNotifyScriptable exposes Notify, NotifyTick and NotifyEnd, which pass the skeleton
 * animation's Owner into protected virtual hooks that do nothing by default. The sample subclasses
 * toggle a bone-follower particle system, forward to the owner's ISpineAnimNotify or
 * ISpineAnimNotify_CalcDamage implementation, or place an effect relative to the local camera.
 * Forwarding subclasses do nothing when the owner lacks the interface.
 */
using UnityEngine;

using Spine;

using Telnolor.Core;
using Telnolor.Helper;

using Telnolor.HiddenHeart.Networks;


#pragma warning disable 1591 // 1591 = MissingXmlCommentWarning

namespace Telnolor.HiddenHeart.SpineExtends
{
	[System.Serializable]
	public class HHSpineAnimNotify
	{
		public HHSpineAnimNotify()
			: base()
		{ }
		
		/// <summary>
		/// The base returns null, so callers must handle a missing instance.
		/// </summary>
		public virtual HHSpineAnimNotifyScriptable CreateInstance()
		{
			return null;
		}
	}
	
	public class HHSpineAnimNotifyScriptable : ScriptableObject
	{
		public HHSpineAnimNotifyScriptable()
			: base()
		{ }

		protected virtual void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			
		}
		protected virtual void eventNotifyTick(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry, float AnimCurrentTime, float AnimTimeStep, float InTotalDuration)
		{
			
		}
		protected virtual void eventNotifyEnd(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry, float AnimCurrentTime)
		{
			
		}

		/// <summary>
		/// thisSkeletonAnimation must be non-null, since its Owner is read before any hook runs.
		/// The same holds for NotifyTick and NotifyEnd.
		/// </summary>
		public void Notify(HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			eventNotify(thisSkeletonAnimation.Owner, thisSkeletonAnimation, trackEntry);
		}
		
		public void NotifyTick(HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry, float AnimCurrentTime, float AnimTimeStep, float InTotalDuration)
		{
			eventNotifyTick(thisSkeletonAnimation.Owner, thisSkeletonAnimation, trackEntry, AnimCurrentTime, AnimTimeStep, InTotalDuration);
		}
		
		public void NotifyEnd(HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry, float AnimCurrentTime)
		{
			eventNotifyEnd(thisSkeletonAnimation.Owner, thisSkeletonAnimation, trackEntry, AnimCurrentTime);
		}
	}
	
	#region Sample Anim Notify Classes
	public class HHSpineAnimNotifyScriptable_ActivateParticleSystem : HHSpineAnimNotifyScriptable
	{
		[Newtonsoft.Json.JsonProperty]
		[System.ComponentModel.Description("if True, play ParticleSystem with that found BoneFollower component by GUID.")]
		public bool bActivateSystem = false;
		
		[System.ComponentModel.Description("BoneFollower GUID")]
		[Newtonsoft.Json.JsonProperty]
		public string BoneFollowerGUID = string.Empty;

		public HHSpineAnimNotifyScriptable_ActivateParticleSystem()
			: base()
		{ }

		/// <summary>
		/// bActivateSystem chooses between activation and deactivation. The GUID is passed through
		/// unchanged, including when it is empty.
		/// </summary>
		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			if (bActivateSystem)
				thisSkeletonAnimation.BoneFollower_ActivateParticleSystem(BoneFollowerGUID);
			else
				thisSkeletonAnimation.BoneFollower_DeactivateParticleSystem(BoneFollowerGUID);
		}
	}

	public class HHSpineAnimNotifyScriptable_BuffEnforce : HHSpineAnimNotifyScriptable_PlayEffects
	{
		public HHSpineAnimNotifyScriptable_BuffEnforce()
			: base()
		{ }
		
		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			// Skips owners that are null or whose location is not effect-relevant, so nothing
			// plays for them.
			if (Owner == null || !HHTeamGame.EffectIsRelevant(Owner.GetLocation()))
				return;

			var HisNotify = Owner as ISpineAnimNotify;
			if (HisNotify != null)
				HisNotify.AnimNotify_PlayBuffEnforceEffect(this, thisSkeletonAnimation, trackEntry);
		}
	}

	public class HHSpineAnimNotifyScriptable_CalcDamage : HHSpineAnimNotifyScriptable
	{
		public HHSpineAnimNotifyScriptable_CalcDamage()
			: base()
		{ }

		/// <summary>
		/// The owner's damage calculation runs only when it implements ISpineAnimNotify_CalcDamage.
		/// </summary>
		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			var HisNotify = Owner as ISpineAnimNotify_CalcDamage;
			if (HisNotify != null)
				HisNotify.AnimNotify_CalcDamage(this, thisSkeletonAnimation, trackEntry);
		}
	}
	
	public class HHSpineAnimNotifyScriptable_EffectAtCamLocation : HHSpineAnimNotifyScriptable_PlayEffects
	{
		#region Fields
		[System.ComponentModel.Description("if True, apply owner flipped information")]
		public bool bFollowFlip = false;
		#endregion

		public HHSpineAnimNotifyScriptable_EffectAtCamLocation()
			: base()
		{ }
		
		/// <summary>
		/// Builds a camera-space transform: the offset local position, rotation from the vertical
		/// flip of the adjust scale plus roll about z, and the absolute adjust scale. It then takes
		/// the world position and copies y into z. The scale is always positive; with bFollowFlip
		/// the owner's horizontal flip is added to the rotation instead. It returns false with
		/// default outputs when there is no camera.
		/// </summary>
		protected override bool GetWorldLocationAndRotation(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, Vector3 localPosition, Quaternion localRotation, out Vector3 outLocation, out Quaternion outRotation, out Vector3 outScale)
		{
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale = Vector3.one;

			// Prefers the local player's camera and falls back to Camera.main. Unity's equality
			// check treats a destroyed camera as null.
			Camera camera_ = HHNetworkPlayer.LocalPC != null && HHNetworkPlayer.LocalPC.PlayerCamera != null ? HHNetworkPlayer.LocalPC.PlayerCamera : Camera.main;
			if (UnityEngine.Object.Equals(camera_, null))
				return false;

			Matrix4x4 Matrix4x4Location = camera_.cameraToWorldMatrix * Matrix4x4.TRS(localPosition + SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * SpineEffectAdjustRoll), MathHelper.Abs(SpineEffectAdjustScale));
			outLocation = MathHelperInternal.GetPosition(Matrix4x4Location);
			outLocation.z = outLocation.y;
			outScale = MathHelperInternal.Abs(MathHelperInternal.GetScale(thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, SpineEffectAdjustScale)));

			if (bFollowFlip)
				outRotation = Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, Owner));
			else
				outRotation = localRotation;

			return true;
		}
		
		/// <summary>
		/// Without a local position, the rotation is taken from the camera matrix. The flip is
		/// expressed through the scale sign: x is kept signed only when bFollowFlip is set,
		/// otherwise it is made positive.
		/// </summary>
		protected override bool GetWorldLocationAndRotation(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, out Vector3 outLocation, out Quaternion outRotation, out Vector3 outScale)
		{
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale = Vector3.one;

			Camera camera_ = HHNetworkPlayer.LocalPC != null && HHNetworkPlayer.LocalPC.PlayerCamera != null ? HHNetworkPlayer.LocalPC.PlayerCamera : Camera.main;
			if (UnityEngine.Object.Equals(camera_, null))
				return false;

			Matrix4x4 Matrix4x4Location = camera_.cameraToWorldMatrix * Matrix4x4.TRS(SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * SpineEffectAdjustRoll), MathHelper.Abs(SpineEffectAdjustScale));
			outLocation = MathHelperInternal.GetPosition(Matrix4x4Location);
			outLocation.z = outLocation.y;

			outScale = MathHelperInternal.GetScale(thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, SpineEffectAdjustScale));
			outRotation = HHHelper.Rotation(Matrix4x4Location);

			if (!bFollowFlip)
				outScale.x = Mathf.Abs(outScale.x);
			
			return true;
		}
	}
	#endregion
}
