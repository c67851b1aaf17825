using System.Collections.Generic;

namespace Telnolor.AssetBundleHelper
{
	/// <summary>
	/// The game's sounds by name (see NxAssetCache): loaded for the whole run (startup), ahead of a
	/// game (preload) or for one game (dynamic, dropped when it ends).
	/// </summary>
	public class NxSoundAssetManager : NxAssetCache<NxSoundAssetManager, UnityEngine.AudioClip>
	{
		public bool IsLoadSoundCompleted { get { return IsLoadCompleted; } }

		public void LoadSoundAsset(string soundName) { EnqueueLoadAssets(new[] { soundName }, EAssetPackageFlag.DefaultSync); }
		public void LoadSoundAssets(IEnumerable<string> soundNames) { EnqueueLoadAssets(soundNames, EAssetPackageFlag.Dynamic); }
		public void LoadSoundAssetsPreload(IEnumerable<string> soundNames) { EnqueueLoadAssets(soundNames, EAssetPackageFlag.Preload); }
		public void LoadSoundAssetsStartup(IEnumerable<string> soundNames) { EnqueueLoadAssets(soundNames, EAssetPackageFlag.Startup); }
	}
}
