/*
 * Runs the HUD's sliding side quick menu, which shows up to five icon slots chosen for the current
 * scene and sends each click either to a scene change or to a popup. Start finds the curtain and
 * side-menu objects, works out the open and closed positions, caches each slot's button and label,
 * then fills the slots. Update refills them whenever the controller's current scene changes.
 * Opening and closing go through isActive, which plays the tween and disables the toggle button
 * until onFinished_SideMenuTween is called, while isQuickActive snaps to a position without
 * animation.
 */
using UnityEngine;
using System.Collections.Generic;

using Telnolor.Core;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;

using Telnolor.UnityCommon;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHQuickMenu : HHFrontendBase
	{
		/// <summary>
		/// Each member's StringValue is the sprite name that ResetQuickMove gives its slot, and the
		/// member's own name forms the label's localization key.
		/// </summary>
		public enum eQuickMenuIcon { [StringValue("QuickIcon_Notice")]Notice, [StringValue("QuickIcon_Event")]Event, [StringValue("QuickIcon_Attendance")]Attendance, [StringValue("QuickIcon_Setting")]Setting,
									 [StringValue("QuickIcon_Lobby")]Lobby, [StringValue("QuickIcon_Worldmap")]Worldmap, [StringValue("QuickIcon_Adventure")]Adventure, [StringValue("QuickIcon_Inn")]Inn,
									 [StringValue("QuickIcon_Inventory")]Inventory, [StringValue("QuickIcon_Shop")]Shop, [StringValue("QuickIcon_Refinery")]Refinery, [StringValue("QuickIcon_Friends")]Friends,
									 [StringValue("QuickIcon_Post")]Post, [StringValue("QuickIcon_Mission")]Mission, [StringValue("QuickIcon_Mine")]Mine }
		
		/// <summary>
		/// Links a scene to the icons its quick menu shows; ResetQuickMove uses the list at index 0
		/// as the default for scenes without their own entry.
		/// </summary>
		[System.Serializable]
		public class QuickMenuIconInfo
		{
			public GAMEHUD_SCENE ExposeScene;
			public List<eQuickMenuIcon> IconList;
		}

		/// <summary>
		/// Compared against the controller's scene every frame so the slots are rebuilt only when
		/// the scene actually changes.
		/// </summary>
		private GAMEHUD_SCENE				CurScene;
		/// <summary>
		/// Item i fills slot i; it stays null while the controller has no icon lists.
		/// </summary>
		private List<eQuickMenuIcon>		CurIconList;

	//-------------------------------------------------------

		public bool							onQuickMenu = false;
		private Transform					QuickMenu = null;

		/// <summary>
		/// The closed position is the side menu's placement in the scene, and the open position is
		/// computed in InitQuickMenu.
		/// </summary>
		private Vector3						ActiveLocation = Vector3.zero;
		private Vector3						DeactiveLocation = Vector3.zero;

		private TweenPosition				tpQuickMenu = null;

		/// <summary>
		/// The toggle button; isBtnEnabled reads and writes its isEnabled.
		/// </summary>
		public UIButton						btnOnQuickMenu = null;

	//-------------------------------------------------------

		public UISprite						QuickMenuIcon0;
		public UISprite						QuickMenuIcon1;
		public UISprite						QuickMenuIcon2;
		public UISprite						QuickMenuIcon3;
		public UISprite						QuickMenuIcon4;

		private UIButton					btn_0 = null;
		private UIButton					btn_1 = null;
		private UIButton					btn_2 = null;
		private UIButton					btn_3 = null;
		private UIButton					btn_4 = null;

		private HHUILabel					label_0 = null;
		private HHUILabel					label_1 = null;
		private HHUILabel					label_2 = null;
		private HHUILabel					label_3 = null;
		private HHUILabel					label_4 = null;

	//-------------------------------------------------------

		public GameObject					NoticePopup = null;
		public GameObject					GameOptionPopup = null;
		public GameObject					AttendanceBook = null;

		private GameObject					Curtain;

	//-------------------------------------------------------

		private void Start()
		{
			InitQuickMenu();
			CurScene = HudCtrl.CUR_SCENE;
			ResetQuickMove();
		}

		private void Update()
		{
			if(HudCtrl!=null && CurScene != HudCtrl.CUR_SCENE)
			{
				CurScene = HudCtrl.CUR_SCENE;
				ResetQuickMove();
			}
		}

		protected void InitQuickMenu()
		{
			// The curtain is hidden at start and is shown whenever the menu is open; clicking it
			// calls onClicked_OnSideMenu, which toggles the menu.
			Transform tmpObj = NxActorBase.FindObjectByNameBFS(transform, "Curtain");
			if(tmpObj != null)
			{
				Curtain = tmpObj.gameObject;
				UIButton tmpBtn = tmpObj.GetComponent<UIButton>();
				if(tmpBtn!=null)
				{
					HHExtension.AddDelegateExt(tmpBtn.onClick, onClicked_OnSideMenu);
				}

				Curtain.SetActive(false);
			}


			tmpObj = NxActorBase.FindObjectByNameBFS(transform, "SideMenu");
			if(tmpObj!=null)
			{
				UIWidget widget = tmpObj.GetComponent<UIWidget>();

				QuickMenu = tmpObj;
				DeactiveLocation = QuickMenu.localPosition;

				UIPanel panel = QuickMenu.parent.GetComponent<UIPanel>();

				if(panel==null)
				{
					// Without a UIPanel on the parent, the open position is a fixed 82 units up.
					ActiveLocation = Vector3.up * 82.0f;
				}
				else
				{
					// Half the gap between clip height and widget height, e.g. a 640 clip and a
					// 200 widget give (640 - 200) * 0.5 = 220 units up.
					ActiveLocation = Vector3.up * ((panel.baseClipRegion.w - widget.height) * 0.5f);
				}

				tpQuickMenu = QuickMenu.GetComponent<TweenPosition>();
				if(tpQuickMenu != null)
				{
					// The tween runs from closed to open, so PlayForward opens the menu and
					// PlayReverse closes it.
					tpQuickMenu.to = ActiveLocation;
					tpQuickMenu.from = DeactiveLocation;
				}
			}

			// A missing slot sprite leaves both its button and its label null, and ResetQuickMove
			// skips that slot's button and label updates.
			btn_0 = (QuickMenuIcon0!=null)?QuickMenuIcon0.GetComponent<UIButton>():null; label_0 = (QuickMenuIcon0!=null)?QuickMenuIcon0.GetComponentInChildren<HHUILabel>():null;
			btn_1 = (QuickMenuIcon1!=null)?QuickMenuIcon1.GetComponent<UIButton>():null; label_1 = (QuickMenuIcon1!=null)?QuickMenuIcon1.GetComponentInChildren<HHUILabel>():null;
			btn_2 = (QuickMenuIcon2!=null)?QuickMenuIcon2.GetComponent<UIButton>():null; label_2 = (QuickMenuIcon2!=null)?QuickMenuIcon2.GetComponentInChildren<HHUILabel>():null;
			btn_3 = (QuickMenuIcon3!=null)?QuickMenuIcon3.GetComponent<UIButton>():null; label_3 = (QuickMenuIcon3!=null)?QuickMenuIcon3.GetComponentInChildren<HHUILabel>():null;
			btn_4 = (QuickMenuIcon4!=null)?QuickMenuIcon4.GetComponent<UIButton>():null; label_4 = (QuickMenuIcon4!=null)?QuickMenuIcon4.GetComponentInChildren<HHUILabel>():null;
		}

		protected void ResetQuickMove()
		{
			// Snaps the menu to the default open state in onQuickMenu without animation and
			// re-enables the toggle, so a scene change cancels any tween still running.
			isQuickActive = onQuickMenu;
			isBtnEnabled = true;

			HHFrontendController fController = HudCtrl as HHFrontendController;
			if(fController==null) return;

			// Entry 0 is the default, and the search starts at index 1, so the first later entry
			// whose scene matches wins.
			CurIconList = (fController.QuickMenuIconInfos!=null&&fController.QuickMenuIconInfos.Count>0)?fController.QuickMenuIconInfos[0].IconList:null;
			for(int i=1, oCnt=(fController.QuickMenuIconInfos!=null)?fController.QuickMenuIconInfos.Count:0;i<oCnt;i++)
			{
				if(fController.QuickMenuIconInfos[i].ExposeScene == CurScene)
				{
					CurIconList = fController.QuickMenuIconInfos[i].IconList;
					break;
				}
			}

			// With no icon list the slots keep whatever they showed before.
			if(CurIconList==null) return;
			
			for(int i=0;i<5;i++)
			{
				UISprite curIcon = null;
				UIButton curBtn = null;
				HHUILabel curLabel = null;

				if(i==0)
				{
					curIcon = QuickMenuIcon0;
					curBtn = btn_0;
					curLabel = label_0;
				}
				else if(i==1)
				{
					curIcon = QuickMenuIcon1;
					curBtn = btn_1;
					curLabel = label_1;
				}
				else if(i==2)
				{
					curIcon = QuickMenuIcon2;
					curBtn = btn_2;
					curLabel = label_2;
				}
				else if(i==3)
				{
					curIcon = QuickMenuIcon3;
					curBtn = btn_3;
					curLabel = label_3;
				}
				else if(i==4)
				{
					curIcon = QuickMenuIcon4;
					curBtn = btn_4;
					curLabel = label_4;
				}
				
				// Slots past the list's end are hidden, e.g. a three-icon list hides slots 3 and
				// 4.
				if(CurIconList.Count<=i)
				{
					if(curIcon != null)
					{
						curIcon.gameObject.SetActive(false);
					}
					
					continue;
				}
				
				if(curIcon!=null)
				{
					curIcon.gameObject.SetActive(true);
					curIcon.spriteName = CurIconList[i].ToStringValue();

					curIcon.MakePixelPerfect();
				}
				
				if(curBtn!=null)
				{
					// The icon leading to the scene already shown gets a disabled button; when
					// CurScene is NONE, every icon that maps to NONE is disabled too.
					if(CurScene == GetQuickMenuScene(CurIconList[i]))
					{
						curBtn.enabled = false;
					}
					else
					{
						curBtn.enabled = true;
					}
				}
				
				if(curLabel!=null)
				{
					// The key is built from the enum name, e.g. Inventory gives
					// QUICK_MENU_Inventory.
					curLabel.SetLocalizedText(string.Format("QUICK_MENU_{0}", CurIconList[i].ToString()));
				}
			}
		}

		/// <summary>
		/// Reads open only once the menu sits exactly at the open position, so it reads false
		/// midway through a tween. Setting it animates when a tween exists, and disables the toggle
		/// until the tween finishes; otherwise it snaps. The curtain changes at once either way.
		/// </summary>
		private bool isActive
		{ 
			get
			{
				return (QuickMenu != null) && QuickMenu.localPosition == ActiveLocation ? true : false; 
			}

			set
			{
				if(QuickMenu == null) 
					return;
				
				if(tpQuickMenu != null)
				{
					if(value) tpQuickMenu.PlayForward();
					else tpQuickMenu.PlayReverse();

					isBtnEnabled = false;
				}
				else
				{
					isQuickActive = value;
				}

				onCurtain = value;
			}
		}

		/// <summary>
		/// Setting this snaps the position and sets tweenFactor to match, so a later PlayForward or
		/// PlayReverse starts from the right end.
		/// </summary>
		private bool isQuickActive
		{ 
			get
			{
				return isActive;
			}

			set
			{
				if(QuickMenu == null) 
					return;

				QuickMenu.localPosition = value ? ActiveLocation : DeactiveLocation;
				if(tpQuickMenu != null)
				{
					tpQuickMenu.tweenFactor = value ? 1 : 0;
				}

				onCurtain = value;
			}
		}

		/// <summary>
		/// Re-enables the toggle that the isActive setter disabled when the animation started.
		/// </summary>
		public void onFinished_SideMenuTween()
		{
			isBtnEnabled = true;
		}

		/// <summary>
		/// While a tween is running, isActive reads false, so a toggle at that moment plays the
		/// menu forward to open.
		/// </summary>
		public void onClicked_OnSideMenu()
		{
			isActive = !isActive;
		}

		/// <summary>
		/// A result of NONE tells OnClicked_QuickMenu to open a popup instead; Notice, Event,
		/// Attendance, Setting and Mine all map to it.
		/// </summary>
		public GAMEHUD_SCENE GetQuickMenuScene(eQuickMenuIcon icon)
		{
			switch(icon)
			{
			case eQuickMenuIcon.Lobby: 			return GAMEHUD_SCENE.LOBBY;
			case eQuickMenuIcon.Worldmap:		return GAMEHUD_SCENE.WORLD_MAP;
			case eQuickMenuIcon.Adventure:		return GAMEHUD_SCENE.ADVENTURE;
			case eQuickMenuIcon.Inn:			return GAMEHUD_SCENE.SQUAD_MANAGEMENT;
			case eQuickMenuIcon.Inventory:		return GAMEHUD_SCENE.INVENTORY;
			case eQuickMenuIcon.Shop:			return GAMEHUD_SCENE.SHOP;
			case eQuickMenuIcon.Refinery:		return GAMEHUD_SCENE.REFINERY;
			case eQuickMenuIcon.Friends:		return GAMEHUD_SCENE.FRIEND_MANAGEMENT;	
			case eQuickMenuIcon.Post:			return GAMEHUD_SCENE.MESSAGE_BOX;
			case eQuickMenuIcon.Mission:		return GAMEHUD_SCENE.MISSION_ROOM;
			case eQuickMenuIcon.Mine:			return GAMEHUD_SCENE.NONE;
			}

			return GAMEHUD_SCENE.NONE;
		}

		/// <summary>
		/// Reads false when no toggle button is assigned, and writes are then ignored.
		/// </summary>
		private bool isBtnEnabled
		{
			get
			{
				return (btnOnQuickMenu != null) ? btnOnQuickMenu.isEnabled : false;
			}
			
			set
			{
				if(btnOnQuickMenu != null)
				{
					btnOnQuickMenu.isEnabled = value;
				}
			}
		}

		/// <summary>
		/// Each slot handler ignores clicks on slots past the end of the current icon list.
		/// </summary>
		public void OnClicked_QuickMenu0()
		{
			if(CurIconList!=null && CurIconList.Count>0)
				OnClicked_QuickMenu(CurIconList[0]);
		}

		public void OnClicked_QuickMenu1()
		{
			if(CurIconList!=null && CurIconList.Count>1)
				OnClicked_QuickMenu(CurIconList[1]);
		}

		public void OnClicked_QuickMenu2()
		{
			if(CurIconList!=null && CurIconList.Count>2)
				OnClicked_QuickMenu(CurIconList[2]);
		}

		public void OnClicked_QuickMenu3()
		{
			if(CurIconList!=null && CurIconList.Count>3)
				OnClicked_QuickMenu(CurIconList[3]);
		}

		public void OnClicked_QuickMenu4()
		{
			if(CurIconList!=null && CurIconList.Count>4)
				OnClicked_QuickMenu(CurIconList[4]);
		}

		/// <summary>
		/// Clicks are ignored while a purchase is in progress. The selected soul stone id is
		/// cleared for any target other than squad management, including popups. Mine maps to NONE
		/// and has no popup case, so it changes nothing else.
		/// </summary>
		public void OnClicked_QuickMenu(eQuickMenuIcon ClickedMenu)
		{
			if(HHPurchaseManager.isPurchasing)
				return;

			GAMEHUD_SCENE tmpScene = GetQuickMenuScene(ClickedMenu);
			if(tmpScene!=GAMEHUD_SCENE.SQUAD_MANAGEMENT)
			{
				HHSquadManagementScene.SoulStonePopup_SelectCID = 0;
			}

			if(tmpScene!=GAMEHUD_SCENE.NONE)
			{
				HudCtrl.sceneChangeSideMenu(tmpScene);
			}
			else
			{
				switch(ClickedMenu)
				{
				case eQuickMenuIcon.Notice:		OpenNoticePopup(); 	break;
				case eQuickMenuIcon.Event:		OpenEventPopup(); 	break;
				case eQuickMenuIcon.Attendance:	OpenAttendanceBookPopup();	break;
				case eQuickMenuIcon.Setting:	OpenOptionPopup();	break;
				}
			}
		}

		/// <summary>
		/// Reads HHNoticePopup.instance right after adding the prefab under the popup root and
		/// marks that instance as a forced view.
		/// </summary>
		protected void OpenNoticePopup()
		{
			if(HHPurchaseManager.isPurchasing)
				return;

			if(NoticePopup == null) return;

			NGUITools.AddChild(HudCtrl.popupRoot, NoticePopup);
			
			HHNoticePopup noticePopup = null;
			
			noticePopup = HHNoticePopup.instance;
			noticePopup.isForcedView = true;
		}

		protected void OpenOptionPopup()
		{
			if(HHPurchaseManager.isPurchasing)
				return;

			if(GameOptionPopup==null) return;
			
			NGUITools.AddChild(HudCtrl.popupRoot, GameOptionPopup);
		}

		protected void OpenAttendanceBookPopup()
		{
			if(HHPurchaseManager.isPurchasing)
				return;

			if(AttendanceBook==null) return;

			NGUITools.AddChild(HudCtrl.popupRoot, AttendanceBook);
		}

		/// <summary>
		/// Loaded from Resources and created without a parent, unlike the other popups, which go
		/// under the popup root. The two localized strings are stored in static fields on
		/// FBEventPopup after it is created.
		/// </summary>
		protected void OpenEventPopup()
		{
			if(HHPurchaseManager.isPurchasing)
				return;

			GameObject objPrefabEventPopup = Resources.Load("FBEventPopup") as GameObject;
			if(objPrefabEventPopup == null)
				return;

			GameObject objPopup = GameObject.Instantiate(objPrefabEventPopup) as GameObject;
			FBEventPopup eventPopup = objPopup.GetComponent<FBEventPopup>();
			if (eventPopup != null)
				eventPopup.isForcedView = true;

			HHLocalizedTextArchetype archetype;
			archetype = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("NOTICE_TODAY_NO_VIEW");
			if(archetype != null)
				FBEventPopup.LocalText_DoNotShowToday = archetype.TextValue;
			archetype = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("CLOSE");
			if(archetype != null)
				FBEventPopup.LocalText_Close = archetype.TextValue;
		}

		/// <summary>
		/// Mirrors the curtain's own active state and reads false when there is no curtain.
		/// </summary>
		private bool onCurtain
		{ 
			get
			{
				return (Curtain!=null) && Curtain.activeSelf ? true : false; 
			}
			
			set
			{
				if(Curtain!=null)
					Curtain.SetActive(value);
			}
		}
	}
}
