using Telnolor.GameHUD.Preload;
using UnityEngine;

namespace HiddenHeart.Start
{
	/// <summary>
	/// The game's scenes by build index. Scenes are not files here: each builder makes the few objects
	/// that the scene holds in Unity and sets the fields that the scene would have set.
	/// </summary>
	public static class Scenes
	{
		public const int Boot = 0;

		public static void Register()
		{
			PlayerLoop.RegisterScene(Boot, "Boot", BuildBoot);
		}

		// Level 0: the boot scene: its camera, and the expansion-file check, which goes on to level 1.
		static void BuildBoot()
		{
			var camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();

			var downloader = new GameObject("HHGooglePlayObbDownloader").AddComponent<HHGooglePlayObbDownloader>();
			downloader.goDownloadingRoot = new GameObject("DownloadingRoot");
			downloader.goDownloadingRoot.transform.SetParent(downloader.transform, false);
			downloader.DownloadingText = new GameObject("DownloadingText").AddComponent<UnityEngine.UI.Text>();
			downloader.DownloadingText.transform.SetParent(downloader.goDownloadingRoot.transform, false);
		}
	}
}
