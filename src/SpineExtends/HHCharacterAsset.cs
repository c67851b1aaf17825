using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// The component at the root of a character prefab (one per spine model package): the
	/// character's skeleton animation and what the pawn takes from the model when it wears it —
	/// sockets, collider, mesh scale and offset, shadow, avoidance agent, jiggle, and the names of
	/// its special animations. The spine character pool hands out copies and takes them back
	/// through Reset.
	/// </summary>
	public class HHCharacterAsset : MonoBehaviour
	{
		[SerializeField]
		private HHSkeletonAnimation _CharacterAnimation;

		[Tooltip("Body centre socket (the pawn tracks its movement).")]
		public Transform PelvisSocket;
		[Tooltip("Sockets where hit effects are shown (one picked at random).")]
		public Transform[] HitEffectSockets;
		[Tooltip("Sockets the weapon fires from.")]
		public Transform[] WeaponFiringSockets;

		[Tooltip("Scale of the model against the pawn (also scales its collision).")]
		public Vector2 MeshScale = Vector2.one;
		public Vector2 MeshOffset = Vector2.zero;

		[Tooltip("The body's box: the pawn's collision size and centre come from it.")]
		public BoxCollider2D PawnCollider;
		public HHLocalAvoidance LocalAvoidanceAgent;
		public HHJiggleHelper JiggleHelper;
		public HHBlobShadow BlobShadow;

		[Tooltip("Animations of the character's special moves (empty: it has none).")]
		public string PawnAnim_Enterance = string.Empty;
		public string PawnAnim_Exit = string.Empty;
		public string PawnAnim_WonTheMatch = string.Empty;
		public string PawnAnim_Roar = string.Empty;
		public string PawnAnim_FullBodyHitReaction = string.Empty;
		public string[] PawnAnim_HitReaction;

		/// <summary>The character's skeleton animation (on this object or a child).</summary>
		public HHSkeletonAnimation CharacterAnimation
		{
			get
			{
				if (_CharacterAnimation == null)
					_CharacterAnimation = GetComponentInChildren<HHSkeletonAnimation>(true);
				return _CharacterAnimation;
			}
		}

		public bool HasEnteranceAnimation { get { return HasAnimation(PawnAnim_Enterance); } }
		public bool HasExitAnimation { get { return HasAnimation(PawnAnim_Exit); } }

		/// <summary>The skeleton has an animation of that name (an empty name: no).</summary>
		public bool HasAnimation(string animName)
		{
			if (string.IsNullOrEmpty(animName) || CharacterAnimation == null)
				return false;
			if (CharacterAnimation.GetAnimation(animName) != null)
				return true;
			// The prefab itself has no state yet: look in its skeleton data.
			SkeletonDataAsset dataAsset = CharacterAnimation.skeletonDataAsset;
			Spine.SkeletonData data = dataAsset != null ? dataAsset.GetSkeletonData(true) : null;
			return data != null && data.FindAnimation(animName) != null;
		}

		/// <summary>
		/// Sets the blend time between standing and moving, both ways, on the character's mix data
		/// (shared by every copy of the model, so it is done once on the prefab before pooling).
		/// </summary>
		public void SetupCharacterAnimation(float blendDuration)
		{
			HHSkeletonAnimation anim = CharacterAnimation;
			if (anim == null)
				return;
			if (anim.state != null)
			{
				anim.ApplyDefaultAnimBlendForCharacter(blendDuration);
				return;
			}
			Spine.AnimationStateData stateData = anim.skeletonDataAsset != null ? anim.skeletonDataAsset.GetAnimationStateData() : null;
			if (stateData == null)
				return;
			Spine.Animation stand = stateData.SkeletonData.FindAnimation("Stand");
			Spine.Animation move = stateData.SkeletonData.FindAnimation("Move");
			if (stand != null && move != null)
			{
				stateData.SetMix(stand, move, blendDuration);
				stateData.SetMix(move, stand, blendDuration);
			}
		}

		/// <summary>The effect packages and sounds that the notifies of the character's animations use (to preload them).</summary>
		public void GetAttachedAnimNotifyAssets(ref List<string> assetPackages, ref List<string> assetSounds)
		{
			HHSkeletonAnimation[] animations = GetComponentsInChildren<HHSkeletonAnimation>(true);
			for (int i = 0; i < animations.Length; i++)
				animations[i].GetAttachedAnimNotifyAssets(ref assetPackages, ref assetSounds);
		}

		/// <summary>
		/// Puts the character back as the pool keeps it: no owner (colours, skin and handlers back to
		/// default, the start and complete handlers on again), nothing playing, normal speed, no root
		/// motion left over, shadow hidden and collider off (the pawn that wears it turns them on).
		/// </summary>
		public void Reset()
		{
			HHSkeletonAnimation anim = CharacterAnimation;
			if (anim != null)
			{
				anim.SetOwner(null, false, true);
				anim.SetupAnimationDefaultNotify(false);
				anim.bPauseAnimation = false;
				anim.bSuppressedEvent = false;
				anim.currentAnimSpeedRate = anim.DefaultAnimSpeed;
				Vector3 leftOver = anim.RootMotionDelta;	// reading it drains the stored deltas
				leftOver.x = 0f;
			}
			if (BlobShadow != null)
				BlobShadow.SetActiveSystem(false);
			if (PawnCollider != null)
				PawnCollider.enabled = false;
			if (JiggleHelper != null)
				JiggleHelper.StopJiggle();
			transform.localScale = Vector3.one;
		}
	}
}
