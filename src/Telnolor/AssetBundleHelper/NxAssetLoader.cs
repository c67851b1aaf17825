using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Configurations;
using Telnolor.Helper;
using UnityEngine;

namespace Telnolor.AssetBundleHelper
{
	/// <summary>
	/// Assets by their full dotted names ("Character.Knight", "GameHUD.TeamHUD.HealthBar"), loaded
	/// from the player's own packages, which Resources serves: a name that no package holds loads
	/// nothing, and missing art loads as a blank placeholder. A loaded asset is kept with the flag
	/// that says how long; <c>asset</c> gives only what has been loaded.
	/// </summary>
	public abstract class NxAssetCache<TSelf, TAsset> : NxSingleton<TSelf> where TSelf : MonoBehaviour where TAsset : UnityEngine.Object
	{
		sealed class LoadedAsset
		{
			public TAsset asset;
			public EAssetPackageFlag flag;
		}

		readonly Dictionary<string, LoadedAsset> m_loaded = new Dictionary<string, LoadedAsset>(StringComparer.OrdinalIgnoreCase);
		readonly Queue<KeyValuePair<string, EAssetPackageFlag>> m_queue = new Queue<KeyValuePair<string, EAssetPackageFlag>>();
		bool m_loading;

		protected override void OnAwake()
		{
			IsReady = true;
		}

		/// <summary>No queued package waits to be loaded.</summary>
		public bool IsLoadCompleted { get { return m_queue.Count == 0 && !m_loading; } }

		protected TAsset Load(string assetName, EAssetPackageFlag flag)
		{
			if (string.IsNullOrEmpty(assetName)) return null;
			if (m_loaded.TryGetValue(assetName, out LoadedAsset loaded)) return loaded.asset;
			var asset = Resources.Load(assetName, typeof(TAsset)) as TAsset;
			if (asset == null) return null;
			m_loaded[assetName] = new LoadedAsset { asset = asset, flag = flag };
			return asset;
		}

		/// <summary>Queues packages to be loaded, one a frame; IsLoadCompleted tells when all are in.</summary>
		public void EnqueueLoadAssets(IEnumerable<string> assetNames, EAssetPackageFlag flag)
		{
			if (assetNames == null) return;
			foreach (string name in assetNames)
				if (!string.IsNullOrEmpty(name)) m_queue.Enqueue(new KeyValuePair<string, EAssetPackageFlag>(name, flag));
			if (!m_loading && m_queue.Count > 0 && gameObject.activeInHierarchy) StartCoroutine(LoadQueued());
		}

		IEnumerator LoadQueued()
		{
			m_loading = true;
			while (m_queue.Count > 0)
			{
				KeyValuePair<string, EAssetPackageFlag> next = m_queue.Dequeue();
				Load(next.Key, next.Value);
				yield return null;
			}
			m_loading = false;
		}

		/// <summary>The loaded asset of that name, or null when it has not been loaded.</summary>
		public TAsset asset(string assetName)
		{
			return !string.IsNullOrEmpty(assetName) && m_loaded.TryGetValue(assetName, out LoadedAsset loaded) ? loaded.asset : null;
		}

		/// <summary>The loaded asset, and in flag how it is kept.</summary>
		public T asset<T>(string assetName, ref EAssetPackageFlag flag) where T : UnityEngine.Object
		{
			if (string.IsNullOrEmpty(assetName) || !m_loaded.TryGetValue(assetName, out LoadedAsset loaded)) return null;
			flag = loaded.flag;
			return loaded.asset as T;
		}

		public void ChangeAssetPackageFlag(string assetName, EAssetPackageFlag flag)
		{
			if (!string.IsNullOrEmpty(assetName) && m_loaded.TryGetValue(assetName, out LoadedAsset loaded)) loaded.flag = flag;
		}

		public void ReleaseAsset(string assetName)
		{
			if (!string.IsNullOrEmpty(assetName)) m_loaded.Remove(assetName);
		}

		/// <summary>Forgets the assets that were loaded for one game (flag Dynamic).</summary>
		public void ClearDynamicLoadedAssets()
		{
			var dynamic = new List<string>();
			foreach (var pair in m_loaded)
				if (pair.Value.flag == EAssetPackageFlag.Dynamic) dynamic.Add(pair.Key);
			foreach (string name in dynamic) m_loaded.Remove(name);
		}
	}

	/// <summary>
	/// The game's prefabs, data and art by name (see NxAssetCache), and the patcher's side: the
	/// version list on the patch host against the player's own, and the download of newer package
	/// files into the content folder of the player's saves, where the HUD's package loader looks
	/// first.
	/// </summary>
	public class NxAssetLoader : NxAssetCache<NxAssetLoader, UnityEngine.Object>
	{
		const string LocalVersionFile = "LocalVersion.dat";

		readonly Dictionary<string, int> m_latestVersions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Loads an asset now and hands it to onLoaded (null when no package holds it).</summary>
		public void LoadAsset(string assetName, Action<UnityEngine.Object, string> onLoaded = null)
		{
			UnityEngine.Object loaded = Load(assetName, EAssetPackageFlag.DefaultSync);
			if (onLoaded != null) onLoaded(loaded, assetName);
		}

		public T asset<T>(string assetName) where T : UnityEngine.Object { return asset(assetName) as T; }

		// --- patching ---
		static string ContentFolder
		{
			get { return Path.Combine(Application.persistentDataPath, NxConfigureFileManager.instance.GetConfig<string>("Engine", typeof(NxEngineConfigure).FullName, "ContentPath", NxEngineConfigure.DefaultContentPath)); }
		}

		// "name version" a line: the version list of the packages.
		static Dictionary<string, int> ParseVersions(string text)
		{
			var versions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			foreach (string line in (text ?? string.Empty).Split('\n'))
			{
				string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int version))
					versions[parts[0]] = version;
			}
			return versions;
		}

		static Dictionary<string, int> LocalVersions()
		{
			string file = Path.Combine(ContentFolder, LocalVersionFile);
			return ParseVersions(File.Exists(file) ? File.ReadAllText(file) : string.Empty);
		}

		static string JoinUrl(string host, string file) { return host.TrimEnd('/') + "/" + file; }

		/// <summary>Reads the latest version list from the patch host; onProgress gets 0..1.</summary>
		public IEnumerator AnalysisLatestVersion(string bundleHost, string latestVersionFile, Action<float> onProgress)
		{
			m_latestVersions.Clear();
			if (onProgress != null) onProgress(0f);
			if (!string.IsNullOrEmpty(bundleHost))
			{
				var www = new WWW(JoinUrl(bundleHost, latestVersionFile));
				yield return www;
				if (string.IsNullOrEmpty(www.error))
					foreach (var pair in ParseVersions(www.text)) m_latestVersions[pair.Key] = pair.Value;
				else
					Debug.LogWarning("NxAssetLoader: no version list at " + www.url + ": " + www.error);
			}
			if (onProgress != null) onProgress(1f);
		}

		List<string> Outdated()
		{
			Dictionary<string, int> local = LocalVersions();
			var outdated = new List<string>();
			foreach (var pair in m_latestVersions)
				if (!local.TryGetValue(pair.Key, out int have) || have < pair.Value) outdated.Add(pair.Key);
			return outdated;
		}

		/// <summary>A package on the patch host is newer than the player's copy.</summary>
		public bool RequireDownload() { return Outdated().Count > 0; }

		/// <summary>Downloads the newer packages into the content folder, recording their versions.</summary>
		public IEnumerator DownloadLatestVersion(string bundleHost, Action<float, string> onFileProgress, Action<int, int> onTotalProgress)
		{
			List<string> outdated = Outdated();
			Dictionary<string, int> local = LocalVersions();
			Directory.CreateDirectory(ContentFolder);
			for (int i = 0; i < outdated.Count; i++)
			{
				string package = outdated[i];
				if (onTotalProgress != null) onTotalProgress(i + 1, outdated.Count);
				if (onFileProgress != null) onFileProgress(0f, package);
				var www = new WWW(JoinUrl(bundleHost, package));
				yield return www;
				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.LogWarning("NxAssetLoader: download of " + package + " failed: " + www.error);
					continue;
				}
				File.WriteAllBytes(Path.Combine(ContentFolder, package), www.bytes);
				local[package] = m_latestVersions[package];
				if (onFileProgress != null) onFileProgress(1f, package);
			}
			var lines = new List<string>();
			foreach (var pair in local) lines.Add(pair.Key + " " + pair.Value.ToString(CultureInfo.InvariantCulture));
			File.WriteAllLines(Path.Combine(ContentFolder, LocalVersionFile), lines);
		}
	}
}
