using System.Collections;

using UnityEngine;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The screen transition that covers the move from one battle zone to the next (reached through
	/// HHPostProcess.SceneTransitionManager). PlaySceneTransition enables the component, which plays
	/// the transition for its duration, one frame at a time, and then disables itself; the game
	/// state machines wait for it with OnUpdate. The transition draws nothing here: it keeps its
	/// kind and its progress.
	/// </summary>
	public class HHSceneTransitionManager : MonoBehaviour
	{
		public enum ESceneTransition
		{
			None = 0,
			Fade,
			BossFade,
			EntranceZone,
			EntranceBoss,
		}

		/// <summary>Whether the transition can play on this device; when false, PlaySceneTransition plays nothing.</summary>
		public bool isSupported = true;

		/// <summary>The length, in seconds, of a transition that is started without one.</summary>
		public float DefaultDuration = 1f;

		private ESceneTransition m_Transition = ESceneTransition.None;
		private float m_Duration;
		private float m_Elapsed;

		private bool isPlaying
		{
			get { return m_Transition != ESceneTransition.None && isActiveAndEnabled; }
		}

		public void PlaySceneTransition(ESceneTransition Transition)
		{
			PlaySceneTransition(Transition, DefaultDuration);
		}

		/// <summary>
		/// Starts the transition, from its beginning even if one is playing. None, or a device
		/// that does not support it, stops any transition instead.
		/// </summary>
		public void PlaySceneTransition(ESceneTransition Transition, float Duration)
		{
			if (!isSupported || Transition == ESceneTransition.None)
			{
				m_Transition = ESceneTransition.None;
				enabled = false;
				return;
			}

			m_Transition = Transition;
			m_Duration = Mathf.Max(0f, Duration);
			m_Elapsed = 0f;
			// OnEnable runs on this frame; the progress counts from the next Update.
			enabled = true;
		}

		/// <summary>
		/// Waits one frame (the one on which OnEnable runs), then as long as the transition plays.
		/// </summary>
		public IEnumerator OnUpdate()
		{
			yield return null;
			while (isPlaying)
			{
				yield return null;
			}
		}

		void OnEnable()
		{
			m_Elapsed = 0f;
		}

		void Update()
		{
			if (m_Transition == ESceneTransition.None)
			{
				enabled = false;
				return;
			}

			m_Elapsed += Time.deltaTime;
			if (m_Elapsed >= m_Duration)
			{
				m_Transition = ESceneTransition.None;
				enabled = false;
			}
		}
	}
}
