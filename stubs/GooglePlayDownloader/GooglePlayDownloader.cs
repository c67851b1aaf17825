// Stand-in for the Google Play OBB Downloader plug-in (GooglePlayDownloader, global): finds the APK expansion file in the folder that HH_OBB_PATH names, else beside the program; no store is contacted.
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The APK expansion files. The expansion folder is the one that HH_OBB_PATH names; when that is not
/// set, it is the program's folder if a main expansion file ("main.&lt;version&gt;.&lt;package&gt;.obb")
/// lies there, and otherwise there is none (the game's data ships with the program).
/// </summary>
public static class GooglePlayDownloader
{
	const string ObbPathSetting = "HH_OBB_PATH";

	/// <summary>The folder where the expansion files lie, or null when this build has none.</summary>
	public static string GetExpansionFilePath()
	{
		string configured = Environment.GetEnvironmentVariable(ObbPathSetting);
		if (!string.IsNullOrEmpty(configured))
			return Path.GetFullPath(configured);
		string besideProgram = Path.GetFullPath(AppContext.BaseDirectory);
		return GetMainOBBPath(besideProgram) != null ? besideProgram : null;
	}

	/// <summary>The main expansion file in that folder (the newest version when there are several), or null.</summary>
	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (string.IsNullOrEmpty(expansionFilePath) || !Directory.Exists(expansionFilePath))
			return null;
		string[] found = Directory.GetFiles(expansionFilePath, "main.*.obb");
		if (found.Length == 0)
			return null;
		Array.Sort(found, (a, b) => ObbVersion(b).CompareTo(ObbVersion(a)));
		return found[0];
	}

	/// <summary>
	/// Asks the store for the expansion file. The stand-in has no store to fetch from: nothing arrives,
	/// and the file has to be placed in the expansion folder.
	/// </summary>
	public static void FetchOBB()
	{
		Debug.LogWarning("GooglePlayDownloader: no store to fetch the expansion file from; place main.<version>.<package>.obb in "
			+ (GetExpansionFilePath() ?? "the folder that " + ObbPathSetting + " names"));
	}

	static long ObbVersion(string path)
	{
		string[] parts = Path.GetFileName(path).Split('.');
		long version;
		return parts.Length > 1 && long.TryParse(parts[1], out version) ? version : -1;
	}
}
