using System;
using Telnolor.Core;
using UnityEngine;

namespace Telnolor.Engine.Effects
{
	/// <summary>
	/// The base of every visual effect of the engine (particle systems, tracers, spine effects, UV
	/// animations). An effect is activated, may be paused and resumed, and ends by itself (unless it
	/// loops) or when it is deactivated; when it ends it raises OnSystemFinished, which its users (and
	/// the emitter pool, to take it back) listen to. An effect may have an owner whose time dilation it
	/// follows, and may be attached to a transform (a socket or bone) that it then follows.
	/// The base keeps its own time only for the effects that drive it (NxEmitter); the others count
	/// their time in their own Update and call OnUpdate themselves.
	/// </summary>
	public class NxEmitterBase : NxActorBase
	{
		public delegate void SystemFinishedDelegate(NxEmitterBase thisEmitter);

		/// <summary>Raised once each time the effect ends.</summary>
		public event SystemFinishedDelegate OnSystemFinished;

		[SerializeField]
		protected bool bAutoActivate = false;
		[SerializeField]
		protected bool bAutoDestroy = false;
		[SerializeField]
		protected bool bDefaultLoop = false;
		[SerializeField]
		protected float DefaultDuration = 0f;

		[NonSerialized]
		protected bool bActivated;

		float m_startSizeMultiplier = 1f;
		float m_playbackSpeed = 1f;
		bool m_bBasePaused;
		float m_elapsed;
		Vector3 m_originalScale = Vector3.one;
		bool m_bOriginalScaleKnown;

		public float CustomTimeDilation = 1f;

		/// <summary>The actor whose time dilation the effect follows (a pawn, a trap).</summary>
		public IActor Owner { get; private set; }

		/// <summary>The transform the effect is attached to (null: it is free).</summary>
		public Transform attachedOwner { get; protected set; }

		/// <summary>The effect is playing (activated and not yet ended).</summary>
		public bool IsActive { get { return bActivated; } }

		public Quaternion Rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void SetLocation(Vector3 newLocation) { transform.position = newLocation; }

		public void SetOwner(IActor newOwner)
		{
			Owner = newOwner;
		}

		/// <summary>
		/// The size of the effect against its prefab's: the object's scale is the prefab's times this, a
		/// negative value mirroring it along x (as a flipped pawn is).
		/// </summary>
		public virtual float startSizeMultiplier
		{
			get { return m_startSizeMultiplier; }
			set
			{
				if (!m_bOriginalScaleKnown)
				{
					m_originalScale = transform.localScale;
					m_bOriginalScaleKnown = true;
				}
				m_startSizeMultiplier = value;
				float size = Mathf.Abs(value);
				transform.localScale = new Vector3(m_originalScale.x * value, m_originalScale.y * size, m_originalScale.z * size);
			}
		}

		/// <summary>How fast the effect plays (1: its own speed); a pawn's fire rate speeds its effects up.</summary>
		public virtual float playbackSpeed
		{
			get { return m_playbackSpeed; }
			set { m_playbackSpeed = value; }
		}

		public virtual bool loop
		{
			get { return bDefaultLoop; }
			set { bDefaultLoop = value; }
		}

		/// <summary>How long one run of the effect lasts, in seconds (0: until it is deactivated).</summary>
		public virtual float duration
		{
			get { return DefaultDuration; }
		}

		public virtual bool isPaused { get { return bActivated && m_bBasePaused; } }
		public virtual bool isPlaying { get { return bActivated && !m_bBasePaused; } }
		public virtual bool isStopped { get { return !bActivated; } }

		/// <summary>The time step of this effect: the frame's, scaled by its owner's (or its own) dilation and its playback speed.</summary>
		protected float ScaledDeltaTime(float deltaTime)
		{
			return deltaTime * (Owner != null ? Owner.CustomTimeDilation : CustomTimeDilation) * playbackSpeed;
		}

		// --- the effect's life ---
		public virtual void ActivateSystem()
		{
			bActivated = true;
			m_bBasePaused = false;
			m_elapsed = 0f;
		}

		public virtual void DeactivateSystem()
		{
			if (!bActivated)
				return;
			bActivated = false;
			m_bBasePaused = false;
			RaiseSystemFinishedEvent();
		}

		public virtual void PauseSystem()
		{
			if (bActivated)
				m_bBasePaused = true;
		}

		public virtual void ResumeSystem()
		{
			if (bActivated)
				m_bBasePaused = false;
		}

		/// <summary>
		/// Advances the effect by deltaTime: a non-looping effect with a duration ends when that much
		/// (scaled) time has passed, and then destroys itself if bAutoDestroy.
		/// </summary>
		public virtual void OnUpdate(float deltaTime)
		{
			if (!bActivated || m_bBasePaused)
				return;
			m_elapsed += ScaledDeltaTime(deltaTime);
			if (!loop && duration > 0f && m_elapsed >= duration)
			{
				m_elapsed = 0f;
				bActivated = false;
				RaiseSystemFinishedEvent();
				if (bAutoDestroy)
				{
					transform.parent = null;
					Destroy(gameObject);
				}
			}
			else if (loop && duration > 0f && m_elapsed >= duration)
			{
				m_elapsed -= duration;
			}
		}

		/// <summary>Puts the effect back as it was made (pools reuse effects).</summary>
		public new virtual void Reset()
		{
			bActivated = false;
			m_bBasePaused = false;
			m_elapsed = 0f;
			CustomTimeDilation = 1f;
			m_playbackSpeed = 1f;
			if (m_bOriginalScaleKnown)
				startSizeMultiplier = 1f;
			m_startSizeMultiplier = 1f;
		}

		// --- finished event ---
		public void AddSystemFinishedEvent(SystemFinishedDelegate handler)
		{
			if (handler == null)
				return;
			OnSystemFinished -= handler;
			OnSystemFinished += handler;
		}

		public void RemoveSystemFinishedEvent(SystemFinishedDelegate handler)
		{
			if (handler != null)
				OnSystemFinished -= handler;
		}

		/// <summary>Drops every listener of the finished event (the pool does this when it takes the effect back).</summary>
		public void ClearSystemFinishedEvents()
		{
			OnSystemFinished = null;
		}

		/// <summary>Tells the listeners that the effect has ended; a listener may remove itself or release the effect.</summary>
		public void RaiseSystemFinishedEvent()
		{
			SystemFinishedDelegate handlers = OnSystemFinished;
			if (handlers != null)
				handlers(this);
		}

		// --- attachment ---
		/// <summary>Attaches the effect to a transform (a socket or bone), which it then follows.</summary>
		public virtual void Attach(Transform Owner)
		{
			attachedOwner = Owner;
			if (Owner != null)
				transform.parent = Owner;
		}

		/// <summary>Frees the effect from the transform it was attached to.</summary>
		public virtual void Detach()
		{
			if (attachedOwner != null && transform.parent == attachedOwner)
				transform.parent = null;
			attachedOwner = null;
		}

		// --- animated effects ---
		/// <summary>Picks the animation that ActivateSystem plays; an effect without animations has none to pick.</summary>
		public virtual void SetAnimName(string animName)
		{
		}

		/// <summary>The effect has an animation of that name (the base has no animations).</summary>
		public virtual bool HasAnimation(string animName)
		{
			return false;
		}

		/// <summary>Plays the named animation on a track now; an effect without animations has none to play.</summary>
		public virtual void PlayAnimation(int trackIndex, string animName, bool bLoop)
		{
		}
	}
}
