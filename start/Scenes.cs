using System;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.GameHUD.Preload;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.UnityCommon;
using UnityEngine;

namespace HiddenHeart.Start
{
	/// <summary>
	/// The game's scenes by build index. Scenes are not files here: each builder makes the few objects
	/// that the scene holds in Unity and sets the fields that the scene would have set. Art is blank:
	/// a screen is its objects, named as the game's code looks them up, with their labels, buttons,
	/// toggles and inputs.
	/// </summary>
	public static class Scenes
	{
		public const int Boot = (int)LEVEL.BOOT;

		public static void Register()
		{
			PlayerLoop.RegisterScene(Boot, "Boot", BuildBoot);
			PlayerLoop.RegisterScene((int)LEVEL.ENTRY, "Entry", BuildEntry);
			PlayerLoop.RegisterScene((int)LEVEL.FRONTEND, "Frontend", BuildFrontend);
			RegisterCommonPrefabs();
		}

		// Level 0: the boot scene: its camera, and the expansion-file check, which goes on to level 1.
		static void BuildBoot()
		{
			Camera();

			var downloader = new GameObject("HHGooglePlayObbDownloader").AddComponent<HHGooglePlayObbDownloader>();
			downloader.goDownloadingRoot = Child(downloader.gameObject, "DownloadingRoot");
			downloader.DownloadingText = Child(downloader.goDownloadingRoot, "DownloadingText").AddComponent<UnityEngine.UI.Text>();
		}

		// Level 1: the entry level: the world info playing HHEntryGame (its state machine makes the
		// player controller and the HUD) and the pre-frontend HUD root with its screens.
		static void BuildEntry()
		{
			Camera();
			WorldInfo();
			var hud = HudRoot<HHPreFrontendController>();
			hud._scenePrefabs = new[]
			{
				Screen(GAMEHUD_SCENE.LOGO, Prefab("LogoScene", LogoScene)),
				Screen(GAMEHUD_SCENE.LOGIN, Prefab("LoginScene", LoginScene)),
				Screen(GAMEHUD_SCENE.GATE, Prefab("GateScene", go => go.AddComponent<HHGateScene>())),
				Screen(GAMEHUD_SCENE.NOTICE, Prefab("NoticeScene", go => go.AddComponent<HHNoticeScene>().NoticePopup = Prefab("NoticePopup", NoticePopup))),
			};
		}

		// Level 2: the frontend level: the world info (the entry game goes on: the ready popup asks it
		// for the game levels) and the frontend HUD root with every main screen.
		static void BuildFrontend()
		{
			Camera();
			WorldInfo();
			var hud = HudRoot<HHFrontendController>();
			GameObject wealth = Prefab("WealthInfo", WealthInfo);
			GameObject quickMenu = Prefab("QuickMenu", QuickMenu);
			var screens = new List<GameHudSceneInfo>
			{
				Screen(GAMEHUD_SCENE.LOBBY, Prefab("LobbyScene", LobbyScene), wealth, quickMenu),
			};
			foreach (var screen in MainScreens)
				screens.Add(Screen(screen.Key, Prefab(screen.Value.Name, go => go.AddComponent(screen.Value)), wealth, quickMenu));
			hud._scenePrefabs = screens.ToArray();
		}

		// The lobby's screens and the class of each.
		static readonly Dictionary<GAMEHUD_SCENE, Type> MainScreens = new Dictionary<GAMEHUD_SCENE, Type>
		{
			{ GAMEHUD_SCENE.WORLD_MAP, typeof(HHWorldMapScene) },
			{ GAMEHUD_SCENE.ADVENTURE, typeof(HHAdventureScene) },
			{ GAMEHUD_SCENE.SHOP, typeof(HHShopScene) },
			{ GAMEHUD_SCENE.ARENA_READY, typeof(HHArenaScene) },
			{ GAMEHUD_SCENE.INVENTORY, typeof(HHInventoryScene) },
			{ GAMEHUD_SCENE.SQUAD_MANAGEMENT, typeof(HHSquadManagementScene) },
			{ GAMEHUD_SCENE.FRIEND_MANAGEMENT, typeof(HHFriendManagementScene) },
			{ GAMEHUD_SCENE.REFINERY, typeof(HHRefineryScene) },
			{ GAMEHUD_SCENE.MISSION_ROOM, typeof(HHMissionScene) },
			{ GAMEHUD_SCENE.MESSAGE_BOX, typeof(HHMessageBoxScene) },
			{ GAMEHUD_SCENE.COOP_LIST, typeof(HHCOOPListScene) },
		};

		// --- the objects of the levels ---

		static void Camera()
		{
			var camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
		}

		static void WorldInfo()
		{
			new GameObject("WorldInfo").AddComponent<NxWorldInfo>().GameInfoClassName = typeof(HHEntryGame).FullName;
		}

		// The HUD root: its UI root, camera and popup root, the message box, and its screens.
		static T HudRoot<T>() where T : HHGameHUDControllerBase
		{
			var root = new GameObject("HHUIRoot");
			root.tag = "HHUIRoot";
			root.AddComponent<UIRoot>();
			Child(root, "Camera").AddComponent<Camera>().orthographicSize = 1f;
			Child(root, "PopupRoot");
			var hud = root.AddComponent<T>();
			hud._popupMessagePrefab = Prefab("PopupMessage", go => go.AddComponent<HHPopupMessage>());
			return hud;
		}

		static GameHudSceneInfo Screen(GAMEHUD_SCENE scene, params GameObject[] prefabs)
		{
			var info = new GameHudSceneInfo { _scene = scene, _prefabs = new GameHudPrefab[prefabs.Length] };
			for (int i = 0; i < prefabs.Length; ++i)
				info._prefabs[i] = new GameHudPrefab { _prefabObject = prefabs[i], _alignType = ALIGN_TYPE.CENTER };
			return info;
		}

		// --- the screens ---

		// One logo, shown for a second.
		static void LogoScene(GameObject go)
		{
			GameObject logo = Label(go, "Logo", "TELNOLOR").gameObject;
			logo.AddComponent<HHLogoExposureController>()._exposureTime = 1f;
			go.AddComponent<HHLogoScene>()._logoObjects = new[] { logo };
		}

		// The login: the guest and Facebook buttons, the terms to agree to on the first start, the
		// curtain over the screen while a request runs, and the nickname form of a new player.
		static void LoginScene(GameObject go)
		{
			var login = go.AddComponent<HHLoginScene>();
			login.LocalLoginRoot = Child(go, "LocalLogin");
			login.btnLocalLoginOpen = Button(go, "btnLocalLoginOpen", "LOGIN");
			login.btnGuestLogin = Button(go, "btnGuestLogin", "GUEST");
			login.btnFacebookLogin = Button(go, "btnFacebookLogin", "FACEBOOK");
			login.TermsRoot = Child(go, "Terms");
			Toggle(login.TermsRoot, "AgreeTerms");
			Toggle(login.TermsRoot, "AgreePrivacy");
			login.TermsRoot.SetActive(false);
			login.Curtain = Child(go, "Curtain");
			login.Curtain.SetActive(false);
			login.NicknameRoot = Child(go, "Nickname");
			Label(login.NicknameRoot, "lblNickname", "NICKNAME");
			var input = Child(login.NicknameRoot, "NicknameInput").AddComponent<UIInput>();
			input.label = Label(input.gameObject, "Label", "");
			Button(login.NicknameRoot, "btnComplete", "OK");
			login.NicknameRoot.SetActive(false);
		}

		// The text notice: a page of notices (title, text, date), the "don't show again" toggle and
		// the close button.
		static void NoticePopup(GameObject go)
		{
			go.AddComponent<HHNoticePopup>();
			GameObject root = Child(go, "TextNotice");
			GameObject list = Child(Child(root, "ScrollView"), "ScrollList");
			for (int i = 0; i < 3; ++i)
			{
				GameObject item = Child(list, "Item" + i);
				item.AddComponent<UISprite>();
				Label(item, "Title", "");
				Label(item, "Description", "");
				Label(item, "Date", "");
			}
			Toggle(root, "DoNotShowAgain");
			Button(root, "btnExit", "CLOSE");
			root.SetActive(false);
		}

		// The lobby: a button a screen, named after it (the lobby opens the screen its name says).
		static void LobbyScene(GameObject go)
		{
			var lobby = go.AddComponent<HHLobbyScene>();
			lobby.ModeObjects = new HHLobbyScene.ModeObject[0];
			foreach (GAMEHUD_SCENE scene in MainScreens.Keys)
				Button(go, scene.ToString(), scene.ToString());
		}

		// The header over the frontend's screens: the player's name, level, tickets, gold, crystal.
		static void WealthInfo(GameObject go)
		{
			var wealth = go.AddComponent<HHWealthInfo>();
			wealth._titleLabel = (HHUILabel)Label<HHUILabel>(go, "Title", "");
			wealth.lblUserName = Label(go, "lblUserName", "");
			wealth.lblUserLevel = Label(go, "lblUserLevel", "");
			wealth._lblPlayTicketScenario = Label(go, "lblPlayTicketScenario", "");
			wealth._lblPlayTicketCOOP = Label(go, "lblPlayTicketCOOP", "");
			wealth._GoldLabel = Label(go, "lblGold", "");
			wealth._CrystalLabel = Label(go, "lblCrystal", "");
			wealth._FriendshipLabel = Label(go, "lblFriendship", "");
		}

		static void QuickMenu(GameObject go)
		{
			go.AddComponent<HHQuickMenu>();
		}

		// --- prefabs that the game loads by name ---

		static void RegisterCommonPrefabs()
		{
			Resources.Register("FBLoadingIndicator", Prefab("FBLoadingIndicator", go => Label(go, "Label", "LOADING").gameObject.AddComponent<UISpriteAnimation>().transform.parent.gameObject.AddComponent<FBLoadingIndicator>()));
			Resources.Register("FBAppQuitPopup", Prefab("FBAppQuitPopup", AppQuitPopup));
			Resources.Register("FBEventPopup", Prefab("FBEventPopup", EventPopup));
		}

		// The quit popup: its message, the quit button and the close button.
		static void AppQuitPopup(GameObject go)
		{
			var popup = go.AddComponent<FBAppQuitPopup>();
			popup.DynamicFont = new Font();
			popup.textAppQuitMsg = Label(go, "lblAppQuitMsg", "");
			popup.btnAppQuit = Button(go, "btnAppQuit", "QUIT");
			popup.btnAppQuit.onClick.Add(new EventDelegate(popup, "OnClicked_AppQuit"));
			popup.btnClosePopup = Button(go, "btnClosePopup", "CLOSE");
			popup.btnClosePopup.onClick.Add(new EventDelegate(popup, "OnClicked_ClosePopup"));
			popup.btnViewFBApp = Button(go, "btnViewFBApp", "");
			popup.btnViewFBApp.gameObject.SetActive(false);
		}

		// The event popup: its image (fetched from the maker's notice page) and its two buttons.
		static void EventPopup(GameObject go)
		{
			var popup = go.AddComponent<FBEventPopup>();
			popup.DynamicFont = new Font();
			popup.EventUIRoot = Child(go, "EventUI");
			popup.EventImage = Child(popup.EventUIRoot, "EventImage").AddComponent<UITexture>();
			popup.toggle = Toggle(popup.EventUIRoot, "DoNotShowToday");
			popup.lblDoNotShow = Label(popup.toggle.gameObject, "Label", "");
			popup.lblClose = Label(Button(popup.EventUIRoot, "btnClose", "").gameObject, "Label", "");
			popup.EventUIRoot.SetActive(false);
		}

		// --- building blocks ---

		/// <summary>A prefab (an asset, not in the scene) named name, filled by fill.</summary>
		static GameObject Prefab(string name, Action<GameObject> fill)
		{
			using (PlayerLoop.BuildAssets())
			{
				var go = new GameObject(name);
				fill(go);
				return go;
			}
		}

		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static UILabel Label(GameObject parent, string name, string text)
		{
			return Label<UILabel>(parent, name, text);
		}

		static UILabel Label<T>(GameObject parent, string name, string text) where T : UILabel
		{
			T label = Child(parent, name).AddComponent<T>();
			label.text = text;
			return label;
		}

		static UIButton Button(GameObject parent, string name, string text)
		{
			GameObject go = Child(parent, name);
			go.AddComponent<BoxCollider>();
			if (!string.IsNullOrEmpty(text))
				Label(go, "Label", text);
			return go.AddComponent<UIButton>();
		}

		static UIToggle Toggle(GameObject parent, string name)
		{
			GameObject go = Child(parent, name);
			go.AddComponent<BoxCollider>();
			return go.AddComponent<UIToggle>();
		}
	}
}
