// Stand-in for the Everyplay SDK (Everyplay, global): gameplay recording, kept as state and logged; nothing is recorded, uploaded or shown.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Everyplay's recording: started, paused, resumed and stopped, with the metadata of the last
/// recording. The start and stop of a recording and the sharing modal are only logged.
/// </summary>
public static class Everyplay
{
	static bool s_recording;
	static bool s_paused;
	static readonly Dictionary<string, object> s_metadata = new Dictionary<string, object>();

	public static event Action RecordingStarted;
	public static event Action RecordingStopped;

	public static bool IsRecording()
	{
		return s_recording;
	}

	public static bool IsPaused()
	{
		return s_recording && s_paused;
	}

	/// <summary>Starts a new recording; its metadata starts empty.</summary>
	public static void StartRecording()
	{
		if (s_recording)
			return;
		s_recording = true;
		s_paused = false;
		s_metadata.Clear();
		Debug.Log("Everyplay: recording started");
		RecordingStarted?.Invoke();
	}

	public static void StopRecording()
	{
		if (!s_recording)
			return;
		s_recording = false;
		s_paused = false;
		Debug.Log("Everyplay: recording stopped");
		RecordingStopped?.Invoke();
	}

	public static void PauseRecording()
	{
		if (s_recording)
			s_paused = true;
	}

	public static void ResumeRecording()
	{
		s_paused = false;
	}

	/// <summary>Tags the current or last recording.</summary>
	public static void SetMetadata(string key, object value)
	{
		if (key != null)
			s_metadata[key] = value;
	}

	public static void ShowSharingModal()
	{
		List<string> tags = new List<string>();
		foreach (KeyValuePair<string, object> pair in s_metadata)
			tags.Add(pair.Key + "=" + pair.Value);
		Debug.Log("Everyplay: sharing modal of the last recording (" + string.Join(", ", tags.ToArray()) + ")");
	}
}
