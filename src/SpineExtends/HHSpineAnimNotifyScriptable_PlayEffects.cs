/*
 * Spawns a pooled emitter when a Spine animation event fires and returns it to the pool when the
 * notify ends; the package, placement, scale, roll, color and render queue are set per notify.
 * eventNotify filters the owner and package, and then SpawnEmitter takes an emitter from
 * NxEmitterPool. It places the emitter with one of two GetWorldLocationAndRotation overloads,
 * chosen by whether it is an HHSpineEmitter, then attaches, configures and activates it and keeps
 * it in P_EffectAsset. eventNotifyEnd reads that same property to deactivate and release it, so
 * each notify instance tracks at most one live emitter.
 */
using Telnolor;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Engine.Effects;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.Helper;
using Telnolor.Pool;
using Newtonsoft.Json;
using Spine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
    [Serializable]
	public class HHSpineAnimNotifyScriptable_PlayEffects : HHSpineAnimNotifyScriptable
	{
		#region Members
		/// <summary>
		/// Only used when no socket name is set: with a bone name it decides whether the emitter is
		/// attached to that bone.
		/// </summary>
		[DescriptionAttribute("if True, attach to actor's socket")]
		[SerializeField]
		public bool bAttached;
		/// <summary>
		/// if True, plays loop
		/// </summary>
		[DescriptionAttribute("if True, plays loop")]
		[SerializeField]
		public bool loop;

		/// <summary>
		/// Pool key for NxEmitterPool.GetEmitter; null or empty makes eventNotify spawn nothing.
		/// </summary>
		[DescriptionAttribute("Effects package to be played. Spine Animation Assetbundle Package.")]
		[SerializeField]
		public string SpineEffectAssetPackage;

		
		/// <summary>
		/// Effect will be attached to the socket name
		/// </summary>
		[SerializeField]
		[DescriptionAttribute("Effect will be attached to the socket name")]
		public string attachSocketname = string.Empty;
		/// <summary>
		/// Also selects the bone matrix for placement even when bAttached is false; attaching to
		/// the bone additionally needs bAttached.
		/// </summary>
		[DescriptionAttribute("Effect will be attached to the Bone name. Apply when there is no socket name.")]
		[SerializeField]
		public string attachBonename = string.Empty;
		
		/// <summary>
		/// An empty value falls back to Effect when applied to a spine emitter.
		/// </summary>
		[SerializeField]
		[DescriptionAttribute("Animation that will play the name")]
		public string animationName = "Effect";

		[DescriptionAttribute("Effect attached offset. Apply when there is no socket name.")]
		[SerializeField]
		public Vector3 SpineEffectOffset = Vector3.zero;

		/// <summary>
		/// Its absolute value scales the placement matrix, while the signed value goes to
		/// HHMathHelper.IsFlipedVert as a rotation offset and gives the size read back as world
		/// scale.
		/// </summary>
		[DescriptionAttribute("Effect attached adjust scale.")]
		[SerializeField]
		public Vector3 SpineEffectAdjustScale = Vector3.one;

		/// <summary>
		/// Added about the z axis, e.g. 30 adds (0, 0, 30) degrees to the local Euler angles.
		/// </summary>
		[SerializeField]
		[DescriptionAttribute("Effect attached adjust Roll. unit is Degree. Apply when there is no socket name.")]
		public float SpineEffectAdjustRoll;

		[DescriptionAttribute("Effect attached overlay color.")]
		[SerializeField]
		public Color SpineEffectOverlayColor = Color.white;

		/// <summary>
		/// Copied only onto spine emitters.
		/// </summary>
		[SerializeField]
		[DescriptionAttribute("Custom Render Queue. -1 means use shader default render Q. Background is 1000, Geometry is 2000, AlphaTest is 2450, Transparent is 3000 and Overlay is 4000.")]
		public int CustomRenderQueue = -1;

		/// <summary>
		/// Emitter Instance Asset.
		/// set in playback
		/// </summary>
		public NxEmitterBase P_EffectAsset { get; set; }
		#endregion
		/// <summary>
		/// Deactivates and releases the stored emitter, then clears the property so a repeated end,
		/// or an end without a spawn, does nothing.
		/// </summary>
		protected override void eventNotifyEnd(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry, float AnimCurrentTime)
		{
			if (P_EffectAsset != null)
			{
				P_EffectAsset.DeactivateSystem();

				NxSingleton<NxEmitterPool>.instance.ReleaseEmitter(P_EffectAsset);

				P_EffectAsset = null;
			}
		}
		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			// EffectIsRelevant filters by the owner's location before any pool access.
			if (Owner == null || !HHTeamGame.EffectIsRelevant( Owner.GetLocation()))
				return;

			if(thisSkeletonAnimation == null || String.IsNullOrEmpty(SpineEffectAssetPackage))
				return;

			SpawnEmitter( Owner, thisSkeletonAnimation, trackEntry );
		}


		/// <summary>
		/// Pool ownership: the emitter stays in P_EffectAsset until eventNotifyEnd releases it,
		/// while every failed placement releases it at once.
		/// </summary>
		protected void SpawnEmitter(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			//spawn
			P_EffectAsset = NxSingleton<NxEmitterPool>.instance.GetEmitter(SpineEffectAssetPackage);

			if (P_EffectAsset == null)
				return;//No asset
			
			if (thisSkeletonAnimation.cachedTransform == null)
				thisSkeletonAnimation.cachedTransform = thisSkeletonAnimation.transform;

			Vector3 worldLocation;
			Quaternion worldRotation;
			Vector3 worldScale;

			// Spine emitters are placed from the socket, bone or skeleton matrix alone; other
			// emitters have their own local position and rotation folded into the placement.
			HHSpineEmitter spineEmitter = P_EffectAsset as HHSpineEmitter;

			if (spineEmitter != null)
			{
				//spawn effect using shader
				if (!GetWorldLocationAndRotation(Owner, thisSkeletonAnimation, out worldLocation, out worldRotation, out worldScale))
				{
					//failed to get location and rotation
					NxSingleton<NxEmitterPool>.instance.ReleaseEmitter(P_EffectAsset);
					// Clearing the reference keeps a later notify end from releasing it again.
					P_EffectAsset = null;
					return;
				}
				spineEmitter.AnimName = String.IsNullOrEmpty(animationName) ? "Effect" : animationName;
				spineEmitter.SetOverlayColor(SpineEffectOverlayColor);
				spineEmitter.CustomRenderQueue = CustomRenderQueue;
			}
			else
			{
				// Taken from the emitter's transform before it is moved, and used as the local
				// part of the placement.
				Quaternion originalRotation = P_EffectAsset.transform.localRotation;
				Vector3 originalLocation = P_EffectAsset.transform.localPosition;

				if (!GetWorldLocationAndRotation(Owner, thisSkeletonAnimation, originalLocation, originalRotation, out worldLocation, out worldRotation, out worldScale))
				{
					//failed to get location and rotation
					NxSingleton<NxEmitterPool>.instance.ReleaseEmitter(P_EffectAsset);
					P_EffectAsset = null;
					return;
				}
			}
			

			// Only the x component of the world scale is used, e.g. (2, 3, 1) gives a multiplier
			// of 2.
			P_EffectAsset.startSizeMultiplier = worldScale.x;

			P_EffectAsset.Rotation = worldRotation;
			P_EffectAsset.Location = worldLocation;

			//Attach effect to the socket
			if (!String.IsNullOrEmpty(attachSocketname)==true)
			{
				thisSkeletonAnimation.AttachComponentToSocket(P_EffectAsset, attachSocketname);
			}
			else if (!String.IsNullOrEmpty(attachBonename)==true && bAttached==true)
			{
				thisSkeletonAnimation.AttachComponentToBone(P_EffectAsset, attachBonename);
			}
			//Adjust effect speed synching with character.

			if (Owner as HHGamePawn!=null )
				P_EffectAsset.playbackSpeed = (Owner as HHGamePawn).FireRateMultiplier;	//apply fire rate
			else
				P_EffectAsset.playbackSpeed = 1f;	//apply fire rate

			if (Owner != null)
				P_EffectAsset.SetOwner(Owner);

            // For Loop
            P_EffectAsset.loop = loop;
            
			// Switching the GameObject off and on re-runs its disable and enable callbacks for
			// non-spine emitters before ActivateSystem.
			if (spineEmitter == null)
			{
				//compatibility with original Element. (not spine)
				P_EffectAsset.gameObject.SetActive(false);	//deactivating
				P_EffectAsset.gameObject.SetActive(true);
			}

			//Gameobject Activate
			P_EffectAsset.ActivateSystem();

			//Notify pawn that effect has played

			if (Owner as ISpineAnimNotify != null)
				(Owner as ISpineAnimNotify).AnimNotify_PlayEffect(this.P_EffectAsset);
		}
		
		/// <summary>
		/// Placement for non-spine emitters. The socket branch ignores offset and roll and takes
		/// its rotation only from the local rotation plus the horizontal flip offset, not from the
		/// socket. The bone and skeleton branches add offset, vertical flip and roll to the local
		/// transform first.
		/// </summary>
		protected virtual bool GetWorldLocationAndRotation(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, Vector3 localPosition, Quaternion localRotation, out Vector3 outLocation, out Quaternion outRotation, out Vector3 outScale)
		{
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale = Vector3.one;


			Matrix4x4 socketMatrix = Matrix4x4.identity;

			if (!String.IsNullOrEmpty(attachSocketname) == true)
			{
				if (thisSkeletonAnimation.GetSocketWorldMatrix(attachSocketname, ref socketMatrix))
				{
					var resultMatrix = socketMatrix * Matrix4x4.TRS(localPosition, localRotation, Helper.MathHelper.Abs(SpineEffectAdjustScale));	//apply width and height
					
					outLocation = resultMatrix.GetPosition();
					// Depth is replaced by the owner's z, or the skeleton's when there is no
					// owner, minus HHGame.MakePixelPerfectUnit; e.g. an owner at z = 5 gives 5
					// minus that unit.
					outLocation.z = (Owner != null ? Owner.GetLocation().z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;

					// Scale uses the signed adjust scale under the socket matrix, without the
					// local rotation.
					outScale = (socketMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, SpineEffectAdjustScale)).GetScale();
					outRotation = Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, Owner));
				}
				else
				{
					// A missing socket or bone fails the whole placement, so the caller releases
					// the emitter.
					return false;
				}
			}
			else if (!String.IsNullOrEmpty(attachBonename) == true)
			{
				if (thisSkeletonAnimation.GetBoneWorldMatrix(attachBonename, ref socketMatrix))
				{
					// Absolute scale keeps the matrix unflipped; the sign instead becomes an Euler
					// offset from IsFlipedVert, added together with the roll about z.
					Matrix4x4 localMatrix = Matrix4x4.TRS(localPosition + SpineEffectOffset, Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * SpineEffectAdjustRoll), Helper.MathHelper.Abs(SpineEffectAdjustScale));
					var resultMatrix = socketMatrix * localMatrix;

					outLocation = resultMatrix.GetPosition();

					outLocation.z = (Owner != null ? Owner.GetLocation().z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;

					outScale = (socketMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, SpineEffectAdjustScale)).GetScale();	//promise : not include rotation.
					outRotation = Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, Owner));
				}
				else
				{
					return false;
				}
			}
			else
			{
				Matrix4x4 localMatrix = Matrix4x4.TRS(localPosition + SpineEffectOffset, Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * SpineEffectAdjustRoll), Helper.MathHelper.Abs(SpineEffectAdjustScale));

				// With neither name set, the skeleton's own local-to-world matrix is the parent.
				var resultMatrix = thisSkeletonAnimation.localToWorldMatrix * localMatrix;

				outLocation = resultMatrix.GetPosition();
				outLocation.z = (Owner != null ? Owner.GetLocation().z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;

				outScale = (thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, SpineEffectAdjustScale)).GetScale();
				outRotation = Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, Owner));
			}
			
			return true;
		}
		/// <summary>
		/// Placement for HHSpineEmitter effects: there is no emitter-local transform, and every
		/// branch takes its rotation from the combined matrix, so socket or bone rotation carries
		/// through.
		/// </summary>
		protected virtual bool GetWorldLocationAndRotation(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, out Vector3 outLocation, out Quaternion outRotation, out Vector3 outScale)
		{
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale = Vector3.one;


			Matrix4x4 socketMatrix = Matrix4x4.identity;

			if (!String.IsNullOrEmpty(attachSocketname) == true)
			{
				if (thisSkeletonAnimation.GetSocketWorldMatrix(attachSocketname, ref socketMatrix))
				{
					// The socket branch applies neither offset nor roll, only the absolute adjust
					// scale.
					var resultMatrix = socketMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Helper.MathHelper.Abs(SpineEffectAdjustScale));	//apply width and height
					
					outLocation = resultMatrix.GetPosition();
					outLocation.z = (Owner != null ? Owner.GetLocation().z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;

					// Unlike the bone and skeleton branches, scale is read from the
					// absolute-scaled result matrix.
					outScale = resultMatrix.GetScale();
					outRotation = resultMatrix.Rotation();
				}
				else
				{
					return false;
				}
			}
			else if (!String.IsNullOrEmpty(attachBonename) == true)
			{
				if (thisSkeletonAnimation.GetBoneWorldMatrix(attachBonename, ref socketMatrix))
				{
					Matrix4x4 localMatrix = Matrix4x4.TRS(SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * SpineEffectAdjustRoll), Helper.MathHelper.Abs(SpineEffectAdjustScale));
					var resultMatrix = socketMatrix * localMatrix;

					outLocation = resultMatrix.GetPosition();
					outLocation.z = (Owner != null ? Owner.GetLocation().z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;

					outScale = (socketMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, SpineEffectAdjustScale)).GetScale();	//promise : not include rotation.
					outRotation = resultMatrix.Rotation();
				}
				else
				{
					return false;
				}
			}
			else
			{
				Matrix4x4 localMatrix = Matrix4x4.TRS(SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * SpineEffectAdjustRoll), Helper.MathHelper.Abs(SpineEffectAdjustScale));
				var resultMatrix = thisSkeletonAnimation.localToWorldMatrix * localMatrix;

				outLocation = resultMatrix.GetPosition();
				outLocation.z = (Owner != null ? Owner.GetLocation().z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;

				outScale = (thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, SpineEffectAdjustScale)).GetScale();
				outRotation = resultMatrix.Rotation();
			}
			
			return true;
		}
	}
}
