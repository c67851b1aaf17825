using System.Collections.Generic;
using UnityEngine;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// HUD root of the frontend level (lobby, world map, shop, inventory ...). It opens the screen
	/// that the level was loaded to return to (HHNetworkPlayer.FrontendReturnScene; the lobby when
	/// none), keeps the popups open over the screens (Escape closes the newest that allows it) and
	/// the way back of the side menu.
	/// </summary>
	public class HHFrontendController : HHGameHUDControllerBase
	{
		/// <summary>The quick menu's icons: entry 0 for any screen, the others per screen.</summary>
		public List<HHQuickMenu.QuickMenuIconInfo> QuickMenuIconInfos = new List<HHQuickMenu.QuickMenuIconInfo>();

		List<OpenedPopupObjectInfo> _OpenedPopupList = new List<OpenedPopupObjectInfo>();
		/// <summary>The popups open over the screens, newest last.</summary>
		public List<OpenedPopupObjectInfo> OpenedPopupList
		{
			get { return _OpenedPopupList; }
		}

		/// <summary>The owned item the inventory asked the squad screen to show.</summary>
		public long SelectOwnedItemInfoIdx { get; set; }

		protected override void Start()
		{
			base.Start();

			GAMEHUD_SCENE returnScene = NxSingleton<HHNetworkPlayer>.instance.FrontendReturnScene;
			sceneChange(returnScene != GAMEHUD_SCENE.NONE ? returnScene : GAMEHUD_SCENE.LOBBY);
		}

		/// <summary>
		/// Records the screen left as BeforeScene when the change is taken. A pre-frontend screen
		/// (the login after a logout) is opened by the entry level, which this loads.
		/// </summary>
		public override void sceneChange(GAMEHUD_SCENE nextScene)
		{
			if (NextScene != GAMEHUD_SCENE.NONE || nextScene == GAMEHUD_SCENE.NONE)
			{
				return;
			}
			if (nextScene < GAMEHUD_SCENE.FRONTEND)
			{
				NxSingleton<HHNetworkPlayer>.instance.FrontendReturnScene = nextScene;
				NxWorldInfo.instance.LoadLevel((int)LEVEL.ENTRY);
				return;
			}
			if (CUR_SCENE != GAMEHUD_SCENE.NONE && CUR_SCENE != nextScene)
			{
				BeforeScene = CUR_SCENE;
			}
			base.sceneChange(nextScene);
		}

		/// <summary>
		/// The Back button: returns to the screen where the side-menu hops began, or else to the
		/// lobby.
		/// </summary>
		public override void BeforeSceneChange()
		{
			GAMEHUD_SCENE target = _BeforeScene_SideMenu != GAMEHUD_SCENE.NONE ? _BeforeScene_SideMenu : GAMEHUD_SCENE.LOBBY;
			if (target == CUR_SCENE)
			{
				return;
			}
			_BeforeScene_SideMenu = GAMEHUD_SCENE.NONE;
			sceneChange(target);
		}

		/// <summary>Escape closes the newest popup that allows it; with none, the quit popup opens.</summary>
		protected override void OnEscapeButton()
		{
			if (GameExitPopupDelay > 0f)
			{
				return;
			}

			OpenedPopupObjectInfo popup = _OpenedPopupList.LastClosable();
			if (popup != null)
			{
				GameExitPopupDelay = 1.0f;
				GameObject popupObject = popup.PopupObject;
				_OpenedPopupList.Closed(popupObject);
				Destroy(popupObject);
				return;
			}
			base.OnEscapeButton();
		}
	}
}
