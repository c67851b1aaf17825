// Stand-in for the Unity Ads helper script (UnityAdsHelper, global): the ad is ready once initialized, shows and finishes.
using System;
using UnityEngine;

/// <summary>
/// Unity Ads through its helper: Initialize makes ads ready; ShowAd shows one, which plays to its end
/// and reports onFinished (onFailed when no ad is ready). No ad network is called.
/// </summary>
public static class UnityAdsHelper
{
	static string s_gamerSID = string.Empty;

	public static event Action onFinished;
	/// <summary>Never fires here: the stand-in's ads always play to their end.</summary>
	public static event Action onSkipped;
	public static event Action onFailed;

	public static bool isInitialized { get; private set; }

	/// <summary>The player's id that rewarded ads carry back to the game server.</summary>
	public static void SetGamerSID(string sid)
	{
		s_gamerSID = sid ?? string.Empty;
	}

	public static void Initialize()
	{
		if (isInitialized)
			return;
		isInitialized = true;
		Debug.Log("UnityAds: initialized" + (s_gamerSID.Length > 0 ? " (gamer " + s_gamerSID + ")" : string.Empty));
	}

	public static bool IsReady()
	{
		return isInitialized;
	}

	/// <summary>Shows an ad of the zone; it plays to its end, then the outcome event fires.</summary>
	public static void ShowAd(string zoneID)
	{
		if (!IsReady())
		{
			Debug.LogWarning("UnityAds: not ready, ad of zone " + zoneID + " failed");
			onFailed?.Invoke();
			return;
		}
		Debug.Log("UnityAds: ad of zone " + zoneID + " shown and finished");
		onFinished?.Invoke();
	}
}
