using UnityEngine;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// HUD root of the entry level: the pre-frontend screens (logo, login, gate, notice, patch)
	/// come from its _scenePrefabs, starting with the screen the level was loaded to return to
	/// (HHNetworkPlayer.FrontendReturnScene, the login after a logout), else the first of the logo
	/// and login screens that it has. A frontend screen (the lobby and after) loads the frontend
	/// level, which opens it. It keeps what the login reply says about the client and the asset bundles.
	/// </summary>
	public class HHPreFrontendController : HHGameHUDControllerBase
	{
		/// <summary>Address the asset bundles are patched from (the login reply's PatchURL).</summary>
		public string BundleHost = string.Empty;
		/// <summary>Client version the server expects.</summary>
		public string ClientVer = string.Empty;
		/// <summary>Version of the asset patch the server offers.</summary>
		public string PatchVer = string.Empty;

		protected override void Start()
		{
			base.Start();

			// A root without a logo screen starts at the login.
			GAMEHUD_SCENE returnScene = NxSingleton<HHNetworkPlayer>.instance.FrontendReturnScene;
			if (returnScene != GAMEHUD_SCENE.NONE && HasScenePrefab(returnScene))
				sceneChange(returnScene);
			else
				sceneChange(HasScenePrefab(GAMEHUD_SCENE.LOGO) ? GAMEHUD_SCENE.LOGO : GAMEHUD_SCENE.LOGIN);
		}

		/// <summary>A frontend screen is opened by the frontend level, which this loads.</summary>
		public override void sceneChange(GAMEHUD_SCENE nextScene)
		{
			if (nextScene < GAMEHUD_SCENE.FRONTEND || nextScene >= GAMEHUD_SCENE.MAIN || NextScene != GAMEHUD_SCENE.NONE)
			{
				base.sceneChange(nextScene);
				return;
			}
			NxSingleton<HHNetworkPlayer>.instance.FrontendReturnScene = nextScene;
			NxWorldInfo.instance.LoadLevel((int)LEVEL.FRONTEND);
		}

		/// <summary>Whether _scenePrefabs holds that screen.</summary>
		protected bool HasScenePrefab(GAMEHUD_SCENE scene)
		{
			if (_scenePrefabs == null)
			{
				return false;
			}
			for (int i = 0; i < _scenePrefabs.Length; ++i)
			{
				if (_scenePrefabs[i] != null && _scenePrefabs[i]._scene == scene)
				{
					return true;
				}
			}
			return false;
		}
	}
}
