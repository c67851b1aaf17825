using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// HUD root of the entry level: the pre-frontend screens (logo, login, gate, notice, patch)
	/// come from its _scenePrefabs, starting with the first of the logo and login screens that it
	/// has. It keeps what the login reply says about the client and the asset bundles.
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
			sceneChange(HasScenePrefab(GAMEHUD_SCENE.LOGO) ? GAMEHUD_SCENE.LOGO : GAMEHUD_SCENE.LOGIN);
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
