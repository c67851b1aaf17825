using Telnolor.Engine.Effects;
using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// An effect drawn by a spine skeleton (hits, muzzle flashes, projectiles in flight, UI
	/// bursts): activating it plays its animation (AnimName, "Effect" by default) on its skeleton
	/// animation, looping or once; a run that does not loop ends the effect when the animation
	/// completes (OnSystemFinished, which gives pooled effects back). The skeleton follows the
	/// effect's owner's time dilation and the effect's playback speed.
	/// </summary>
	public class HHSpineEmitter : NxEmitterBase
	{
		[SerializeField]
		protected HHSkeletonAnimation SkeletonAnim;

		[SerializeField]
		protected string DefaultAnimName = "Effect";

		private string m_animName;
		private int m_customRenderQueue = -1;
		private int[] m_shaderRenderQueues;
		private bool m_bListening;

		/// <summary>The skeleton animation that draws the effect (on this object or a child).</summary>
		public HHSkeletonAnimation SkeletonAnimation
		{
			get
			{
				if (SkeletonAnim == null)
					SkeletonAnim = GetComponentInChildren<HHSkeletonAnimation>(true);
				return SkeletonAnim;
			}
		}

		/// <summary>The animation the next activation plays.</summary>
		public string AnimName
		{
			get { return string.IsNullOrEmpty(m_animName) ? DefaultAnimName : m_animName; }
			set { m_animName = value; }
		}

		/// <summary>
		/// The render queue of the effect's materials (drawn over or under other things); -1 puts
		/// back each material's own queue.
		/// </summary>
		public int CustomRenderQueue
		{
			get { return m_customRenderQueue; }
			set
			{
				m_customRenderQueue = value;
				HHSkeletonAnimation anim = SkeletonAnimation;
				Renderer effectRenderer = anim != null ? anim.GetComponent<Renderer>() : null;
				if (effectRenderer == null)
					return;
				Material[] materials = effectRenderer.sharedMaterials;
				if (m_shaderRenderQueues == null || m_shaderRenderQueues.Length != materials.Length)
				{
					m_shaderRenderQueues = new int[materials.Length];
					for (int i = 0; i < materials.Length; i++)
						m_shaderRenderQueues[i] = materials[i] != null ? materials[i].renderQueue : -1;
				}
				for (int i = 0; i < materials.Length; i++)
				{
					if (materials[i] != null)
						materials[i].renderQueue = value >= 0 ? value : m_shaderRenderQueues[i];
				}
			}
		}

		/// <summary>One run of the current animation, in seconds at normal speed (0 without one).</summary>
		public override float duration
		{
			get
			{
				HHSkeletonAnimation anim = SkeletonAnimation;
				return anim != null ? anim.GetAnimDuration(AnimName) : 0f;
			}
		}

		public override bool isPaused { get { return bActivated && SkeletonAnimation != null && SkeletonAnimation.bPauseAnimation; } }
		public override bool isPlaying { get { return bActivated && !isPaused; } }

		/// <summary>Tints the effect (white: as drawn).</summary>
		public void SetOverlayColor(Color overlayColor)
		{
			HHSkeletonAnimation anim = SkeletonAnimation;
			if (anim != null)
				anim.SetOverlayColor(overlayColor);
		}

		public override void SetAnimName(string animName)
		{
			AnimName = animName;
		}

		public override bool HasAnimation(string animName)
		{
			HHSkeletonAnimation anim = SkeletonAnimation;
			return anim != null && anim.GetAnimation(animName) != null;
		}

		void Start()
		{
			if (bAutoActivate && !bActivated)
				ActivateSystem();
		}

		void Update()
		{
			OnUpdate(Time.deltaTime);
		}

		/// <summary>Plays AnimName from its start (looping if loop); an effect without that animation ends at once.</summary>
		public override void ActivateSystem()
		{
			base.ActivateSystem();
			Play(0, AnimName, loop);
		}

		/// <summary>Plays an animation of the effect now (the effect counts as active until a run that does not loop completes).</summary>
		public override void PlayAnimation(int trackIndex, string animName, bool bLoop)
		{
			if (!bActivated)
				base.ActivateSystem();
			if (!string.IsNullOrEmpty(animName))
				AnimName = animName;
			Play(trackIndex, AnimName, bLoop);
		}

		private void Play(int trackIndex, string animName, bool bLoop)
		{
			HHSkeletonAnimation anim = SkeletonAnimation;
			if (anim == null || anim.GetAnimation(animName) == null)
			{
				Debug.LogWarning(name + " - no spine effect animation " + animName);
				Finish();
				return;
			}
			if (!anim.gameObject.activeSelf)
				anim.gameObject.SetActive(true);
			Listen(anim);
			anim.Owner = Owner;
			anim.bPauseAnimation = false;
			anim.DefaultAnimSpeed = PlaybackScale();
			anim.PlayAnimation(trackIndex, animName, bLoop, false, true);
		}

		/// <summary>Stops the animation and ends the effect (OnSystemFinished).</summary>
		public override void DeactivateSystem()
		{
			if (!bActivated)
				return;
			HHSkeletonAnimation anim = SkeletonAnimation;
			if (anim != null)
				anim.ClearCurrentAnimation();
			base.DeactivateSystem();
		}

		public override void PauseSystem()
		{
			base.PauseSystem();
			if (bActivated && SkeletonAnimation != null)
				SkeletonAnimation.bPauseAnimation = true;
		}

		public override void ResumeSystem()
		{
			base.ResumeSystem();
			if (bActivated && SkeletonAnimation != null)
				SkeletonAnimation.bPauseAnimation = false;
		}

		/// <summary>
		/// The skeleton counts the effect's time itself (its Update); here it is kept on the owner's
		/// dilation and the playback speed (the effect's own dilation when it has no owner).
		/// </summary>
		public override void OnUpdate(float deltaTime)
		{
			if (!bActivated)
				return;
			HHSkeletonAnimation anim = SkeletonAnimation;
			if (anim == null)
				return;
			anim.Owner = Owner;
			anim.DefaultAnimSpeed = PlaybackScale();
			anim.currentAnimSpeedRate = anim.DefaultAnimSpeed;
		}

		private float PlaybackScale()
		{
			return playbackSpeed * (Owner == null ? CustomTimeDilation : 1f);
		}

		/// <summary>Puts the effect back as made: stopped, untinted, own render queue, default animation.</summary>
		public override void Reset()
		{
			base.Reset();
			HHSkeletonAnimation anim = SkeletonAnimation;
			if (anim != null)
			{
				anim.ClearCurrentAnimation();
				anim.bPauseAnimation = false;
				anim.Owner = null;
				anim.SetOverlayColor(Color.white);
			}
			if (m_customRenderQueue != -1)
				CustomRenderQueue = -1;
			m_animName = null;
		}

		private void Listen(HHSkeletonAnimation anim)
		{
			if (m_bListening)
				return;
			anim.OnSystemFinished += OnAnimationComplete;
			m_bListening = true;
		}

		/// <summary>A run of the effect's animation completed: one that does not loop ends the effect.</summary>
		private void OnAnimationComplete(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
		{
			if (!bActivated)
				return;
			Spine.TrackEntry entry = state != null ? state.GetCurrent(trackIndex) : null;
			if (entry != null && entry.Loop)
				return;
			Finish();
		}

		/// <summary>Ends the effect: OnSystemFinished, then (bAutoDestroy) the object goes.</summary>
		private void Finish()
		{
			if (!bActivated)
				return;
			base.DeactivateSystem();
			if (bAutoDestroy)
			{
				transform.parent = null;
				Destroy(gameObject);
			}
		}

		void OnDestroy()
		{
			if (m_bListening && SkeletonAnim != null)
				SkeletonAnim.OnSystemFinished -= OnAnimationComplete;
		}
	}
}
