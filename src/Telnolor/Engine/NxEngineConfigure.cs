using System;
using System.IO;
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Configurations;

namespace Telnolor.Engine
{
	/// <summary>
	/// The engine's folders, read once from the "Engine" settings file, section
	/// [Telnolor.Engine.NxEngineConfigure]:
	/// ContentPath (default "Contents/") is the content folder inside the bundled StreamingAssets,
	/// MusicPath (default "Music/") the music folder inside the content folder.
	/// The properties hand them out as addresses that WWW loads: "file://" and the absolute folder,
	/// or on Android the StreamingAssets address as it is (already a jar: address there), always
	/// ending in '/'. e.g. ContentPath "file:///.../StreamingAssets/Contents/", MusicPath
	/// "file:///.../StreamingAssets/Contents/Music/".
	/// </summary>
	public class NxEngineConfigure : Singleton<NxEngineConfigure>
	{
		public const string ConfigureName = "Engine";
		public const string DefaultContentPath = "Contents/";
		public const string DefaultMusicPath = "Music/";

		public NxEngineConfigure()
		{
			string sectionName = typeof(NxEngineConfigure).FullName;
			NxConfigureFileManager configureFileManager = NxSingleton<NxConfigureFileManager>.instance;

			string content = configureFileManager != null
				? configureFileManager.GetConfig<string>(ConfigureName, sectionName, "ContentPath", DefaultContentPath)
				: DefaultContentPath;
			string music = configureFileManager != null
				? configureFileManager.GetConfig<string>(ConfigureName, sectionName, "MusicPath", DefaultMusicPath)
				: DefaultMusicPath;

			ContentPath = ToFolderAddress(CombineFolder(Application.streamingAssetsPath, content));
			MusicPath = CombineFolder(ContentPath, music);
		}

		/// <summary>The address of the content folder, ending in '/'.</summary>
		public string ContentPath { get; private set; }

		/// <summary>The address of the music folder, ending in '/'.</summary>
		public string MusicPath { get; private set; }

		// An absolute folder in the configured value replaces the base folder.
		static string CombineFolder(string baseFolder, string folder)
		{
			string combined;
			if (string.IsNullOrEmpty(folder))
				combined = baseFolder;
			else if (folder.Contains("://") || Path.IsPathRooted(folder))
				combined = folder;
			else
				combined = baseFolder.TrimEnd('/', '\\') + "/" + folder.TrimStart('/', '\\');

			if (!combined.EndsWith("/", StringComparison.Ordinal) && !combined.EndsWith("\\", StringComparison.Ordinal))
				combined += "/";
			return combined;
		}

		// As the game does for its StreamingAssets files: a file address everywhere but on
		// Android, whose StreamingAssets path is an address already.
		static string ToFolderAddress(string folder)
		{
			if (folder.Contains("://") || RuntimePlatform.Android == Application.platform)
				return folder;
			return "file://" + folder.Replace('\\', '/');
		}
	}
}
