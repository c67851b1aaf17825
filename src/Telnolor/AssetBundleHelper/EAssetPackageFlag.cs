namespace Telnolor.AssetBundleHelper
{
	/// <summary>How long a loaded asset package is kept, and where it came from.</summary>
	public enum EAssetPackageFlag
	{
		APF_Unknown,
		/// <summary>Kept for the whole run (the system's and startup packages).</summary>
		APF_Persistent,
		System,
		Startup,
		Preload,
		DefaultSync,
		/// <summary>Dropped by ClearDynamicLoadedAssets, when a game ends.</summary>
		Dynamic,
		/// <summary>Loaded from the player's own data, not from a downloaded package.</summary>
		NotComeFromBundle,
	}
}
