using System;
using System.Collections;

using UnityEngine;

namespace Telnolor.HiddenHeart.HUD
{
	/// <summary>
	/// A HUD piece that plays one animation of its Animator (a banner, a marker, a "go" sign)
	/// and reports when it has played: the callback given to Play runs AnimLength seconds later.
	/// It sits one unit in front of the camera it is given.
	/// </summary>
	public class HHAnimatorHelper : HHUIHelperBase
	{
		[SerializeField] private string DefaultAnimName = "Idle";
		[SerializeField] private float AnimLength = 1f;

		Animator m_Animator;
		Coroutine m_PlayRoutine;

		/// <summary>The animator played (the object's own, or the first under it).</summary>
		protected Animator animator
		{
			get
			{
				if (m_Animator == null)
				{
					m_Animator = GetComponent<Animator>();
					if (m_Animator == null)
						m_Animator = GetComponentInChildren<Animator>();
				}
				return m_Animator;
			}
		}

		/// <summary>Puts the piece in front of the camera of the match's HUD.</summary>
		public virtual void Init(HHGameReplicationInfo GRI, Camera PlayerCamera)
		{
			this.GRI = GRI;
			this.PlayerCamera = PlayerCamera;
			if (PlayerCamera != null && cachedTransform.parent == null)
			{
				cachedTransform.parent = PlayerCamera.transform;
			}
			localPosition = Vector3.forward;
			cachedTransform.localPosition = localPosition;
		}

		/// <summary>Plays the default animation.</summary>
		public void Play()
		{
			Play(null, null);
		}

		/// <summary>
		/// Plays an animation (the default one for none) and calls onAnimEnd with this helper
		/// when it has played. A new Play replaces the one playing (its callback is not called).
		/// </summary>
		public void Play(Action<HHAnimatorHelper> onAnimEnd, string animName = null)
		{
			string stateName = string.IsNullOrEmpty(animName) ? DefaultAnimName : animName;
			if (animator != null && !string.IsNullOrEmpty(stateName))
			{
				animator.Play(stateName, -1, 0f);
			}

			if (m_PlayRoutine != null)
			{
				StopCoroutine(m_PlayRoutine);
				m_PlayRoutine = null;
			}
			if (onAnimEnd != null)
			{
				if (gameObject.activeInHierarchy)
					m_PlayRoutine = StartCoroutine(WaitAnimEnd(onAnimEnd));
				else
					m_PendingEnd = onAnimEnd;
			}
		}

		// A callback asked for while the piece was hidden starts counting when it is shown.
		Action<HHAnimatorHelper> m_PendingEnd;

		void OnEnable()
		{
			if (m_PendingEnd != null)
			{
				Action<HHAnimatorHelper> onAnimEnd = m_PendingEnd;
				m_PendingEnd = null;
				m_PlayRoutine = StartCoroutine(WaitAnimEnd(onAnimEnd));
			}
		}

		IEnumerator WaitAnimEnd(Action<HHAnimatorHelper> onAnimEnd)
		{
			yield return new WaitForSeconds(AnimLength);
			m_PlayRoutine = null;
			onAnimEnd(this);
		}
	}
}
