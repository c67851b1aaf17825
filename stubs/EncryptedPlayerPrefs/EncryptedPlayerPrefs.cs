// Stand-in for the community script EncryptedPlayerPrefs (typed PlayerPrefs values): stores them in UnityEngine.PlayerPrefs as they are.
using UnityEngine;

/// <summary>
/// Typed player settings over PlayerPrefs. A value is kept under its own key, strings and ints as
/// PlayerPrefs strings and ints, booleans as the int 1 or 0; a key never set gives the default.
/// </summary>
public static class EncryptedPlayerPrefs
{
	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value ?? string.Empty);
	}

	public static string GetString(string key)
	{
		return GetString(key, string.Empty);
	}

	public static string GetString(string key, string defaultValue)
	{
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key, defaultValue) : defaultValue;
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key, defaultValue) : defaultValue;
	}

	public static void SetBoolean(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static bool GetBoolean(string key, bool defaultValue)
	{
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0 : defaultValue;
	}
}
