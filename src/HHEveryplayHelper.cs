using UnityEngine;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Records a match with Everyplay. Placed in a match scene, it starts recording when the scene
	/// starts, if the player turned recording on for this kind of match (HHPlayerSetting.bRecordEveryplay,
	/// chosen in the ready popup). The game's state machines stop and tag the recording when the match
	/// ends; the result screen then offers the finished recording for sharing, and the pause popup
	/// resumes a recording that it paused.
	/// </summary>
	public class HHEveryplayHelper : MonoBehaviour
	{
		public static HHEveryplayHelper instance { get; private set; }

		private bool _isRecordingFinished = false;

		/// <summary>A recording of this match was made and stopped, so there is one to share.</summary>
		public bool isRecordingFinished
		{
			get { return _isRecordingFinished; }
		}

		/// <summary>The recording is running but paused (the pause popup pauses it).</summary>
		public bool isPaused
		{
			get { return Everyplay.IsPaused(); }
		}

		void Awake()
		{
			// One helper a match: a second one removes itself.
			if (instance != null && instance != this)
			{
				Destroy(this);
				return;
			}
			instance = this;

			Everyplay.RecordingStarted += OnRecordingStarted;
			Everyplay.RecordingStopped += OnRecordingStopped;
		}

		void Start()
		{
			if (HHPlayerSetting.instance.bRecordEveryplay && !Everyplay.IsRecording())
			{
				Everyplay.StartRecording();
			}
		}

		void OnDestroy()
		{
			if (instance != this)
				return;

			Everyplay.RecordingStarted -= OnRecordingStarted;
			Everyplay.RecordingStopped -= OnRecordingStopped;

			// A recording still running when the match scene goes (the player left the match) ends
			// with it.
			if (Everyplay.IsRecording())
			{
				Everyplay.StopRecording();
			}
			instance = null;
		}

		private void OnRecordingStarted()
		{
			_isRecordingFinished = false;
		}

		private void OnRecordingStopped()
		{
			_isRecordingFinished = true;
		}
	}
}
