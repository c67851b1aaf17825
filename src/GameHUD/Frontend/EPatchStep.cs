namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>Steps of the asset patch (HHAssetPatcher), in the order they run.</summary>
	public enum EPatchStep
	{
		None = 0,
		InitAssetLoader,
		LoadLatestVersionFile,
		AnalysingAsset,
		AssetEvaluated,
		AssetInquire,
		BeginAssetDownload,
		AssetDownloading,
		AssetDownloadCompleted,
		AssetLoading,
		DownloadCanceled,
	}
}
