using UnityEngine;
using System.Collections;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Helper;
using Telnolor.UnityCommon;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.GameHUD.Preload
{
	public class HHGooglePlayObbDownloader : MonoBehaviour
	{
		public GameObject goDownloadingRoot;
		public UnityEngine.UI.Text DownloadingText;

		void Awake()
		{
			// 16:9 비율로 변환
			Singleton<HHPlayerSetting>.instance.ScreenOriginalSize = new Vector2(Screen.width, Screen.height);
			// Only screens wider than 1280 are changed; a 1920x1080 device becomes 1280x720
			// fullscreen, and narrower screens keep their size.
			if (Screen.width > 1280)
			{
				Screen.SetResolution(1280, 720, true);
			}
		}

		void Start()
		{
			StartCoroutine(Downloading());
		}

		private IEnumerator Downloading()
		{
			string expPath = GooglePlayDownloader.GetExpansionFilePath();
			if (string.IsNullOrEmpty(expPath))	// expsion file이 없다면 그냥 로딩화면으로
			{
				Application.LoadLevel(1);
				yield break;
			}
	
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			if (!string.IsNullOrEmpty(mainPath))	// obb파일이 있다면 그냥 로딩화면으로
			{
				Application.LoadLevel(1);
				yield break;
			}

			GooglePlayDownloader.FetchOBB();

			do
			{
				// Polls every half second, and leaves only once the main OBB path is non-empty.
				yield return new WaitForSeconds(0.5f);
				mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			}
			while(string.IsNullOrEmpty(mainPath));

			string downUrl = string.Format("file://{0}", mainPath);

			WWW www = WWW.LoadFromCacheOrDownload(downUrl, 0);
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				string description = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("FAILED_OBB_DOWNLOAD");
				string btnMsg = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("APP_QUIT");
				string btnMsg2 = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("SHOW_TELNOLOR_APPS");
				
				GameObject prefab = Resources.Load("FBAppQuitPopup") as GameObject;
				if (prefab != null)
				{
					Instantiate(prefab);
					// The close button is turned off, so the user has to pick one of the popup's
					// buttons.
					FBAppQuitPopup.instance.isEnabledCloseButton = false;

					// Each text replaces the popup's default only when localization returned a
					// non-empty value.
					if (!string.IsNullOrEmpty(description))
					{
						FBAppQuitPopup.instance.LocalText_AppQuitDescription = description;
					}
					if (!string.IsNullOrEmpty(btnMsg))
					{
						FBAppQuitPopup.instance.LocalText_AppQuitButton = btnMsg;
					}
					if (!string.IsNullOrEmpty(btnMsg2))
					{
						FBAppQuitPopup.instance.LocalText_OtherAppButton = btnMsg2;
					}
				}
			}
			else
			{
				Application.LoadLevel(1);
			}
		}
	}
}
