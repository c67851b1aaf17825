using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Telnolor.Core;
using Telnolor.GameHUD.Preload;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.SpineExtends;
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
			PlayerLoop.RegisterScene((int)EScene.LoadMaterial, "Tutorial", () => BuildMatch(typeof(HHTutorialGame), "TutorialLoading", Loading<HHTutorialLoadingScene>));
			PlayerLoop.RegisterScene((int)EScene.LoadParticle, "COOP", () => BuildMatch(typeof(HHCOOPSkirmishGame), "COOPLoading", COOPLoading));
			PlayerLoop.RegisterScene((int)NxWorldInfo.GameLevel.ELVL_HHRUMBLEGAME, "Arena", () => BuildMatch(typeof(HHArenaGame), "ArenaLoading", ArenaLoading));
			Match(EScene.LoadCloth, "Scenario", typeof(HHScenarioGame), "ScenarioLoading", Loading<HHScenarioLoadingScene>);
			Match(EScene.LoadLightProbe, "Ruin", typeof(HHRuinGame), "RuinLoading", Loading<HHRuinLoadingScene>);
			Match(EScene.LoadWaveDefense, "WaveDefense", typeof(HHWaveGame), "WaveDefenseLoading", Loading<HHWaveDefenseLoadingScene>);
			RegisterCommonPrefabs();
			LevelAssets.Register();
		}

		/// <summary>
		/// The match levels of the world map's stages and the game class that each plays (the GameClass
		/// option of the Enter reply that loads it).
		/// </summary>
		public static readonly Dictionary<int, Type> MatchGames = new Dictionary<int, Type>();

		static void Match(EScene level, string name, Type gameClass, string loadingName, Action<GameObject> loading)
		{
			MatchGames[(int)level] = gameClass;
			PlayerLoop.RegisterScene((int)level, name, () => BuildMatch(gameClass, loadingName, loading));
		}

		// Level 0: the boot scene: its camera, the localized texts (which the expansion file's failure
		// shows), and the expansion-file check, which goes on to level 1.
		static void BuildBoot()
		{
			Camera();
			new GameObject("HHLocalizedTextDataManager").AddComponent<Telnolor.HiddenHeart.Archetype.HHLocalizedTextDataManager>();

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
			// The frontend's UI camera, whose view the character info's viewport takes.
			hud.GetComponentInChildren<Camera>().tag = "UICamera";
			hud.gameObject.AddComponent<HHPlayerInfoMgr>();
			hud.QuickMenuIconInfos = QuickMenuIcons();
			hud.WebViewPrefab = WebViewPopup;
			Broadcast(Child(hud.gameObject, "Broadcast"));
			GameObject wealth = Prefab("WealthInfo", WealthInfo);
			GameObject quickMenu = Prefab("QuickMenu", QuickMenu);
			var screens = new List<GameHudSceneInfo>
			{
				Screen(GAMEHUD_SCENE.LOBBY, Prefab("LobbyScene", LobbyScene), wealth, quickMenu),
			};
			foreach (var screen in MainScreens)
				screens.Add(Screen(screen.Key, Prefab(screen.Value.Name, go => MainScreen(go, screen.Value)), wealth, quickMenu));
			// The shop's arena and gacha tabs are screens of their own on the same shop (the one shown is kept).
			GameObject shop = screens.Find(s => s._scene == GAMEHUD_SCENE.SHOP)._prefabs[0]._prefabObject;
			foreach (GAMEHUD_SCENE tab in new[] { GAMEHUD_SCENE.ARENA_SHOP, GAMEHUD_SCENE.GACHA_SHOP })
				screens.Add(Screen(tab, shop, wealth, quickMenu));
			hud._scenePrefabs = screens.ToArray();
		}

		// A match level (the scenario's: EScene.LoadCloth): the world info playing the game class that
		// the GameClass option names, its loading screen, and the in-game HUD root with the mode's
		// HUD, the result screen and the pause and revival popups.
		static void BuildMatch(Type gameClass, string loadingName, Action<GameObject> loading)
		{
			Camera();
			new GameObject("WorldInfo").AddComponent<NxWorldInfo>().GameInfoClassName = gameClass.FullName;
			loading(new GameObject(loadingName));
			LevelAssets.Navigation();
			// What tells the level scripts of the match (its events: match in progress, pawn dead, boss ...).
			new GameObject("playMakerEventBroadcaster").AddComponent<Telnolor.HiddenHeart.PlayMaker.playMakerEventBroadcaster>();
			// What records the match with Everyplay when the player turned recording on.
			new GameObject("EveryplayHelper").AddComponent<Telnolor.HiddenHeart.HHEveryplayHelper>();
			var hud = HudRoot<HHBackendController>();
			GameObject.Find("Main Camera").AddComponent<Telnolor.HiddenHeart.CameraExtend.HHCameraShake>();
			var camera = GameObject.Find("Main Camera").AddComponent<Telnolor.HiddenHeart.CameraExtend.HHCamera>();
			typeof(Telnolor.HiddenHeart.CameraExtend.HHCamera).GetField("_UICamera", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(camera, hud.GetComponentInChildren<Camera>());
			hud._scenePrefabs = new[]
			{
				Screen(GAMEHUD_SCENE.SCENARIO_HUD, Prefab("ScenarioHUD", ScenarioHUD)),
				Screen(GAMEHUD_SCENE.COOP_HUD, Prefab("COOPHUD", go => Fill(go.AddComponent<Telnolor.HiddenHeart.GameHUD.Backend.HHCOOPHUD>(), typeof(HHBackendHudBase)))),
				Screen(GAMEHUD_SCENE.ARENA_HUD, Prefab("ArenaHUD", ArenaHUD)),
				Screen(GAMEHUD_SCENE.INGAME_RESULT, Prefab("BackendResult", BackendResult)),
			};
			hud._InGamePausePrefab = Prefab("GamePausePopup", GamePausePopup);
			hud._InGameSettingPrefab = Prefab("InGameSettingPopup", OptionPopup);
			// The revival popup: its message and its revive and end buttons. Without the revival item it
			// ends the match in its Awake and is gone in that frame, so the start says where it was held.
			hud._InGameRevivalPrefab = Prefab("RevivalPopup", go =>
			{
				go.AddComponent<Shown>();
				var revival = go.AddComponent<HHRevivalPopup>();
				revival.RevivalMsg = LocalizedLabel(go, "RevivalMsg", "REVIVAL_MSG");
				Button(go, "btnRevival", "REVIVE", revival, "onClickedRevival");
				Button(go, "btnEnd", "END", revival, "onClickedEnd");
			});
			foreach (var part in TeamHudParts)
				Resources.Register(part.Key, Prefab(part.Key, go =>
				{
					TeamHudPart(go, part.Value);
					// A partner's portrait box: three portraits, one a squad slot.
					if (part.Value == typeof(Telnolor.HiddenHeart.HUD.HHPortraitBoxHelper))
					{
						var portraits = new Telnolor.HiddenHeart.HUD.HHPortraitHelper[3];
						for (int i = 0; i < portraits.Length; ++i)
						{
							GameObject portrait = Child(go, "Portrait" + i);
							TeamHudPart(portrait, typeof(Telnolor.HiddenHeart.HUD.HHPortraitHelper));
							portraits[i] = portrait.GetComponent<Telnolor.HiddenHeart.HUD.HHPortraitHelper>();
						}
						typeof(Telnolor.HiddenHeart.HUD.HHPortraitBoxHelper).GetField("Portraits", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go.GetComponent(part.Value), portraits);
					}
					// The auto-battle button's lock, which the HUD takes off when auto battle is open.
					if (part.Key == "AutoSkillButtonPrefab")
						Child(go, "Lock");
				}));
			Resources.Register("PortraitArenaPrefab", Prefab("PortraitArenaPrefab", PortraitArena));
			// The sprites the team HUD pools (hit digits, selection circles) and the hit digits' art:
			// 0 to 9, the evade, miss and critical marks (blank, named by what they show).
			foreach (string name in new[] { "SpriteRendererPrefab", "SelectionCirclePrefab" })
				Resources.Register(name, Prefab(name, go => go.AddComponent<SpriteRenderer>()));
			HHSpriteAssets digits = BlankSprites(13);
			for (int i = 0; i < digits.SpriteCollection.Length; ++i)
				digits.SpriteCollection[i].name = i < 10 ? i.ToString() : new[] { "Evade", "Miss", "Critical" }[i - 10];
			Resources.Register("DamageSpriteAssets", digits);
			// The panel of the items taken into the match: an icon an entry item, and their art (blank).
			Resources.Register("PlayConsumableItemInfoPrefab", Prefab("PlayConsumableItemInfoPrefab", go =>
			{
				for (int i = 0; i < 2; ++i)
					Child(go, "Icon" + i).AddComponent<SpriteRenderer>();
				TeamHudPart(go, typeof(Telnolor.HiddenHeart.HUD.HHUIPlayConsumableItemInfo));
			}));
			Resources.Register("PlayConsumableItemSpriteAssets", BlankSprites(2));
		}

		static HHSpriteAssets BlankSprites(int count)
		{
			var sprites = ScriptableObject.CreateInstance<HHSpriteAssets>();
			sprites.SpriteCollection = new Sprite[count];
			for (int i = 0; i < count; ++i)
				sprites.SpriteCollection[i] = Sprite.Create(new Texture2D(16, 16), new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f));
			return sprites;
		}

		// The scenario's HUD and the parts that the game shows and hides by name: the boss's name
		// (shown when the boss enters) and the wave, each with its label, the pause button, the
		// squad's and the ally's portraits and the minimap.
		static void ScenarioHUD(GameObject go)
		{
			Fill(go.AddComponent<HHScenarioHUD>(), typeof(HHBackendHudBase));
			Label(go, "BossName", "").gameObject.SetActive(false);
			Label(go, "Wave", "");
			foreach (string part in new[] { "PauseButton", "MyPawn", "AliancePawn", "Minimap" })
				Child(go, part);
		}

		// A part of the team HUD: its class with its fields filled, and the foreground of each gauge.
		static void TeamHudPart(GameObject go, Type type)
		{
			var part = (MonoBehaviour)go.AddComponent(type);
			Fill(part);
			// A part that the HUD slides out leaves the screen downwards.
			if (part is Telnolor.HiddenHeart.HUD.HHUIHelperBase sliding)
				typeof(Telnolor.HiddenHeart.HUD.HHUIHelperBase).GetField("slideOffset", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sliding, new Vector3(0f, 30f, 0f));
			foreach (var gauge in go.GetComponentsInChildren<Telnolor.HiddenHeart.HUD.HHGaugeHelper>(true))
			{
				gauge.trForeground = Child(gauge.gameObject, "Foreground").transform;
				typeof(Telnolor.HiddenHeart.HUD.HHGaugeHelper).GetField("rForeground", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gauge, gauge.trForeground.gameObject.AddComponent<SpriteRenderer>());
			}
		}

		// The arena's rumble panel: five portraits a side (the player's fighters, the opponent's).
		static void PortraitArena(GameObject go)
		{
			var panel = go.AddComponent<Telnolor.HiddenHeart.HUD.HHPortraitArenaHelper>();
			foreach (string side in new[] { "Portraits", "OpponentPortraits" })
			{
				var portraits = new Telnolor.HiddenHeart.HUD.HHPortraitHelper[5];
				for (int i = 0; i < portraits.Length; ++i)
				{
					GameObject portrait = Child(go, side.Replace("Portraits", "Portrait") + i);
					TeamHudPart(portrait, typeof(Telnolor.HiddenHeart.HUD.HHPortraitHelper));
					portraits[i] = portrait.GetComponent<Telnolor.HiddenHeart.HUD.HHPortraitHelper>();
				}
				typeof(Telnolor.HiddenHeart.HUD.HHPortraitArenaHelper).GetField(side, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, portraits);
			}
		}

		// The arena's HUD: the two players' names, the entry countdown (tens, units and the "start"
		// sprite with its tween) and the two team scores, each in its frame.
		static void ArenaHUD(GameObject go)
		{
			var hud = go.AddComponent<HHArenaHUD_UI>();
			Fill(hud);
			Fill(hud, typeof(HHBackendHudBase));
			GameObject timer = Child(go, "EnterTimerRoot");
			for (int i = 0; i < 3; ++i)
				Child(timer, "EnterTimer" + i).AddComponent<UISprite>();
			timer.transform.Find("EnterTimer2").gameObject.AddComponent<TweenScale>();
			foreach (string team in new[] { "BlueTeamScore", "RedTeamScore" })
				Child(Child(go, team + "Frame"), team).AddComponent<UISprite>();
		}

		// The arena's loading screen: the player (left) and the opponent (right), each with name,
		// rank, score, battle power and three pawns.
		static void ArenaLoading(GameObject go)
		{
			go.AddComponent<UIPanel>();
			var loading = go.AddComponent<HHArenaLoadingScene>();
			Fill(loading);
			Fill(loading, typeof(HHLoadingScene));
			loading.UserInfoRoot = new Transform[2];
			string[] sides = { "Player", "Opponent" };
			for (int i = 0; i < sides.Length; ++i)
			{
				GameObject side = Child(go, sides[i]);
				foreach (string text in new[] { "UserName", "lblRank", "lblArenaScore", "lblBattlePower" })
					Label(side, text, "");
				Child(side, "sprBattlePower").AddComponent<UISprite>();
				for (int j = 0; j < 3; ++j)
				{
					GameObject pawn = Child(side, "Pawn" + j);
					Child(pawn, "Portrait").AddComponent<UITexture>();
					Label(pawn, "Level", "");
					Child(pawn, "RankRoot");
				}
				loading.UserInfoRoot[i] = side.transform;
			}
		}

		// The result screen: its fields, the player's info (level, exp and gold gained) and the exit
		// button, which goes back to the frontend.
		static void BackendResult(GameObject go)
		{
			var result = go.AddComponent<HHBackendResult>();
			// The success banners and grade marks under one root, which a loss hides; the failed banner
			// with its label (the game gives it its text).
			GameObject success = Child(go, "Result_Success");
			foreach (string banner in new[] { "Result_Success_Stronghold", "Result_Success_Common", "Reuslt_Success_GradeSilver", "Reuslt_Success_GradeGold" })
				typeof(HHBackendResult).GetField(banner).SetValue(result, Child(success, banner));
			result.Result_Fail = Child(go, "Result_Fail");
			Label<HHUILabel>(result.Result_Fail, "Label", "");
			// A hero's card (portrait, level, level-up mark, exp bar with its texts, grade), copied for each hero.
			result.CharacterRoot = Child(go, "CharacterRoot");
			GameObject card = Child(result.CharacterRoot, "Char0");
			card.AddComponent<UITexture>();
			Label(card, "lblLevel", "");
			Child(card, "LevelUp");
			GameObject exp = Child(card, "CharExp");
			exp.AddComponent<UIProgressBar>();
			foreach (string text in new[] { "lblExp", "lblExpValue", "lblExpPercent" })
				Label(exp, text, text == "lblExp" ? "EXP" : "");
			Child(card, "Rank");
			// A reward slot (the closed box and what it opens to), copied for each box opened.
			result.trRewardRoot = Child(go, "trRewardRoot").transform;
			GameObject slot = Child(result.trRewardRoot.gameObject, "Reward0");
			slot.AddComponent<UIEventTrigger>();
			Child(slot, "Background").AddComponent<UISprite>();
			Child(slot, "Texture").AddComponent<UITexture>();
			foreach (string part in new[] { "Box", "Grade", "Gold", "Crystal" })
				Child(slot, part);
			Fill(result);
			Child(go, "UserInfo");
			foreach (string button in new[] { "Exit", "NextStage", "Retry" })
				((UIButton)typeof(HHBackendResult).GetField("btn" + button).GetValue(result)).onClick.Add(new EventDelegate(result, "OnClicked_" + button));
			Button(result.ShareEveryPlayRoot, "btnShareEveryplay", "SHARE", result, "OnClicked_ShowEveryplay");
		}

		// The pause popup: its title and the buttons that it wires by name when it starts.
		static void GamePausePopup(GameObject go)
		{
			go.AddComponent<HHGamePausePopup>();
			Label(go, "Title", "PAUSE");
			foreach (string name in new[] { "btnPlay", "btnSetting", "btnSurrender" })
				Button(go, name, name.Substring(3).ToUpperInvariant());
		}

		// The parts of the team HUD that the game loads from its GameHUD.TeamHUD package, by name.
		static readonly Dictionary<string, Type> TeamHudParts = new Dictionary<string, Type>
		{
			{ "MiniMap_ZonePrefab", typeof(Telnolor.HiddenHeart.HUD.HHMinimapHelper) },
			{ "MiniMap_DotPrefab", typeof(Telnolor.HiddenHeart.HUD.HHMinimapHelper) },
			{ "MiniMap_BossPrefab", typeof(Telnolor.HiddenHeart.HUD.HHMinimapHelper) },
			{ "MiniMap_BkgndPrefab", typeof(Telnolor.HiddenHeart.HUD.HHMinimapHelper) },
			{ "PortraitPrefab", typeof(Telnolor.HiddenHeart.HUD.HHPortraitHelper) },
			{ "Portrait2P_BoxPrefab", typeof(Telnolor.HiddenHeart.HUD.HHPortraitBoxHelper) },
			{ "Portrait3P_BoxPrefab", typeof(Telnolor.HiddenHeart.HUD.HHPortraitBoxHelper) },
			{ "PauseButtonPrefab", typeof(HHSpriteButtonHelper) },
			{ "AutoSkillButtonPrefab", typeof(HHSpriteButtonHelper) },
			{ "BossHPGaugePrefab", typeof(Telnolor.HiddenHeart.HUD.HHBossHPGaugeHelper) },
			{ "DisplayDamagePrefab", typeof(HHDisplayHitHelper) },
			{ "HealthBar", typeof(Telnolor.HiddenHeart.GameHUD.Backend.HHHPGauge) },
			{ "PawnIndicatorPrefab", typeof(Telnolor.HiddenHeart.HUD.HHPawnIndicatorHelper) },
			{ "StartMatchPrefab", typeof(Telnolor.HiddenHeart.HUD.HHAnimatorHelper) },
			{ "BossApearPrefab", typeof(Telnolor.HiddenHeart.HUD.HHAnimatorHelper) },
			{ "GoSignPrefab", typeof(Telnolor.HiddenHeart.HUD.HHAnimatorHelper) },
			{ "TreasureBoxPrefab", typeof(Telnolor.HiddenHeart.HUD.HHDroppedTreasureBoxHelper) },
			{ "BossSignPrefab", typeof(HHBossIndicatorHelper) },
			{ "EarnedTreasureBoxPrefab", typeof(Telnolor.HiddenHeart.HUD.HHEarnedTreasureBoxHelper) },
			{ "GameTimePrefab", typeof(Telnolor.HiddenHeart.HUD.HHDisplayGameTimeHelper) },
		};

		// A mode's loading screen: its progress bar, step and tip, the featured character.
		static void Loading<T>(GameObject go) where T : HHLoadingScene
		{
			go.AddComponent<UIPanel>();
			var loading = go.AddComponent<T>();
			// The grade stars of the featured character: an icon with its widget, laid out in the box of RankIcons.
			FieldInfo icon = typeof(T).GetField("GradeIconPrefab");
			if (icon != null)
				icon.SetValue(loading, Prefab("GradeIconPrefab", star => star.AddComponent<UISprite>()));
			Fill(loading);
			Fill(loading, typeof(HHLoadingScene));
			FieldInfo ranks = typeof(T).GetField("RankIcons");
			if (ranks != null)
				((Transform)ranks.GetValue(loading)).gameObject.AddComponent<BoxCollider>();
		}

		// The co-op loading screen: the player's and the two partners' names and battle powers.
		static void COOPLoading(GameObject go)
		{
			go.AddComponent<UIPanel>();
			var loading = go.AddComponent<HHCOOPLoadingScene>();
			loading.UserInfoRoot = new GameObject[3];
			for (int i = 0; i < loading.UserInfoRoot.Length; ++i)
			{
				loading.UserInfoRoot[i] = Child(go, "UserInfo" + i);
				Label(loading.UserInfoRoot[i], "labelUserID", "");
				Child(loading.UserInfoRoot[i], "sprBattlePower").AddComponent<UISprite>();
				Label(loading.UserInfoRoot[i], "lblBattlePower", "");
			}
			Fill(loading);
			Fill(loading, typeof(HHLoadingScene));
		}

		// The screens that need more than their fields: what their code looks up by name.
		static readonly Dictionary<Type, Action<GameObject>> ScreenObjects = new Dictionary<Type, Action<GameObject>>
		{
			{ typeof(HHShopScene), ShopScene },
			{ typeof(HHInventoryScene), InventoryScene },
			{ typeof(HHWorldMapScene), WorldMapScene },
			{ typeof(HHCOOPListScene), COOPListScene },
			{ typeof(HHArenaScene), ArenaScene },
			{ typeof(HHSquadManagementScene), SquadManagementScene },
			{ typeof(HHAdventureScene), AdventureScene },
			{ typeof(HHFriendManagementScene), FriendManagementScene },
			{ typeof(HHMessageBoxScene), MessageBoxScene },
			{ typeof(HHRefineryScene), RefineryScene },
		};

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
			hud._popupMessagePrefab = Prefab("PopupMessage", go => { go.AddComponent<UIPanel>().depth = 2; go.AddComponent<HHPopupMessage>(); });
			// What the HUD makes as it starts: the localized texts, loaded before a screen asks for one.
			hud._essentialObjects = new[] { new HHGameHUDControllerBase.EssentialObject { _objectName = "", _className = typeof(Telnolor.HiddenHeart.Archetype.HHLocalizedTextDataManager).Name } };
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

		// One logo, faded in, shown for a third of a second and faded out.
		static void LogoScene(GameObject go)
		{
			GameObject logo = Label(go, "Logo", "TELNOLOR").gameObject;
			var exposure = logo.AddComponent<HHLogoExposureController>();
			exposure._exposureTime = 0.3f;
			exposure._fadeIn = exposure._fadeOut = true;
			go.AddComponent<HHLogoScene>()._logoObjects = new[] { logo };
		}

		// The login: the guest and Facebook buttons, the terms to agree to on the first start (a panel
		// over the screen with the terms' and the privacy policy's pages, each between its LeftTop and
		// RightBottom corners, and their toggles), the curtain over the screen while a request runs, and
		// the nickname form of a new player.
		static void LoginScene(GameObject go)
		{
			var login = go.AddComponent<HHLoginScene>();
			login.LocalLoginRoot = Child(go, "LocalLogin");
			login.btnLocalLoginOpen = Button(go, "btnLocalLoginOpen", "LOGIN");
			login.btnGuestLogin = Button(go, "btnGuestLogin", "GUEST");
			login.btnFacebookLogin = Button(go, "btnFacebookLogin", "FACEBOOK");
			login.TermsRoot = Child(go, "Terms");
			login.TermsRoot.AddComponent<UIPanel>().depth = 1;
			login.TermsRoot.AddComponent<BoxCollider>().size = new Vector3(1280f, 720f, 0f);
			foreach (string page in new[] { "Terms", "Privacy" })
			{
				GameObject view = Child(login.TermsRoot, page + "WebView");
				view.AddComponent<UIWidget>();
				float left = page == "Terms" ? -600f : 20f;
				Child(view, "LeftTop").transform.localPosition = new Vector3(left, 300f, 0f);
				Child(view, "RightBottom").transform.localPosition = new Vector3(left + 580f, -200f, 0f);
				Toggle(login.TermsRoot, "Agree" + page).transform.localPosition = new Vector3(left + 290f, -250f, 0f);
			}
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

		// The text notice: a page of notices (title, text, date), the page toggles (the first one, which
		// the popup copies for each page), the "don't show again" toggle and the close button.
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
			UIToggle page = Toggle(Child(root, "PageArea"), "Page");
			page.gameObject.AddComponent<UISprite>().width = 40;
			page.group = 6;
			Toggle(root, "DoNotShowAgain");
			Button(root, "btnExit", "CLOSE");
		}

		// The lobby: a button a screen, named after it (the lobby opens the screen its name says) and captioned with its title; the
		// world map's and the co-op list's buttons are modes with their locks (open from the level of its constraint); the daily
		// ad's button with its tooltip, which a first tap shows and a tap while it shows plays the ad;
		// the background blur that fades out on entering and in before another screen, the alerts of
		// the squad, mail and refinery buttons, and the popup that shows an ad's crest or item.
		static void LobbyScene(GameObject go)
		{
			var lobby = go.AddComponent<HHLobbyScene>();
			foreach (GAMEHUD_SCENE scene in MainScreens.Keys)
				LocalizedLabel(Button(go, scene.ToString(), "").gameObject, "Label", "SCENE_TITLE_" + scene);
			lobby.CharacterAlertObj = Child(go.transform.Find(GAMEHUD_SCENE.SQUAD_MANAGEMENT.ToString()).gameObject, "Alert");
			lobby.MailAlertObj = Child(go.transform.Find(GAMEHUD_SCENE.MESSAGE_BOX.ToString()).gameObject, "Alert");
			lobby.RefineryAlertObj = Child(go.transform.Find(GAMEHUD_SCENE.REFINERY.ToString()).gameObject, "Alert");
			lobby.MailAlertObj.SetActive(false);
			lobby.RefineryAlertObj.SetActive(false);
			lobby.ItemPopupPrefab = Prefab("ItemPopup", ItemPopup);
			GameObject map = go.transform.Find(GAMEHUD_SCENE.WORLD_MAP.ToString()).gameObject, coop = go.transform.Find(GAMEHUD_SCENE.COOP_LIST.ToString()).gameObject;
			lobby.ModeObjects = new[] { new HHLobbyScene.ModeObject { Type = MatchType.SCENARIO, Root = map, LockObj = Child(map, "Lock") }, new HHLobbyScene.ModeObject { Type = MatchType.COOP, Root = coop, LockObj = Child(coop, "Lock") } };
			Button(go, "btnUnityAds", "AD", lobby, "OnClicked_UnityAds");
			lobby.tpAdTooltip = Child(go, "AdTooltip").AddComponent<TweenPosition>();
			lobby.tpAdTooltip.enabled = false;
			lobby.lblAdTooltip = (HHUILabel)Label<HHUILabel>(lobby.tpAdTooltip.gameObject, "lblAdTooltip", "");
			lobby.sprBackgroundBlur = Child(go, "BackgroundBlur").AddComponent<UISprite>();
		}

		// The item popup that shows a received item or crest: its root (shown once the item is known), the title,
		// the icon with its back and grades, the name, the text and the OK button that closes it.
		static void ItemPopup(GameObject go)
		{
			var popup = go.AddComponent<HHItemPopup>();
			Fill(popup);
			Label(popup.btnOK.gameObject, "Label", "OK");
			popup.btnOK.onClick.Add(new EventDelegate(popup, "OnClicked_OK"));
			popup.root.SetActive(false);
		}

		// A main screen: its class with its fields filled, and the objects its code looks up.
		static void MainScreen(GameObject go, Type type)
		{
			Fill((MonoBehaviour)go.AddComponent(type));
			if (ScreenObjects.TryGetValue(type, out Action<GameObject> objects)) objects(go);
		}

		// The shop: the tabs (item, arena and gacha shop, each captioned with its title and with its Active mark), the info panel
		// of each, the item slots of the two lists (icon, name, price, currency icons, buy) and the
		// gacha popup that shows what a purchase gave.
		static void ShopScene(GameObject go)
		{
			go.GetComponent<HHShopScene>().GachaPopupPrefab = Prefab("GachaPopup", GachaPopup);
			foreach (string tab in new[] { "btnItemShop", "btnArenaShop", "btnGachaShop" })
			{
				GameObject button = Button(go, tab, "").gameObject;
				LocalizedLabel(button, "Label", tab.Substring(3, tab.Length - 7).ToUpperInvariant() + "_SHOP");
				Child(button, "Active");
			}
			GameObject info = Child(go, "ShopInfo");
			Label(Child(info, "ArenaShop"), "lblArenaPoint", "");
			Label(Child(info, "GachaShop"), "lblFriendshipPoint", "");
			GameObject itemShop = Child(info, "ItemShop");
			Button(itemShop, "btnRefresh", "REFRESH");
			Label(itemShop, "lblRefreshTime", "");
			Child(itemShop, "RefreshIcon");
			foreach (string list in new[] { "ItemList", "ItemList_Gacha" })
				ShopItems(Child(go, list), 6);
		}

		// The item slots of a shop (named by the item they show): icon, name, text, price, the
		// sold-out mark, the buy button and the currency icons.
		static void ShopItems(GameObject items, int count)
		{
			for (int i = 0; i < count; ++i)
			{
				GameObject item = Child(items, "Item" + i);
				Child(item, "ItemIcon").AddComponent<UITexture>();
				Label(item, "lblName", "");
				Label(item, "lblDescription", "");
				Label(item, "lblPrice", "");
				Child(item, "SoldOut");
				Label<HHUILabel>(Button(item, "btnBuy", "").gameObject, "Label", "BUY");
				foreach (string currency in new[] { "Friendship", "Cash", "Crystal", "Gold", "Ad", "ArenaPoint" })
					Child(item, currency).AddComponent<UISprite>();
			}
		}

		// The gacha popup: the item's icon, frame, grade, name and text, the box and glow effects
		// with their animations, the OK and buy-again buttons and the price with its currency icons.
		static void GachaPopup(GameObject go)
		{
			var popup = go.AddComponent<HHGachaPopup>();
			Fill(popup);
			Skeleton(popup.sfxGachaBox, "Item_Box_01", "Item_Box_02", "Item_Box_03");
			Skeleton(popup.sfxGachaGlow, "Glow");
			foreach (GameObject icon in new[] { popup.PriceIcon_Gold, popup.PriceIcon_Crystal, popup.PriceIcon_Friendship, popup.PriceIcon_Cash, popup.PriceIcon_AD, popup.PriceIcon_ArenaPoint })
				icon.AddComponent<UISprite>();
			Label(popup.btnOK.gameObject, "Label", "OK");
			popup.btnOK.onClick.Add(new EventDelegate(popup, "OnClicked_OK"));
			Label(popup.btnRePurchase.gameObject, "Label", "AGAIN");
			popup.btnRePurchase.onClick.Add(new EventDelegate(popup, "OnClicked_RePurchase"));
			popup.root.SetActive(false);
		}

		// The skeleton of a UI effect: its animations by name, a second each.
		static void Skeleton(Component effect, params string[] animations)
		{
			var data = new Spine.SkeletonData(effect.name);
			foreach (string animation in animations)
				data.AddAnimation(animation, 1f);
			var asset = ScriptableObject.CreateInstance<HHSkeletonDataAsset>();
			asset.name = effect.name + "_SkeletonData";
			asset.SetSkeletonData(data);
			Child(effect.gameObject, "Skeleton").AddComponent<HHSkeletonAnimation>().skeletonDataAsset = asset;
		}

		// The world map: two themes (Normal and Theme2) whose stage slots are named by their number,
		// each a button with its label and its Deactive mark, and whose scale tween plays as it
		// leaves and enters; the buttons to the theme before and after, the tween that slides the
		// themes' root, and the scenario ready popup.
		static void WorldMapScene(GameObject go)
		{
			var map = go.GetComponent<HHWorldMapScene>();
			foreach (StageType type in new[] { StageType.Normal, StageType.Theme2 })
			{
				var theme = Child(map.trMapObjRoot.gameObject, "Theme" + (int)type).AddComponent<HHWorldMapSceneTheme>();
				theme.type = type;
				var tween = theme.gameObject.AddComponent<TweenScale>();
				tween.from = new Vector3(0.5f, 0.5f, 1f);
				tween.duration = 0.2f;
				tween.enabled = false;
				tween.onFinished.Add(new EventDelegate(theme, "OnFinishedTweeners"));
				theme.ActiveTweeners = new UITweener[] { tween };
				for (int i = 1; i <= 3; ++i)
				{
					UIButton stage = Button(theme.gameObject, i.ToString(), "");
					Label(stage.gameObject, "Label", "");
					Child(stage.gameObject, "Deactive");
					var click = new EventDelegate(theme, "OnClickedStage");
					click.parameters[0].obj = stage.gameObject;
					stage.onClick.Add(click);
				}
				map.ThemeObjects.Add(new HHWorldMapScene.ThemeObject { root = theme.transform, theme = theme });
			}
			map.ThemeMovingTween = map.trMapObjRoot.gameObject.AddComponent<TweenPosition>();
			map.ThemeMovingTween.enabled = false;
			map.ThemeMovingTween.onFinished.Add(new EventDelegate(map, "OnFinished_TweenMove"));
			map.btnBefore.onClick.Add(new EventDelegate(map, "OnClicked_BeforeStage"));
			map.btnNext.onClick.Add(new EventDelegate(map, "OnClicked_NextStage"));
			map.ReadyPopupPrefab = Prefab("ScenarioReadyPopup", ScenarioReadyPopup);
		}

		// The arena: the ranking (its League and Total tabs and a list of ranks) in the default view and
		// the pawn list in the squad view; the squad's three slots (a click shows the pawn's tooltip, or
		// takes the pawn out of the squad while the squad is set), the squad, start, reward, rule and
		// shop buttons, the Everyplay toggle, and the reward popup (a label a league's rank, named after its first rank).
		static void ArenaScene(GameObject go)
		{
			var arena = go.GetComponent<HHArenaScene>();
			HHArenaSceneRanking ranking = arena.ArenaRanking;
			ranking.transform.SetParent(arena.DefaultRoot.transform, false);
			arena.PawnList.transform.SetParent(arena.PawnListRoot.transform, false);
			foreach (string tab in new[] { "League", "Total" })
			{
				UIToggle toggle = Toggle(ranking.gameObject, "Tab" + tab, ranking, "OnClickedTap");
				toggle.group = 40;
				toggle.startsActive = tab == "League";
			}
			UnityEngine.Object.DestroyImmediate(ranking.ScrollRoot.gameObject);
			GameObject ranks = ScrollPanel(ranking.gameObject, "RankList");
			GameObject grid = Child(ranks, "Grid");
			grid.AddComponent<UIWidget>().height = 100;
			for (int i = 0; i < 5; ++i)
			{
				GameObject rank = Child(grid, "Rank" + i);
				Child(rank, "texIcon").AddComponent<UITexture>();
				foreach (string text in new[] { "Ranking", "UserInfo", "lblBattlePower", "ArenaScore" })
					Label<HHUILabel>(rank, text, "");
			}
			ranking.ScrollRoot = ranks.transform;

			GameObject squad = Child(go, "MyPawns");
			arena.MyPawns = new HHGameHUDHelper.CharacterObject[3];
			for (int i = 0; i < arena.MyPawns.Length; ++i)
			{
				UIButton slot = Button(squad, "Pawn0" + i, "");
				Child(slot.gameObject, "Portrait").AddComponent<UITexture>();
				Child(slot.gameObject, "RankRoot");
				var click = new EventDelegate(arena, "OnClicked_MyPawn");
				click.parameters[0].obj = slot.transform;
				slot.onClick.Add(click);
				arena.MyPawns[i] = HHGameHUDHelper.GetCharacterObject(slot.gameObject);
			}
			arena.btnSetSquad.onClick.Add(new EventDelegate(arena, "OnClicked_SetSquad"));
			arena.btnCompleteSetSquad.onClick.Add(new EventDelegate(arena, "OnClicked_CompleteSquad"));
			Button(go, "btnGameStart", "START", arena, "OnClicked_GameStart");
			Button(go, "btnArenaReward", "REWARD", arena, "OnClicked_ArenaReward");
			Button(go, "btnArenaRule", "RULE", arena, "OnClicked_ArenaRule");
			Button(go, "btnArenaShop", "SHOP", arena, "OnClicked_ArenaShop");
			OnChange(arena.tglReplay, arena, "onChangedRecordEveryplay");

			var reward = arena.AremaRewardRoot.AddComponent<HHArenaRewardPopup>();
			Fill(reward);
			var leagues = new[] { reward.trBronzeRoot, reward.trSilverRoot, reward.trGoldRoot, reward.trDiamondRoot, reward.trMasterRoot };
			foreach (JToken row in JArray.Parse(Resources.Load<TextAsset>("GameData/ArenaRewardInfo").text))
				if ((int)row["League"] >= 1 && (int)row["League"] <= leagues.Length)
					Label(leagues[(int)row["League"] - 1].gameObject, ((int)row["Rank_Min"]).ToString(), "");
			Button(arena.AremaRewardRoot, "btnClose", "CLOSE", reward, "OnClicked_Close");
			arena.AremaRewardRoot.SetActive(false);
		}

		// What every ready popup has: its fields (its own and the base's), the squad's three slots
		// (buttons named by their pawn: its stats on the stage view, out of the squad in the pawn list),
		// the pawn list with its close button, the stage view's Everyplay toggle and the reward strip
		// (Exp and Gold first).
		static void ReadyPopup(HHReadyPopup popup)
		{
			Fill(popup);
			Fill(popup, typeof(HHReadyPopup));
			popup.CharScrollRoot.SetParent(popup.MyPawnListRoot.transform, false);
			Button(popup.MyPawnListRoot, "btnCloseList", "OK", popup, "OnClicked_CloseList");
			Toggle(Child(popup.StageInfoRoot, "RecordEveryplay"), "Toggle", popup, "onChangedRecordEveryplay");
			popup.ReadyPawnObjs = new HHReadyPopup.ReadyPawnObject[3];
			for (int i = 0; i < popup.ReadyPawnObjs.Length; ++i)
			{
				GameObject slot = Button(popup.gameObject, "ReadyPawn" + i, "").gameObject;
				var click = new EventDelegate(popup, "OnClciekd_ReadyPawn");
				click.parameters[0].obj = slot;
				click.parameters[0].field = "name";
				slot.GetComponent<UIButton>().onClick.Add(click);
				popup.ReadyPawnObjs[i] = new HHReadyPopup.ReadyPawnObject { Portrait = Child(slot, "Portrait").AddComponent<UITexture>(), GradeRoot = Child(slot, "Grade").transform };
			}
			foreach (string reward in new[] { "Exp", "Gold" })
			{
				GameObject item = Child(popup.RewardScrollView.gameObject, reward);
				item.AddComponent<UITexture>().width = 80;
				item.AddComponent<UIEventTrigger>();
			}
		}

		// The scenario ready popup: its fields, the squad's three slots, the reward strip (Exp and
		// Gold first), the difficulty toggles with their locks, the clear grade marks, the entry
		// items, the squad, help video, enter and close buttons.
		static void ScenarioReadyPopup(GameObject go)
		{
			var popup = go.AddComponent<HHScenarioReadyPopup>();
			ReadyPopup(popup);
			GameObject difficulty = Child(popup.StageInfoRoot, "Difficulty");
			popup.DifficultyObjs = new HHScenarioReadyPopup.DifficultyObject[3];
			string[] names = { "Normal", "Hard", "Hell" };
			for (int i = 0; i < names.Length; ++i)
			{
				UIToggle toggle = Toggle(difficulty, names[i]);
				toggle.onChange.Add(new EventDelegate(popup, "OnChanged_Difficulty"));
				toggle.group = 30;
				popup.DifficultyObjs[i] = new HHScenarioReadyPopup.DifficultyObject { toggle = toggle, locked = Child(toggle.gameObject, "Locked") };
			}
			GameObject grade = Child(popup.StageInfoRoot, "ClearGrade");
			popup.ClearGrade = new[] { Child(grade, "Grade1"), Child(grade, "Grade2"), Child(grade, "Grade3") };
			// The entry items: a toggle a consumable of the table, named by its code, with its icon and count.
			GameObject items = Child(popup.StageInfoRoot, "InGameItems");
			var consumables = JArray.Parse(Resources.Load<TextAsset>("GameData/PlayConsumableItemInfo").text);
			popup.InGameItemObjs = new HHScenarioReadyPopup.InGameItemObject[consumables.Count];
			for (int i = 0; i < consumables.Count; ++i)
			{
				UIToggle toggle = Toggle(items, (string)consumables[i]["ItemCode"], popup, "OnChanged_InGameItem");
				popup.InGameItemObjs[i] = new HHScenarioReadyPopup.InGameItemObject { toggle = toggle, icon = Child(toggle.gameObject, "Icon").AddComponent<UITexture>(), count = Label(toggle.gameObject, "Count", "") };
			}
			Button(popup.StageInfoRoot, "btnSetSquad", "SQUAD", popup, "OnClicked_MyPawnList");
			Button(popup.StageInfoRoot, "btnHelpVideo", "HELP", popup, "OnClicked_WatchHelpVideo");
			popup.btnEnter.transform.SetParent(popup.StageInfoRoot.transform, false);
			popup.btnEnter.onClick.Add(new EventDelegate(popup, "OnClicked_EnterGame"));
			Label(popup.btnEnter.gameObject, "Label", "START");
			Button(go, "btnExit", "CLOSE", popup, "OnClicked_Exit");
		}

		// The co-op list: the stage slot that the screen copies for each stage (its enter button,
		// title, lock and door image; the copies are named by their index) and the co-op ready popup.
		static void COOPListScene(GameObject go)
		{
			var list = go.GetComponent<HHCOOPListScene>();
			list.ItemObjRoot.AddComponent<BoxCollider>();
			list.ItemObjRoot.AddComponent<UIButton>();
			Label<HHUILabel>(list.ItemObjRoot, "Title", "");
			Label<HHUILabel>(Child(list.ItemObjRoot, "Lock"), "Label", "");
			Child(list.ItemObjRoot, "StageImage").AddComponent<UISprite>();
			list.COOPReadyPopupPrefab = Prefab("COOPReadyPopup", COOPReadyPopup);
		}

		// The co-op ready popup: its fields, the squad's three slots, the reward strip, the two
		// chosen friends (three portraits each), the tabs of the squad and the friends (either may be
		// off: the stage view), the friends' list (a row a friend: three pawns, name, level, battle
		// power, select and clear) with its close button, the enter and close buttons.
		static void COOPReadyPopup(GameObject go)
		{
			var popup = go.AddComponent<HHCOOPReadyPopup>();
			popup.TapGroupIndex = 31;
			GameObject friends = ScrollPanel(go, "FriendScrollRoot");
			GameObject rows = Child(friends, "Grid");
			rows.AddComponent<UIWidget>().height = 100;
			for (int i = 0; i < 5; ++i)
			{
				GameObject row = Child(rows, "Friend" + i);
				for (int j = 0; j < 3; ++j)
				{
					GameObject pawn = Child(row, "Pawn" + j);
					Child(pawn, "Portrait").AddComponent<UITexture>();
					Label(pawn, "Level", "");
					Child(pawn, "GradeRoot");
				}
				Label(row, "lblName", "");
				Label(row, "lblLevel", "");
				Label(row, "lblBattlePower", "");
				Button(row, "btnSelect", "SELECT");
				Button(row, "btnClear", "CLEAR");
			}
			popup.FriendScrollRoot = friends.transform;
			ReadyPopup(popup);
			popup.SelectFirendsObjs = new HHCOOPReadyPopup.SelectFirendsObject[2];
			for (int i = 0; i < popup.SelectFirendsObjs.Length; ++i)
			{
				GameObject slot = Child(popup.StageInfoRoot, "SelectFriend" + i);
				var chosen = new HHCOOPReadyPopup.SelectFirendsObject { Portraits = new UITexture[3], GradeRoots = new Transform[3] };
				for (int j = 0; j < 3; ++j)
				{
					chosen.Portraits[j] = Child(slot, "Portrait" + j).AddComponent<UITexture>();
					chosen.GradeRoots[j] = Child(slot, "Grade" + j).transform;
				}
				chosen.lblName = Label(slot, "lblName", "");
				chosen.lblLevel = Label(slot, "lblLevel", "");
				chosen.lblBattlePower = Label(slot, "lblBattlePower", "");
				popup.SelectFirendsObjs[i] = chosen;
			}
			popup.FriendScrollRoot.SetParent(popup.FriendsListRoot.transform, false);
			Button(popup.FriendsListRoot, "btnCloseList", "OK", popup, "OnClicked_CloseList");
			GameObject tabs = Child(go, "Tabs");
			foreach (string tab in new[] { "PawnList", "FriendsList" })
			{
				UIToggle toggle = Toggle(tabs, tab);
				toggle.group = popup.TapGroupIndex;
				toggle.optionCanBeNone = true;
				toggle.onChange.Add(new EventDelegate(popup, "OnChanged_Tap"));
			}
			Button(popup.StageInfoRoot, "btnEnter", "START", popup, "OnClicked_EnterGame");
			Button(go, "btnExit", "CLOSE", popup, "OnClicked_Exit");
		}

		// The adventure: a mode a button (the world map's stages, the co-op list) captioned with its screen's
		// title, each with its image, its lock and the lock's text.
		static void AdventureScene(GameObject go)
		{
			var adventure = go.GetComponent<HHAdventureScene>();
			var modes = new[] { new { Type = MatchType.SCENARIO, Scene = GAMEHUD_SCENE.WORLD_MAP, Name = "ModeScenario" }, new { Type = MatchType.COOP, Scene = GAMEHUD_SCENE.COOP_LIST, Name = "ModeCOOP" } };
			adventure.ModeObjects = new HHAdventureScene.ModeObject[modes.Length];
			for (int i = 0; i < modes.Length; ++i)
			{
				UIButton button = Button(go, modes[i].Name, "");
				LocalizedLabel(button.gameObject, "Label", "SCENE_TITLE_" + modes[i].Scene);
				var click = new EventDelegate(adventure, "OnClicked");
				click.parameters[0].obj = button;
				button.onClick.Add(click);
				GameObject locked = Child(button.gameObject, "Lock");
				adventure.ModeObjects[i] = new HHAdventureScene.ModeObject { type = modes[i].Type, targetScene = modes[i].Scene, btn = button, ModeImgObj = Child(button.gameObject, "Image"), LockObj = locked, lblLockDescription = (HHUILabel)Label<HHUILabel>(locked, "lblLockDescription", "") };
			}
		}

		// The friends: a tab (toggle group 1; the game friends' first) a list, each list's panel with four rows. The game's and
		// the Facebook app's friends (name, level, the send buttons), the Facebook friends to invite (the
		// invite buttons wired to the list's InviteFriend, as the scene wires them), and the follow tab: the
		// invitations to accept or reject and the players to invite; the mini shop that Send crystal opens.
		static void FriendManagementScene(GameObject go)
		{
			GameObject tabs = Child(go, "Tabs");
			foreach (string tab in new[] { "PlatformAppFriends", "PlatformFriends", "GameFriends", "FollowFriends" })
			{
				UIToggle toggle = Toggle(tabs, "Tab" + tab);
				toggle.group = 1;
				toggle.startsActive = tab == "GameFriends";
			}
			FriendRows(Child(go, "PlatformAppFriends").AddComponent<HHFriendMgr_PlatformAppFriends>().gameObject, "ScrollList", "btnSendPlayTicket", "btnSendCrystal");
			var platformFriends = Child(go, "PlatformFriends").AddComponent<HHFriendMgr_PlatformFriends>();
			FriendRows(platformFriends.gameObject, "ScrollList", "btnInvite");
			foreach (UIButton invite in platformFriends.GetComponentsInChildren<UIButton>(true))
				invite.onClick.Add(new EventDelegate(platformFriends, "InviteFriend"));
			FriendRows(Child(go, "GameFriends").AddComponent<HHFriendMgr_GameFriends>().gameObject, "ScrollList", "btnSendPlayTicket", "btnSendCrystal", "btnDeleteFriend");
			GameObject follow = Child(go, "FollowFriends");
			follow.AddComponent<HHFriendMgr_InviteList>();
			follow.AddComponent<HHFriendMgr_RecommendList>();
			LocalizedLabel(follow, "lblAcceptCount", "FRIEND_ACCEPT_WAIT_COUNT");
			FriendRows(follow, "InviteFriendsList", "btnAccept", "btnReject");
			FriendRows(follow, "RecommendFriendsList", "btnInvite");
			var friends = go.GetComponent<HHFriendManagementScene>();
			UnityEngine.Object.DestroyImmediate(friends.MiniShop);
			friends.MiniShop = Prefab("MiniShop", PopupShop);
		}

		// A friend list's panel and its rows (a collider as high as a row, the buttons, the name,
		// level and last-play labels, the portrait with its empty frame, six grade stars).
		static void FriendRows(GameObject parent, string panel, params string[] buttons)
		{
			GameObject list = Child(parent, panel);
			list.AddComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 600f, 400f);
			GameObject grid = Child(list, "Grid");
			grid.AddComponent<UIWidget>();
			for (int i = 0; i < 4; ++i)
			{
				GameObject row = Child(grid, "Row" + i);
				row.AddComponent<BoxCollider>().size = new Vector3(600f, 100f, 0f);
				Child(Child(row, "Portrait").AddComponent<UITexture>().gameObject, "Empty");
				foreach (string text in new[] { "lblName", "lblLevel", "lblLastTime", "lblDescription" })
					Label(row, text, "");
				for (int grade = 0; grade < 6; ++grade)
					Child(row, "Grade" + grade).AddComponent<UISprite>();
				foreach (string button in buttons)
					Button(row, button, button.Substring(3).ToUpperInvariant());
			}
		}

		// The mailbox: the category tabs (named after their category), the mail rows (named by their
		// index; a tap opens the mail, Pickup receives it, Delete deletes it), the receive-all button,
		// the mail's popup with its own Pickup, Delete and close buttons, and the item popup of a received item.
		static void MessageBoxScene(GameObject go)
		{
			var box = go.GetComponent<HHMessageBoxScene>();
			var tabs = new[] { new { Tab = box.TapAll, Category = MailCategory.MAIL_CATEGORY_ALL }, new { Tab = box.TapWealth, Category = MailCategory.MAIL_CATEGORY_WEALTH },
				new { Tab = box.TapPlayTicket, Category = MailCategory.MAIL_CATEGORY_PLAY_TICKET }, new { Tab = box.TapItem, Category = MailCategory.MAIL_CATEGORY_ITEM } };
			foreach (var tab in tabs)
			{
				tab.Tab.name = "Tap_" + tab.Category;
				tab.Tab.group = 3;
				tab.Tab.startsActive = tab.Category == MailCategory.MAIL_CATEGORY_ALL;
				OnChange(tab.Tab, box, "OnChanged_Tap");
			}
			UnityEngine.Object.DestroyImmediate(box.ScrollRoot.gameObject);
			GameObject list = Child(go, "ScrollRoot");
			list.AddComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 600f, 400f);
			GameObject grid = Child(list, "Grid");
			grid.AddComponent<UIWidget>().height = 100;
			for (int i = 0; i < 5; ++i)
			{
				GameObject row = Child(grid, "Row" + i);
				row.AddComponent<BoxCollider>();
				row.AddComponent<UIButton>().onClick.AddDelegate(box, "OnClicked_MsgItem", row.transform, typeof(string), "name");
				Child(row, "texIcon").AddComponent<UITexture>();
				Label(row, "lblCount", "");
				Child(row, "Rank").AddComponent<UISprite>();
				Child(row, "System");
				foreach (string text in new[] { "lblName", "lblDescription", "lblRetainPeriod" })
					Label<HHUILabel>(row, text, "");
				Button(row, "btnPickup", "RECEIVE").onClick.AddDelegate(box, "OnClicked_Pickup", row.transform, typeof(string), "name");
				Button(row, "btnDelete", "DELETE").onClick.AddDelegate(box, "OnClicked_Delete", row.transform, typeof(string), "name");
			}
			box.ScrollRoot = list.transform;
			Button(go, "btnPickupAll", "RECEIVE ALL", box, "OnClicked_PickupAll");
			box.MessagePopupRoot = Child(go, "MessagePopup");
			foreach (Component part in new Component[] { box.texIcon, box.sprFrame, box.Rank, box.lblSenderName, box.lblTitle, box.lblDescription, box.ScrollView, box.btnPopup_Delete, box.btnPopup_Pickup })
				part.transform.SetParent(box.MessagePopupRoot.transform, false);
			box.btnPopup_Pickup.onClick.AddDelegate(box, "OnClicked_Pickup", box.MessagePopupRoot.transform, typeof(string), "name");
			box.btnPopup_Delete.onClick.AddDelegate(box, "OnClicked_Delete", box.MessagePopupRoot.transform, typeof(string), "name");
			Button(box.MessagePopupRoot, "btnClose", "CLOSE", box, "OnClicked_ClosePopup");
			box.MessagePopupRoot.SetActive(false);
			box.ItemPopupPrefab = Prefab("ItemPopup", ItemPopup);
		}

		// The squad: the character info popup of an owned hero and the soul stone popup of one not
		// owned yet (which opens the info of a hero it acquires).
		static void SquadManagementScene(GameObject go)
		{
			var squad = go.GetComponent<HHSquadManagementScene>();
			squad._CharInfoPopupPrefab = Prefab("CharacterInfoPopup", CharacterInfoPopup);
			squad.SoulStonePopupPrefab = Prefab("SoulStonePopup", SoulStonePopup);
			// An acquired hero's info opens from the soul stone popup.
			squad.SoulStonePopupPrefab.GetComponent<HHSoulStonePopup>().CharacterInfoPopupPrefab = squad._CharInfoPopupPrefab;
		}

		// The character info popup: its fields (name, grade, stats, the soul stone gauge under the
		// promotion root with its button, the view camera with its viewport and the root where the
		// hero's model stands), the crest root in which the character's crest frame is made (a tap
		// on a slot opens the crest popup), the detail view that slides in from its open button (a
		// row a stat: its value and bonus mark; a slot a skill: icon, name, text) with its background
		// and close button, and the close button.
		static void CharacterInfoPopup(GameObject go)
		{
			go.AddComponent<UIPanel>().depth = 1;
			go.AddComponent<BoxCollider>().size = new Vector3(1280f, 720f, 0f);
			var popup = go.AddComponent<HHCharacterInfoPopup>();
			Child(go, "Crest");
			popup.PopupRoot = Child(go, "PopupRoot");
			popup.PromotionRoot = Child(go, "Promotion");
			Button(popup.PromotionRoot, "btnSoulStone", "SOUL STONE");
			popup.tpDetailInfo = Child(go, "DetailInfo").AddComponent<TweenPosition>();
			popup.tpDetailInfo.duration = 0.3f;
			popup.tpDetailInfo.enabled = false;
			popup.DetailInfo_Stat = Child(popup.tpDetailInfo.gameObject, "Stat").transform;
			foreach (string stat in new[] { "STR", "DEX", "WIS", "HP", "ATK", "PDEF", "MDEF", "CRI", "CDMG", "AGI", "HPA", "HPR" })
			{
				GameObject row = Child(popup.DetailInfo_Stat.gameObject, stat);
				Label<HHUILabel>(row, "Value", "");
				Child(row, "Mark").AddComponent<UISprite>();
			}
			popup.DetailInfo_Skill = Child(popup.tpDetailInfo.gameObject, "Skill").transform;
			for (int i = 0; i < 4; ++i)
			{
				GameObject slot = Child(popup.DetailInfo_Skill.gameObject, "Skill" + i);
				Child(slot, "Icon").AddComponent<UITexture>();
				Label<HHUILabel>(slot, "Name", "");
				Label<HHUILabel>(slot, "Description", "");
			}
			popup.DetailInfoBackground = Child(go, "DetailInfoBackground");
			popup.DetailInfoBackground.SetActive(false);
			popup.btnDetailInfoOpen = Button(go, "btnDetailInfoOpen", "DETAIL", popup, "OnClicked_DetailInfoOpen");
			popup.btnDetailInfoClose = Button(go, "btnDetailInfoClose", "CLOSE", popup, "OnClicked_DetailInfoClose");
			popup.btnDetailInfoClose.gameObject.SetActive(false);
			Fill(popup);
			popup._viewCamera.gameObject.AddComponent<UIViewport>();
			popup.CrestPopupPrefab = Prefab("EquipCrestPopup", EquipCrestPopup);
			popup.SoulStonePopupPrefab = Prefab("SoulStonePopup", SoulStonePopup);
			Label(popup._exp.gameObject, "lblExp", "");
			Button(go, "btnExit", "CLOSE");
		}

		// The crest popup: the crest root (the character's frame is moved in; the worn crest's name
		// and text), the character's stats before and after with the sell and withdraw buttons of a
		// worn crest and the save and withdraw buttons of a chosen one, the sort buttons, the list
		// of owned crests (icon, name, text, grade, equip, clear, sell), the count and the close button.
		static void EquipCrestPopup(GameObject go)
		{
			var popup = go.AddComponent<HHEquipCrestPopup>();
			GameObject info = Child(Child(go, "Crest"), "ItemInfo");
			Label<HHUILabel>(info, "lblName", "");
			Label<HHUILabel>(info, "lblDescription", "");
			GameObject charInfo = Child(go, "CharInfo");
			GameObject stats = Child(charInfo, "Info");
			Child(stats, "Portrait").AddComponent<UITexture>();
			foreach (string stat in new[] { "Name", "Class", "HP", "ATK", "PDEF", "MDEF", "AfterHP", "AfterATK", "AfterPDEF", "AfterMDEF" })
				Label(stats, "lbl" + stat, "");
			GameObject manage = Child(charInfo, "MgrButton");
			Button(manage, "btnSell", "SELL");
			Button(manage, "btnWithdraw", "WITHDRAW");
			GameObject equip = Child(charInfo, "EquipButton");
			Button(equip, "btnSave", "SAVE");
			Button(equip, "btnWithdraw", "WITHDRAW");
			popup.CrestSortRoot = Child(go, "Sort");
			Button(popup.CrestSortRoot, "btnSortGrade", "GRADE");
			Button(popup.CrestSortRoot, "btnSortStat", "STAT");
			GameObject list = ScrollPanel(go, "ScrollList");
			GameObject grid = Child(list, "Grid");
			grid.AddComponent<UIWidget>();
			for (int i = 0; i < 5; ++i)
			{
				GameObject item = Child(grid, "Item" + i);
				item.AddComponent<UIWidget>().height = 100;
				Child(Child(item, "ItemIcon").AddComponent<UITexture>().gameObject, "Frame").AddComponent<UISprite>();
				Label<HHUILabel>(item, "Name", "");
				Label<HHUILabel>(item, "Description", "");
				Child(item, "GradeRoot");
				Button(item, "btnEquip", "EQUIP");
				Button(item, "btnClear", "CLEAR");
				Button(item, "btnSell", "SELL");
			}
			Label<HHUILabel>(go, "lblCount", "");
			Label<HHUILabel>(go, "lblMaxCount", "");
			Button(go, "btnExit", "CLOSE");
		}

		// The soul stone popup: the stone's icon, name and count, the promotion button with its
		// price, the places where the stone is found (a row a place: its text, frame and Move
		// button; the first row is the template the others copy) and the close button.
		static void SoulStonePopup(GameObject go)
		{
			go.AddComponent<UIPanel>().depth = 1;
			go.AddComponent<BoxCollider>().size = new Vector3(1280f, 720f, 0f);
			var popup = go.AddComponent<HHSoulStonePopup>();
			GameObject price = Child(go, "Price");
			popup.lblPrice = Label(price, "lblPrice", "");
			popup.NaviObject = Child(Child(go, "Navigation"), "Place");
			Label(popup.NaviObject, "Desc", "");
			Child(popup.NaviObject, "Frame").AddComponent<UISprite>();
			Button(popup.NaviObject, "btnMove", "MOVE");
			Fill(popup);
			popup.btnPromotion.onClick.Add(new EventDelegate(popup, "OnClicked_Promotion"));
			Button(go, "btnExit", "CLOSE", popup, "OnClicked_Close");
		}

		// The inventory: the tabs (one group, all first) and the item list.
		static void InventoryScene(GameObject go)
		{
			GameObject tabs = Child(go, "Tap");
			foreach (string tab in new[] { "All", "Crest", "SoulStone", "Etc" })
			{
				UIToggle toggle = Toggle(tabs, "Tab" + tab);
				toggle.group = 20;
				toggle.startsActive = tab == "All";
			}
			ScrollList(Child(go, "ItemList"), "ScrollList");
			// The crests' sort buttons, the chosen item's use (a crest's: the sale by bulk), sell and
			// the crest slots' purchase, the sell and bulk sale popups.
			var inventory = go.GetComponent<HHInventoryScene>();
			Button(inventory.CrestSortRoot, "btnSortGrade", "GRADE");
			Button(inventory.CrestSortRoot, "btnSortStat", "STAT");
			Label<HHUILabel>(inventory.btnUse.gameObject, "Label", "USE");
			Label(inventory.btnSell.gameObject, "Label", "SELL");
			Label(inventory.btnSlotPurchase.gameObject, "Label", "+SLOTS");
			inventory.btnUse.onClick.Add(new EventDelegate(inventory, "OnClicked_Use"));
			inventory.btnSell.onClick.Add(new EventDelegate(inventory, "OnClicked_Sell"));
			inventory.btnSlotPurchase.onClick.Add(new EventDelegate(inventory, "OnClicked_CrestSlotPurchase"));
			inventory.SellItemPrefab = Prefab("ItemSellPopup", ItemSellPopup);
			inventory.CrestSaleByBulkPrefab = Prefab("CrestSaleByBulkPopup", CrestSaleByBulkPopup);
		}

		// The sell popup: the item's icon, name, count and price, the count to sell with its minus,
		// plus and maximum buttons, the sell and close buttons.
		static void ItemSellPopup(GameObject go)
		{
			var popup = go.AddComponent<HHItemSellPopup>();
			Fill(popup);
			foreach (string name in new[] { "Minus", "Plus", "Maximum" })
				((UIButton)typeof(HHItemSellPopup).GetField("btn" + name).GetValue(popup)).onClick.Add(new EventDelegate(popup, "OnClicked_" + name));
			Button(go, "btnSell", "SELL", popup, "OnClicked_Sell");
			Button(go, "btnClose", "CLOSE", popup, "OnClicked_Close");
		}

		// The crests' sale by bulk: the stat, grade and enchant toggles (all crests chosen), the count
		// and price of the chosen, the sell and close buttons.
		static void CrestSaleByBulkPopup(GameObject go)
		{
			var popup = go.AddComponent<HHCrestSaleByBulkPopup>();
			Fill(popup);
			foreach (FieldInfo field in typeof(HHCrestSaleByBulkPopup).GetFields())
				if (field.Name.StartsWith("tgl_"))
				{
					var toggle = (UIToggle)field.GetValue(popup);
					Label<HHUILabel>(toggle.gameObject, "Label", field.Name.Substring(4));
					toggle.startsActive = field.Name != "tgl_ReinforceOff";
					toggle.onChange.Add(new EventDelegate(popup, "OnChangedToggle"));
				}
			popup.tgl_ReinforceOn.group = popup.tgl_ReinforceOff.group = 51;
			popup.lblSellCount.LocalizedTextKey = "CREST_SALE_BY_BULK_COUNT";
			popup.btnSell.onClick.Add(new EventDelegate(popup, "OnClickedSell"));
			popup.btnClosePopup.onClick.Add(new EventDelegate(popup, "OnClickedClosePopup"));
		}

		// The refinery: its tabs (reinforce, combine, form change; one group, reinforce first), the
		// panel of each, the crest list and the crest popup that shows what a panel made.
		static void RefineryScene(GameObject go)
		{
			go.GetComponent<HHRefineryScene>().CrestPopupPrefab = Prefab("CrestPopup", CrestPopup);
			GameObject tabs = Child(go, "MenuTap");
			foreach (string tab in new[] { "Reinforce", "Combine", "FormChange" })
			{
				UIToggle toggle = Toggle(tabs, "Tab" + tab);
				toggle.group = 60;
				toggle.startsActive = tab == "Reinforce";
			}
			RefineryReinforce(Child(go, "Reinforce"));
			RefineryCombine(Child(go, "Combine"));
			RefineryFormChange(Child(go, "FormChange"));
			RefineryList(Child(go, "List"));
		}

		// The reinforce panel: the target crest (a tap clears it) with its name, stats, level and
		// price, the slots of the crests to use up and the reinforce button.
		static void RefineryReinforce(GameObject go)
		{
			var reinforce = go.AddComponent<HHRefineryReinforce>();
			Fill(reinforce);
			Button(reinforce.texTargetCrest.gameObject, "btnTarget", "");
			GameObject slots = Child(go, "Ingredient");
			reinforce.IngredientObjs = new HHRefineryReinforce.IngredientObject[4];
			for (int i = 0; i < reinforce.IngredientObjs.Length; ++i)
			{
				GameObject slot = Child(slots, i.ToString());
				reinforce.IngredientObjs[i] = new HHRefineryReinforce.IngredientObject { Icon = slot.AddComponent<UITexture>(), Frame = Child(slot, "Frame").AddComponent<UISprite>() };
			}
			Button(go, "btnReinforce", "REINFORCE");
		}

		// The combine panel: two slots (icon, frame, name), the plus mark, the price and the combine button.
		static void RefineryCombine(GameObject go)
		{
			var combine = go.AddComponent<HHRefineryCombine>();
			Fill(combine);
			Label(combine.btnCombine.gameObject, "Label", "COMBINE");
			GameObject slots = Child(go, "Ingredient");
			combine.IngredientObjs = new HHRefineryCombine.IngredientObj[2];
			for (int i = 0; i < combine.IngredientObjs.Length; ++i)
			{
				GameObject slot = Child(slots, i.ToString());
				combine.IngredientObjs[i] = new HHRefineryCombine.IngredientObj { icon = slot.AddComponent<UITexture>(), frame = Child(slot, "Frame").AddComponent<UISprite>(), label = (HHUILabel)Label<HHUILabel>(slot, "lblName", "") };
			}
		}

		// The form change panel: the slot tabs (named by their number; a lock on those not open), the
		// crest and stone slots, the text, price, time and progress, and the button that starts,
		// cancels or receives the change.
		static void RefineryFormChange(GameObject go)
		{
			var change = go.AddComponent<HHRefineryFormChange>();
			Fill(change);
			change.taSlotTooltip.enabled = false;
			change.btnChangeForm.onClick.Add(new EventDelegate(change, "OnClicked_ChangeForm"));
			GameObject slots = Child(go, "Ingredient");
			change.ItemObjects = new HHRefineryFormChange.ItemObject[2];
			for (int i = 0; i < change.ItemObjects.Length; ++i)
			{
				GameObject slot = Child(slots, i.ToString());
				GameObject grade = Child(slot, "Grade");
				for (int j = 1; j <= 3; ++j) Child(grade, "Grade_" + j).AddComponent<UISprite>().spriteName = "GradeStar";
				change.ItemObjects[i] = new HHRefineryFormChange.ItemObject { Icon = slot.AddComponent<UITexture>(), Frame = Child(slot, "Frame").AddComponent<UISprite>(), GradeRoot = grade.transform };
			}
			GameObject tabs = Child(go, "SlotTap");
			change.SlotTaps = new HHRefineryFormChange.SlotTap[2];
			for (int i = 0; i < change.SlotTaps.Length; ++i)
			{
				UIToggle toggle = Toggle(tabs, (i + 1).ToString(), change, "OnChanged_SlotTap");
				toggle.group = 62;
				toggle.startsActive = i == 0;
				GameObject state = Child(toggle.gameObject, "State");
				change.SlotTaps[i] = new HHRefineryFormChange.SlotTap { TapToggle = toggle, LockIcon = Child(toggle.gameObject, "Lock"), StateIcon = state, sprStateIcon = state.AddComponent<UISprite>() };
			}
		}

		// The crest list: its tabs (owned, worn, form change stones), the sort buttons, the count and
		// the rows (icon with its frame, portrait, name, text, grade, and the choose, clear and sell
		// buttons) in a clipped panel.
		static void RefineryList(GameObject go)
		{
			var list = go.AddComponent<HHRefineryList>();
			GameObject tabs = Child(go, "ListTap");
			foreach (string tab in new[] { "Owned", "Equip", "EtcItem" })
			{
				UIToggle toggle = Toggle(tabs, "Tab" + tab);
				toggle.group = 61;
				toggle.startsActive = tab == "Owned";
			}
			Fill(list);
			Button(list.CrestSortRoot, "btnSortGrade", "GRADE");
			Button(list.CrestSortRoot, "btnSortStat", "STAT");
			GameObject panel = ScrollPanel(Child(Child(go, "CrestList"), "ScrollView"), "ScrollList_Crest");
			GameObject grid = Child(panel, "Grid");
			grid.AddComponent<UIWidget>();
			for (int i = 0; i < 5; ++i)
			{
				GameObject row = Child(grid, "Row" + i);
				row.AddComponent<UIWidget>().height = 100;
				Child(Child(row, "ItemIcon").AddComponent<UITexture>().gameObject, "Frame").AddComponent<UISprite>();
				Child(row, "Portrait").AddComponent<UITexture>();
				Label<HHUILabel>(row, "Name", "");
				Label<HHUILabel>(row, "Description", "");
				Child(row, "Rank").AddComponent<UISprite>();
				Button(row, "btnEquip", "CHOOSE");
				Button(row, "btnClear", "CLEAR");
				Button(row, "btnSell", "SELL");
			}
		}

		// The crest popup: the hammering and the crest's effects with their animations, then the
		// result (title, name, text, icon, frame, grade, level and its gauge) and the close button.
		static void CrestPopup(GameObject go)
		{
			var popup = go.AddComponent<HHCrestPopup>();
			popup.InfoRoot = Child(go, "InfoRoot");
			popup.lblTitle = (HHUILabel)Label<HHUILabel>(popup.InfoRoot, "lblTitle", "");
			popup.lblName = (HHUILabel)Label<HHUILabel>(popup.InfoRoot, "lblName", "");
			popup.lblDescription = (HHUILabel)Label<HHUILabel>(popup.InfoRoot, "lblDescription", "");
			popup.ReinforceRoot = Child(popup.InfoRoot, "Reinforce");
			popup.lblEnchantLv = (HHUILabel)Label<HHUILabel>(popup.ReinforceRoot, "lblEnchantLv", "");
			popup.lblExpValue = Label(popup.ReinforceRoot, "lblExpValue", "");
			popup.ExpGauge = Child(popup.ReinforceRoot, "ExpGauge").AddComponent<UIProgressBar>();
			Fill(popup);
			Skeleton(popup.sfxHammering, "Effect");
			Skeleton(popup.sfxCrestView, "Start", "Loop");
			popup.sfxHammering.gameObject.SetActive(false);
			popup.sfxCrestView.gameObject.SetActive(false);
			popup.particleEmitterRoot.SetActive(false);
			popup.ReinforceRoot.SetActive(false);
			popup.InfoRoot.SetActive(false);
			Button(go, "btnExit", "CLOSE", popup, "OnClicked_Exit");
		}

		// The header over the frontend's screens: the player's name, level, tickets, gold, crystal,
		// and their tooltips.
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
			Button(go, "btnBack", "BACK");
			wealth.texUserPortrait = Child(go, "UserPortrait").AddComponent<UITexture>();
			wealth.texUserPortrait.gameObject.AddComponent<BoxCollider>();
			wealth.texUserPortrait.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(wealth, "OnClicked_UserPortrait"));
			foreach (string charge in new[] { "btnSinglePlayTicket", "btnGoldCharge", "btnCrystalCharge", "btnMessageBox", "btnChating" })
				Button(go, charge, "");
			// The tooltips: an icon a wealth, whose tooltip shows while it is pressed.
			wealth.TooltipRoot = Child(go, "Tooltip");
			Label<HHUILabel>(wealth.TooltipRoot, "lblTooltip", "");
			foreach (string wealthName in new[] { "SinglePlayTicket", "ArenaPlayTicket", "Gold", "Crystal", "Friendship" })
			{
				GameObject icon = Child(Child(go, wealthName), "Icon");
				icon.AddComponent<BoxCollider>();
				icon.AddComponent<HHUIButtonPress>();
			}
			wealth.goShopPrefab = Prefab("PopupShop", PopupShop);
			wealth.UserPortraitPrefab = Prefab("UserPortraitPopup", UserPortraitPopup);
		}

		// The broadcast over the frontend's screens: the banner of one notice, the button to the list of
		// the last notices (which the header's chat button opens too), and that list (its scroll list's
		// lines, its close button, and the dim beside it, whose click closes it too).
		static void Broadcast(GameObject go)
		{
			var broadcast = go.AddComponent<HHBroadcast>();
			broadcast.AloneRoot = BroadcastLine(Child(go, "Alone")).gameObject;
			Button(go, "btnAll", "ALL");
			broadcast.AllRoot = Child(go, "All");
			Child(broadcast.AllRoot, "Dim").AddComponent<UIEventTrigger>();
			GameObject list = ScrollPanel(broadcast.AllRoot, "ScrollList");
			GameObject lines = Child(list, "Lines");
			lines.AddComponent<UIWidget>();
			for (int i = 0; i < 12; ++i)
				BroadcastLine(Child(lines, "Line" + i)).height = 40;
			Button(broadcast.AllRoot, "btnExit", "CLOSE");
		}

		// A notice's line: the player's name, the icon of its kind, its text and its background.
		static UIWidget BroadcastLine(GameObject line)
		{
			var widget = line.AddComponent<UIWidget>();
			Label(line, "lblHead", "");
			Child(line, "sprIcon").AddComponent<UISprite>();
			Label(line, "lblTail", "");
			Child(line, "Background").AddComponent<UISprite>();
			return widget;
		}

		// The popup shop that the header's charge buttons open (and the friends' mini shop): a tab a category (tickets, gold,
		// crystal; one group), the item slots (icon, name, price, currency icons, sold-out mark, buy)
		// and the close button.
		static void PopupShop(GameObject go)
		{
			var shop = go.AddComponent<HHPopupShop>();
			GameObject tabs = Child(go, "Tabs");
			var categories = new[] { ViewCategory.SCENARIO_PLAYTICKET, ViewCategory.GOLD, ViewCategory.CRYSTAL };
			shop.tapLists = new HHPopupShop.PopupShopTap[categories.Length];
			for (int i = 0; i < categories.Length; ++i)
			{
				UIToggle toggle = Toggle(tabs, "Tab" + categories[i]);
				toggle.group = 30;
				shop.tapLists[i] = new HHPopupShop.PopupShopTap { toggle = toggle, category = categories[i], lblName = (HHUILabel)Label<HHUILabel>(toggle.gameObject, "Label", "") };
				shop.tapLists[i].lblName.LocalizedTextKey = categories[i].ToString();
			}
			Label<HHUILabel>(go, "lblTitle", "");
			ShopItems(Child(go, "ItemList"), 4);
			Button(go, "btnExit", "CLOSE");
		}

		// The player's portrait popup: the portrait and border tabs (one group: TabPortrait, TabBorder), a grid of choices (a
		// cell a portrait: its picture and its Select mark; a click chooses it), OK and cancel.
		static void UserPortraitPopup(GameObject go)
		{
			var popup = go.AddComponent<HHUserPortraitPopup>();
			GameObject tabs = Child(go, "Tabs");
			foreach (UserPortraitType type in new[] { UserPortraitType.Portrait, UserPortraitType.PortraitBorder })
			{
				// The popup takes a tab whose name holds "Portrait" for the portraits, so the border tab is "TabBorder".
				UIToggle toggle = Toggle(tabs, type == UserPortraitType.Portrait ? "TabPortrait" : "TabBorder", popup, "OnChanged_Tap");
				toggle.group = 31;
				toggle.startsActive = type == UserPortraitType.Portrait;
			}
			GameObject list = ScrollPanel(go, "ScrollRoot");
			popup.ScrollRoot = list.transform;
			GameObject grid = Child(list, "Grid");
			grid.AddComponent<UIWidget>().height = 100;
			for (int i = 0; i < 5; ++i)
			{
				GameObject line = Child(grid, "Line" + i);
				for (int j = 0; j < 4; ++j)
				{
					UIButton cell = Button(line, "Cell" + j, "");
					Child(cell.gameObject, "Select");
					cell.gameObject.AddComponent<UITexture>();
					var click = new EventDelegate(popup, "OnClicked_Item");
					click.parameters[0].obj = cell.gameObject;
					cell.onClick.Add(click);
				}
			}
			Button(go, "btnOK", "OK", popup, "OnClicked_OK");
			Button(go, "btnCancel", "CANCEL", popup, "OnClicked_Cancel");
		}

		// The quick menu: the button that slides out the side menu, the curtain behind it, and five
		// icons (a sprite each, with its button and label) that open a screen or a popup.
		static void QuickMenu(GameObject go)
		{
			var menu = go.AddComponent<HHQuickMenu>();
			menu.btnOnQuickMenu = Button(go, "btnQuickMenu", "MENU");
			menu.btnOnQuickMenu.onClick.Add(new EventDelegate(menu, "onClicked_OnSideMenu"));
			Child(go, "Curtain").AddComponent<BoxCollider>().gameObject.AddComponent<UIButton>();
			GameObject side = Child(go, "SideMenu");
			side.AddComponent<UIWidget>();
			var icons = new UISprite[5];
			for (int i = 0; i < icons.Length; ++i)
			{
				icons[i] = Child(side, "QuickMenuIcon" + i).AddComponent<UISprite>();
				icons[i].gameObject.AddComponent<BoxCollider>();
				icons[i].gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(menu, "OnClicked_QuickMenu" + i));
				Label<HHUILabel>(icons[i].gameObject, "Label", "");
			}
			menu.QuickMenuIcon0 = icons[0];
			menu.QuickMenuIcon1 = icons[1];
			menu.QuickMenuIcon2 = icons[2];
			menu.QuickMenuIcon3 = icons[3];
			menu.QuickMenuIcon4 = icons[4];
			menu.NoticePopup = Prefab("NoticePopup", NoticePopup);
			menu.GameOptionPopup = Prefab("GameOptionPopup", OptionPopup);
			menu.AttendanceBook = Prefab("AttendanceBook", AttendanceBook);
		}

		// The attendance book: the receive button (its first button), the title, the count of days
		// left, the background whose tap closes it, and four weeks of seven days (Day1 .. Day7), each
		// with its check mark, reward icon and amount.
		static void AttendanceBook(GameObject go)
		{
			go.AddComponent<UIPanel>();
			go.AddComponent<HHAttendanceBook>();
			Button(go, "btnReceive", "RECEIVE");
			Label(go, "lblTitle", "");
			Label(Child(go, "AttendCount"), "ARLabel", "");
			Child(go, "Background").AddComponent<BoxCollider>().gameObject.AddComponent<UIEventTrigger>();
			for (int week = 0; week < 4; ++week)
			{
				GameObject days = Child(go, "Week" + week);
				days.AddComponent<UIWidget>();
				for (int day = 1; day <= 7; ++day)
				{
					GameObject slot = Child(days, "Day" + day);
					Child(slot, "Check").AddComponent<UISprite>();
					Child(slot, "Icon").AddComponent<UISprite>();
					Label(slot, "Description", "");
				}
			}
		}

		// The quick menu's icons: the popups in the lobby, the attendance book in the mission room, the
		// main screens elsewhere.
		static List<HHQuickMenu.QuickMenuIconInfo> QuickMenuIcons()
		{
			return new List<HHQuickMenu.QuickMenuIconInfo>
			{
				new HHQuickMenu.QuickMenuIconInfo { ExposeScene = GAMEHUD_SCENE.NONE, IconList = new List<HHQuickMenu.eQuickMenuIcon>
					{ HHQuickMenu.eQuickMenuIcon.Lobby, HHQuickMenu.eQuickMenuIcon.Worldmap, HHQuickMenu.eQuickMenuIcon.Inn, HHQuickMenu.eQuickMenuIcon.Shop, HHQuickMenu.eQuickMenuIcon.Setting } },
				new HHQuickMenu.QuickMenuIconInfo { ExposeScene = GAMEHUD_SCENE.LOBBY, IconList = new List<HHQuickMenu.eQuickMenuIcon>
					{ HHQuickMenu.eQuickMenuIcon.Notice, HHQuickMenu.eQuickMenuIcon.Event, HHQuickMenu.eQuickMenuIcon.Post, HHQuickMenu.eQuickMenuIcon.Mission, HHQuickMenu.eQuickMenuIcon.Setting } },
				new HHQuickMenu.QuickMenuIconInfo { ExposeScene = GAMEHUD_SCENE.MISSION_ROOM, IconList = new List<HHQuickMenu.eQuickMenuIcon>
					{ HHQuickMenu.eQuickMenuIcon.Lobby, HHQuickMenu.eQuickMenuIcon.Worldmap, HHQuickMenu.eQuickMenuIcon.Attendance, HHQuickMenu.eQuickMenuIcon.Post, HHQuickMenu.eQuickMenuIcon.Setting } },
			};
		}

		// The option popup: three tabs (settings, game info, language). A setting is a parent named
		// after it with an On and an Off toggle (one group), or with one toggle; the game info has
		// the version, the player, the account buttons (link to Facebook, logout, withdrawal), the help
		// (the fan page) and the service (a mail to the support); the
		// language tab a toggle a language, named with its number (English_10).
		static void OptionPopup(GameObject go)
		{
			var popup = go.AddComponent<HHOptionPopup>();
			GameObject tabs = Child(go, "Tabs");
			foreach (string tab in new[] { "GameSetting", "GameInfo", "Language" })
			{
				UIToggle toggle = Toggle(tabs, "Tab" + tab, popup, "onChangedTab");
				toggle.group = 1;
				toggle.startsActive = tab == "GameSetting";
				LocalizedLabel(toggle.gameObject, "Label", "OPTION_TAB_" + tab.ToUpperInvariant());
			}
			popup.GameSetting = Child(go, "GameSetting");
			int group = 2;
			foreach (string setting in new[] { "BGM", "SFX", "Bloom", "ManualSkillEffect" })
			{
				GameObject parent = Child(popup.GameSetting, setting);
				Toggle(parent, "On", popup, "onChanged" + setting).group = group;
				Toggle(parent, "Off", popup, "onChanged" + setting).group = group++;
			}
			Toggle(Child(popup.GameSetting, "SleepTimeout"), "Toggle", popup, "onChangedSleepTimeout");
			Toggle(Child(popup.GameSetting, "SinglePlayTicket"), "Toggle", popup, "onChangedAlert_SinglePlayTicket");
			Toggle(Child(popup.GameSetting, "RefreshShop"), "Toggle", popup, "onChangedAlert_RefreshShop");
			Toggle(Child(popup.GameSetting, "CrestFormChange"), "Toggle", popup, "onChangedAlert_CrestFormChange");
			popup.GameInfo = Child(go, "GameInfo");
			popup.lblVersion = (HHUILabel)Label<HHUILabel>(popup.GameInfo, "lblVersion", "");
			popup.lblUserInfo = (HHUILabel)Label<HHUILabel>(popup.GameInfo, "lblUserInfo", "");
			popup.btnLinkageAccount = Button(popup.GameInfo, "btnLinkageAccount", "LINK", popup, "onClickedLinkageAccount");
			popup.btnLogout = Button(popup.GameInfo, "btnLogout", "LOGOUT", popup, "onClickedLogout");
			popup.btnWithdrawal = Button(popup.GameInfo, "btnWithdrawal", "WITHDRAWAL", popup, "onClickedWithdrawal");
			Button(popup.GameInfo, "btnHelp", "HELP", popup, "onClickedHelp");
			Button(popup.GameInfo, "btnService", "SERVICE", popup, "onClickedService");
			popup.LanguageSetting = Child(go, "LanguageSetting");
			foreach (SystemLanguage language in new[] { SystemLanguage.English, SystemLanguage.Korean })
			{
				UIToggle toggle = Toggle(popup.LanguageSetting, language + "_" + (int)language, popup, "onChangedLanguage");
				toggle.group = 5;
				Label(toggle.gameObject, "Label", language == SystemLanguage.Korean ? "한국어" : language.ToString());
			}
			LocalizedLabel(Button(go, "btnExit", "", popup, "onClickedExit").gameObject, "Label", "CLOSE");
		}

		// --- prefabs that the game loads by name ---

		static void RegisterCommonPrefabs()
		{
			Resources.Register("FBLoadingIndicator", Prefab("FBLoadingIndicator", go => Label(go, "Label", "LOADING").gameObject.AddComponent<UISpriteAnimation>().transform.parent.gameObject.AddComponent<FBLoadingIndicator>()));
			Resources.Register("FBAppQuitPopup", Prefab("FBAppQuitPopup", AppQuitPopup));
			Resources.Register("FBEventPopup", Prefab("FBEventPopup", EventPopup));
			// The crest form that the crest popup copies for a chosen crest (its cells are made by its shape).
			Resources.Register(HHGameHUDHelper.CrestFormFilePath, Prefab("CrestForm", go => go.AddComponent<HHCrestFormObject>()));
			// What a scene holds and nothing in the game opens (spawn NAME): the coupon popup (its serial
			// input, confirm and exit), the ads example and the examples of the maker's popups.
			Resources.Register("CouponPopup", Prefab("CouponPopup", go =>
			{
				go.AddComponent<HHCouponPopup>();
				Child(go, "inputSerial").AddComponent<UIInput>();
				Button(go, "btnConfirm", "CONFIRM");
				Button(go, "btnExit", "EXIT");
			}));
			// The credits (nothing in the game opens them; the options' credit handler is empty): the
			// sample label that they copy for each line, and the exit button that a scene wires to OnExit.
			Resources.Register("CreditPopup", Prefab("CreditPopup", go =>
			{
				var credits = go.AddComponent<HHCreditPopup>();
				credits.Sample = Label(go, "Sample", "");
				Button(go, "btnExit", "EXIT", credits, "OnExit");
			}));
			// The web view's popup (its page area, and its bottom bar with the toggle and the OK button,
			// which its Init wires; nothing in the game calls Init: the HUD's OpenWebView has no caller).
			WebViewPopup = Prefab("HHCommonWebView", WebView);
			Resources.Register("HHCommonWebView", WebViewPopup);
			// The guild screen (no lobby button or HUD screen of its own): the join tab's tabs and its
			// make form (the emblem, the name, tag and description inputs, the name's and tag's check
			// buttons with their check marks, the make button) and the my-guild tab.
			Resources.Register("HHGuildScene", Prefab("HHGuildScene", go =>
			{
				var guild = go.AddComponent<HHGuildScene>();
				GameObject join = Child(go, "JoinTab");
				GameObject tab = Child(join, "Tab");
				UIToggle joinTab = Toggle(tab, "TabJoin");
				joinTab.group = 7;
				joinTab.startsActive = true;
				Toggle(tab, "TabMake").group = 7;
				Child(join, "Join");
				GameObject make = Child(join, "Make");
				GameObject emblem = Button(make, "btnEmblem", "").gameObject;
				Child(emblem, "Border").AddComponent<UISprite>();
				Child(emblem, "Icon").AddComponent<UISprite>();
				foreach (string input in new[] { "InputName", "InputTag", "InputDescription" })
				{
					var field = Child(make, input).AddComponent<UIInput>();
					field.label = Label(field.gameObject, "Label", "");
					if (input != "InputDescription")
						Child(Button(field.gameObject, "btnCheck", "CHECK").gameObject, "Icon").AddComponent<UISprite>();
				}
				Button(make, "btnMakeGuild", "MAKE", guild, "OnClicked_MakeGuild");
				Child(go, "MyGuildTab");
			}));
			Resources.Register("UnityAdsExample", Prefab("UnityAdsExample", go => go.AddComponent<UnityAdsExample>()));
			Resources.Register("Example_FBAppQuitPopup", Prefab("Example_FBAppQuitPopup", go => go.AddComponent<Example_FBAppQuitPopup>()));
			Resources.Register("Example_FBEventPopup", Prefab("Example_FBEventPopup", go => go.AddComponent<Example_FBEventPopup>()));
			Resources.Register("Example_FBLoadingIndicator", Prefab("Example_FBLoadingIndicator", go => go.AddComponent<Example_FBLoadingIndicator>()));
		}

		// The web view's popup: the page's area (its collider's height is the page's) and the bottom bar.
		static GameObject WebViewPopup;

		static void WebView(GameObject go)
		{
			go.AddComponent<UIPanel>();
			go.AddComponent<HHCommonWebView>();
			Child(go, "WebViewArea").AddComponent<BoxCollider>().size = new Vector3(1280f, 620f, 0f);
			GameObject bottom = Child(go, "Bottom");
			bottom.transform.localPosition = new Vector3(0f, -310f, 0f);
			Label(Toggle(bottom, "DoNotShowAgain").gameObject, "Label", "DO NOT SHOW AGAIN");
			Button(bottom, "btnOK", "OK");
		}

		// The quit popup, a panel over every screen: its message, the quit button and the close button
		// (under a parent of its own, which the popup hides when it may not be closed).
		static void AppQuitPopup(GameObject go)
		{
			go.AddComponent<UIPanel>().depth = 10;
			var popup = go.AddComponent<FBAppQuitPopup>();
			popup.DynamicFont = new Font();
			popup.textAppQuitMsg = Label(go, "lblAppQuitMsg", "");
			popup.btnAppQuit = Button(go, "btnAppQuit", "QUIT");
			popup.btnAppQuit.onClick.Add(new EventDelegate(popup, "OnClicked_AppQuit"));
			popup.btnClosePopup = Button(Child(go, "Close"), "btnClosePopup", "CLOSE");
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

		/// <summary>
		/// A screen's own fields that a scene sets, filled plainly: an object, or a widget of the
		/// field's class, under the field's name (a button with its collider); a prefab field gets an
		/// empty prefab; lists, arrays and serializable classes are empty, strings blank (as Unity
		/// leaves a serialized field that the scene did not fill); a part of the HUD is filled alike.
		/// </summary>
		static void Fill(MonoBehaviour screen)
		{
			Fill(screen, screen.GetType());
		}

		// The fields that the class declares (a base class of the screen's own).
		static void Fill(MonoBehaviour screen, Type declaring)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (FieldInfo field in declaring.GetFields(flags))
			{
				if ((!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) || field.IsNotSerialized || field.GetValue(screen) != null) continue;
				Type type = field.FieldType;
				if (type.IsArray)
					field.SetValue(screen, Array.CreateInstance(type.GetElementType(), 0));
				else if (type == typeof(string))
					field.SetValue(screen, "");
				else if ((type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) || (type.IsSerializable && type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null))
					field.SetValue(screen, Activator.CreateInstance(type));
				else if (type == typeof(GameObject) && (field.Name.Contains("Prefab") || field.Name.Contains("Popup")))
					field.SetValue(screen, Prefab(field.Name, go => { }));
				else if ((type == typeof(GameObject) || type == typeof(Transform)) && field.Name.Contains("ScrollRoot"))
					field.SetValue(screen, type == typeof(Transform) ? (object)ScrollList(screen.gameObject, field.Name).transform : ScrollList(screen.gameObject, field.Name));
				else if (type == typeof(GameObject))
					field.SetValue(screen, Child(screen.gameObject, field.Name));
				else if (type == typeof(Transform))
					field.SetValue(screen, Child(screen.gameObject, field.Name).transform);
				else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				{
					GameObject go = Child(screen.gameObject, field.Name);
					if (type == typeof(UIButton) || type == typeof(UIToggle)) go.AddComponent<BoxCollider>();
					Component part = go.AddComponent(type);
					field.SetValue(screen, part);
					if (part is HHHUDBase) Fill((MonoBehaviour)part);
				}
			}
		}

		/// <summary>
		/// A scroll list as the screens page through it: a clipped panel whose first child (a widget
		/// as high as a line) holds the lines, each of cells that show a character, an item, a rank or
		/// a message (portrait or icon, texts, grade, count, progress, buttons, marks).
		/// </summary>
		static GameObject ScrollList(GameObject parent, string name)
		{
			GameObject root = ScrollPanel(parent, name);
			GameObject grid = Child(root, "Grid");
			grid.AddComponent<UIWidget>().height = 100;
			for (int i = 0; i < 5; ++i)
			{
				GameObject line = Child(grid, "Line" + i);
				for (int j = 0; j < 4; ++j)
				{
					GameObject cell = Child(line, "Cell" + j);
					cell.AddComponent<UISprite>();
					cell.AddComponent<BoxCollider>();
					cell.AddComponent<UIButton>();
					Child(cell, "Portrait").AddComponent<UITexture>();
					Child(cell, "texIcon").AddComponent<UITexture>();
					Child(cell, "Attribute").AddComponent<UISprite>();
					Child(cell, "Class").AddComponent<UISprite>();
					Child(cell, "Rank").AddComponent<UISprite>();
					foreach (string text in new[] { "Name", "Description", "RetainPeriod", "Ranking", "UserInfo", "lblBattlePower", "ArenaScore" })
						Label<HHUILabel>(cell, text, "");
					Label(cell, "Level", "");
					Label(cell, "lblCount", "");
					Child(cell, "RankRoot");
					Child(cell, "Squad");
					Child(cell, "Select");
					Child(cell, "System");
					Button(cell, "btnPickup", "PICK UP");
					Button(cell, "btnDelete", "DELETE");
					var progress = Child(cell, "Progress").AddComponent<UIProgressBar>();
					progress.foregroundWidget = Child(progress.gameObject, "Foreground").AddComponent<UISprite>();
					Label(progress.gameObject, "lblProgress", "");
				}
			}
			return root;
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

		// A clipped panel (600 by 400) that scrolls, named name under parent.
		static GameObject ScrollPanel(GameObject parent, string name)
		{
			GameObject panel = Child(parent, name);
			panel.AddComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 600f, 400f);
			panel.AddComponent<UIScrollView>();
			return panel;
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

		// A label that shows the localized text of the key.
		static HHUILabel LocalizedLabel(GameObject parent, string name, string key)
		{
			var label = (HHUILabel)Label<HHUILabel>(parent, name, "");
			label.LocalizedTextKey = key;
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

		// A button whose click calls the method of the target.
		static UIButton Button(GameObject parent, string name, string text, MonoBehaviour target, string method)
		{
			UIButton button = Button(parent, name, text);
			button.onClick.Add(new EventDelegate(target, method));
			return button;
		}

		// A toggle whose change calls the method of the target with the toggle.
		static UIToggle Toggle(GameObject parent, string name, MonoBehaviour target, string method)
		{
			return OnChange(Toggle(parent, name), target, method);
		}

		// The toggle's change calls the method of the target with the toggle.
		static UIToggle OnChange(UIToggle toggle, MonoBehaviour target, string method)
		{
			var change = new EventDelegate(target, method);
			change.parameters[0].obj = toggle;
			toggle.onChange.Add(change);
			return toggle;
		}
	}

	/// <summary>Prints "NAME under PARENT" when a copy of its prefab, placed in the HUD, is gone.</summary>
	public class Shown : MonoBehaviour
	{
		void OnDestroy() { if (transform.parent != null) System.Console.WriteLine(name + " under " + transform.parent.name); }
	}
}
