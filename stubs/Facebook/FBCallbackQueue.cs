// Stand-in for the Facebook SDK for Unity's own callback object: it hands the SDK's answers back to the game on a later frame, as the native SDK does.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hidden object that runs the queued Facebook answers in its Update, one frame after the call
/// (the SDK's answers never arrive inside the call that asked for them).
/// </summary>
internal sealed class FBCallbackQueue : MonoBehaviour
{
	static readonly List<Action> s_pending = new List<Action>();
	static FBCallbackQueue s_instance;

	public static void Post(Action answer)
	{
		if (answer == null)
			return;
		if (s_instance == null)
		{
			GameObject go = new GameObject("FacebookCallbacks");
			go.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(go);
			s_instance = go.AddComponent<FBCallbackQueue>();
		}
		s_pending.Add(answer);
	}

	void Update()
	{
		if (s_pending.Count == 0)
			return;
		// Answers posted while these run wait for the next frame.
		Action[] due = s_pending.ToArray();
		s_pending.Clear();
		for (int i = 0; i < due.Length; ++i)
			due[i]();
	}

	void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
			s_pending.Clear();
		}
	}
}
