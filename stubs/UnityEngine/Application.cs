// Stand-in for Unity's UnityEngine.Application: the player's facts (an Android player build, not the
// editor), its folders (next to the program), level loading through PlayerLoop, Quit and OpenURL.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
		ChineseTraditional, Unknown, Hungarian = Hugarian,
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		static string s_persistentDataPath;

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static RuntimePlatform platform { get; } = RuntimePlatform.Android;
		public static SystemLanguage systemLanguage { get; } = SystemLanguage.Korean;
		public static NetworkReachability internetReachability { get; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>The player's data: the folder of the program, where the shipped data is copied.</summary>
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		/// <summary>Where the player keeps its saves: HH_PERSISTENT_DATA_PATH when set, else a folder in the user's data.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					string configured = Environment.GetEnvironmentVariable("HH_PERSISTENT_DATA_PATH");
					s_persistentDataPath = !string.IsNullOrEmpty(configured) ? configured
						: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "HiddenHeart");
					Directory.CreateDirectory(s_persistentDataPath);
				}
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; Directory.CreateDirectory(value); }
		}

		public static string loadedLevelName { get { return PlayerLoop.loadedLevelName; } }
		public static bool isLoadingLevel { get { return PlayerLoop.isLoadingLevel; } }
		public static void LoadLevel(int index) { PlayerLoop.RequestLoad(index); }
		public static AsyncOperation LoadLevelAsync(int index) { return PlayerLoop.RequestLoad(index); }

		public static void Quit() { PlayerLoop.RequestQuit(); }

		/// <summary>The player has no browser: the address is written to the log.</summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}
}
