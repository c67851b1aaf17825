/*
 * Places a foot-down effect for a Spine animation event, first letting the owner handle it and
 * falling back to the inherited emitter spawn only when AnimNotify_PlayFootDownEffect returns
 * false. Both placement overrides keep the base order of socket, then bone, then skeleton. When
 * the owner is an ICollider they size the effect from its collision radius. They also keep the
 * depth given by the matrix instead of moving it in front of the owner.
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
using System.ComponentModel;
using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
    public class HHSpineAnimNotifyScriptable_PlayFootDownEffect : HHSpineAnimNotifyScriptable_PlayEffects
	{
		#region Member
		/// <summary>
		/// Marked for Json.NET serialization.
		/// </summary>
		[JsonProperty]
        [DescriptionAttribute("0 means left foot, otherwise right foot")]
        public int FootDown;
		#endregion Member

		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			if (Owner == null || !HHTeamGame.EffectIsRelevant( Owner.GetLocation()))
				return;

			// Owners that are not ISpineAnimNotify get nothing, and a handler returning true
			// consumes the event; so the base spawn runs only for a notify-aware owner whose
			// handler returns false.
			if(!(Owner is ISpineAnimNotify) || (Owner as ISpineAnimNotify).AnimNotify_PlayFootDownEffect(this, thisSkeletonAnimation, trackEntry))
				return;

			base.eventNotify(Owner, thisSkeletonAnimation, trackEntry);
		}

		/// <summary>
		/// Override used for emitters that are not HHSpineEmitter. Scale is the collider radius
		/// times 0.77 for ICollider owners, e.g. radius 2 gives (1.54, 1.54, 1.54), or else the
		/// absolute adjust scale, and it is never multiplied by the socket or bone scale. Only the
		/// emitter's local rotation is folded in; its local position is not applied.
		/// </summary>
		protected override bool GetWorldLocationAndRotation(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, Vector3 localPosition, Quaternion localRotation, out Vector3 outLocation, out Quaternion outRotation, out Vector3 outScale)
		{
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale = Vector3.one;


			Matrix4x4 socketMatrix = Matrix4x4.identity;

			ICollider collider = Owner as ICollider;

			if (!String.IsNullOrEmpty(attachSocketname) == true)
			{
				if (thisSkeletonAnimation.GetSocketWorldMatrix(attachSocketname, ref socketMatrix))
				{
					// In the socket branch the adjust offset and roll are not applied; only the
					// local rotation and the chosen scale sit under the socket matrix.
					var resultMatrix = socketMatrix * Matrix4x4.TRS(Vector3.zero, localRotation, collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale));

					outScale = collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale);	//promise : not include rotation.
					outRotation = resultMatrix.Rotation();
					outLocation = resultMatrix.GetPosition();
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
					Matrix4x4 localMatrix = Matrix4x4.TRS(SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * this.SpineEffectAdjustRoll), collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale));

					// The local rotation sits between the bone matrix and the offset matrix, so
					// the offset and roll are turned by it.
					var resultMatrix = socketMatrix * Matrix4x4.TRS(Vector3.zero, localRotation, Vector3.one) * localMatrix;

					outScale = collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale);	//promise : not include rotation.
					outRotation = resultMatrix.Rotation();
					outLocation = resultMatrix.GetPosition();
				}
				else
				{
					return false;
				}
			}
			else
			{
				Matrix4x4 localMatrix = Matrix4x4.TRS(SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * this.SpineEffectAdjustRoll), collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale));

				// Without socket or bone, the skeleton's local-to-world matrix is the base, with
				// the same rotation-then-offset order as the bone branch.
				var resultMatrix = thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, localRotation, Vector3.one) * localMatrix;

				outScale = collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale);	//promise : not include rotation.
				outRotation = resultMatrix.Rotation();
				outLocation = resultMatrix.GetPosition();
			}

			return true;
		}

		/// <summary>
		/// Override for HHSpineEmitter effects: it uses the same collider-based sizing with no
		/// emitter-local rotation, so rotation comes wholly from the socket, bone or skeleton
		/// matrix combined with the flip and roll offsets.
		/// </summary>
		protected override bool GetWorldLocationAndRotation(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, out Vector3 outLocation, out Quaternion outRotation, out Vector3 outScale)
		{
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale = Vector3.one;


			Matrix4x4 socketMatrix = Matrix4x4.identity;

			// Null when the owner is not an ICollider, which switches every branch to the absolute
			// adjust scale.
			ICollider collider = Owner as ICollider;

			if (!String.IsNullOrEmpty(attachSocketname) == true)
			{
				if (thisSkeletonAnimation.GetSocketWorldMatrix(attachSocketname, ref socketMatrix))
				{
					var resultMatrix = socketMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale));

					outScale = collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale);	//promise : not include rotation.
					outRotation = resultMatrix.Rotation();
					outLocation = resultMatrix.GetPosition();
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
					Matrix4x4 localMatrix = Matrix4x4.TRS(SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * this.SpineEffectAdjustRoll), collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale));

					var resultMatrix = socketMatrix * localMatrix;

					outScale = collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale);	//promise : not include rotation.
					outRotation = resultMatrix.Rotation();
					outLocation = resultMatrix.GetPosition();
				}
				else
				{
					return false;
				}
			}
			else
			{
				Matrix4x4 localMatrix = Matrix4x4.TRS(SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(SpineEffectAdjustScale) + Vector3.forward * this.SpineEffectAdjustRoll), collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale));

				var resultMatrix = thisSkeletonAnimation.localToWorldMatrix * localMatrix;

				outScale = collider != null ? Vector3.one * collider.GetCollisionRadius() * 0.77f : Helper.MathHelper.Abs(this.SpineEffectAdjustScale);	//promise : not include rotation.
				outRotation = resultMatrix.Rotation();
				outLocation = resultMatrix.GetPosition();
			}

			return true;
		}
	}
}
