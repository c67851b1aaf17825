using UnityEngine;

public class UnityAdsSettings : ScriptableObject
{
	public const string defaultIosGameId = "YOUR_IOS_GAME_ID";
	public const string defaultAndroidGameId = "YOUR_ANDROID_GAME_ID";
	public string iosGameId;
	public string androidGameId;

	public bool enableTestMode = true;

	public bool showInfoLogs;
	public bool showDebugLogs;
	public bool showWarningLogs = true;
	public bool showErrorLogs = true;

	public UnityAdsSettings()
	{
		iosGameId = defaultIosGameId;
		androidGameId = defaultAndroidGameId;
	}
}
