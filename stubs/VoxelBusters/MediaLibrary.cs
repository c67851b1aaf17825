// Stand-in for VoxelBusters NativePlugins MediaLibrary and ePlayVideoFinishReason: playing a video from an address; nothing is fetched or shown.
using System;
using UnityEngine;
using VoxelBusters.Utility;

namespace VoxelBusters.NativePlugins
{
	/// <summary>Why a video stopped.</summary>
	public enum ePlayVideoFinishReason
	{
		PLAYBACK_ENDED,
	}

	public class MediaLibrary
	{
		/// <summary>Plays the video in the native player; it plays to its end at once and reports so.</summary>
		public void PlayVideoFromURL(URL url, Action<ePlayVideoFinishReason> onCompletion)
		{
			Debug.Log("NativePlugins: video " + (url != null ? url.URLString : string.Empty) + " played to its end");
			if (onCompletion != null)
				onCompletion(ePlayVideoFinishReason.PLAYBACK_ENDED);
		}
	}
}
