/*
 * Drives a popup where the player arranges crests on an injected crest frame for one owned
 * character. The player previews owned crests on the frame, saves a placement, sells crests and
 * unequips them, and each server call's response is routed back through
 * HttpClient.ResponseDelegate. Init must run once after the popup is created: it re-parents the
 * frame, hooks its slot clicks, reads the character and owned-crest list from NetworkPlayer, then
 * builds the stat panel, sort buttons and a pooled scroll list that Update refills as the view
 * scrolls. Handlers share two selections, SelectOwned* for an unsaved preview taken from the list
 * and SelectEquip* for a crest already on the frame, plus EquipCrestSlotIdx. Successful responses
 * update NetworkPlayer, and OnDestroy writes the character and list back once more.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

using Telnolor.Core;
using Telnolor.Helper;   //StringBuilderExtensions
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.AssetBundleHelper;

using Newtonsoft.Json;

using static CYRATIA.Unity.Client.HHProtocol;

using VoidDelegateVoid = Telnolor.HiddenHeart.GameHUD.HHHUDBase.VoidDelegateVoid;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// Child objects of the popup are found by name or name substring (Crest, ItemInfo, CharInfo,
	/// ScrollList, btnExit, lblCount and others), so renaming them in the prefab switches the
	/// matching feature off or breaks it.
	/// </summary>
	public class HHEquipCrestPopup : HHPopupBase
	{
		//외부 주입
		private OwnedCharInfo OwnedCharInfo = null;
		/// <summary>
		/// Character archetype looked up by the owned character's CID; it supplies the class label
		/// text and the MSTAT value that picks the default stat sort.
		/// </summary>
		private HHCharacterInfoArchetype CharInfo = null;
		private HHCrestFrameObject CrestFrameObject = null;
		private VoidDelegateVoid CallToDestroyFunc;
		
		//처리 또는 참조
		private Transform CrestRoot;
		/// <summary>
		/// Crest chosen from the owned list for preview on the frame; the sell flow also uses it as
		/// the owned crest to sell.
		/// </summary>
		private HHCrestItemInfo SelectOwnedItemInfo = null;
		/// <summary>
		/// Instance of the form prefab placed under CrestRoot as the preview; it is destroyed when
		/// the preview is cleared or replaced.
		/// </summary>
		private HHCrestFormObject SelectOwnedFormObject = null;
		/// <summary>
		/// Crest already on the frame, chosen by clicking one of its slots in OnClickedCrest.
		/// </summary>
		private HHCrestItemInfo SelectEquipItemInfo = null;
		private HHCrestFormObject SelectEquipFormObject = null;
		/// <summary>
		/// Loads the crest form prefab in InitCrestItemList; OnClickedEquip returns without doing
		/// anything while that asset is not available.
		/// </summary>
		private NxAssetLoader AssetLoader = null;
		private HHGameHUDHelper HudHelper = null;	//공통함수 - 초상화 세팅(텍스쳐) 및 상태 효과 계산
		/// <summary>
		/// Replaced by the NetworkPlayer list in InitCrestItemList and sorted in place by
		/// CrestSortTypeChange, so row indexes follow the current sort order.
		/// </summary>
		private List<HHCrestItemInfo> OwnedCrestItemInfoList = new List<HHCrestItemInfo>();		//보유중인 크레스트 데이터 (젬 포함)
		
		/// <summary>
		/// While above zero, RefreshEquipItemInfo does nothing; Update counts it down, so slot
		/// clicks in the first 0.3 seconds do not show the info panel.
		/// </summary>
		private float PopupInitDelay = 0.3f;

		//스탯 표시 색상
		private Color StatTextDefalutColor = Color.white;
		/// <summary>
		/// RefreshStat uses this colour for an after-stat above the current value and
		/// StatDownTextColor for one below it.
		/// </summary>
		public Color StatUpTextColor = Color.green;
		public Color StatDownTextColor = Color.red;
		public Color CrestDescriptionTextColor = Color.black;
		
		// 가운데 정보
		private HHUILabel lblCount = null;						// 보유재화
		// 추가 정보
		private GameObject goEquipItemInfoRoot = null;
		private HHUILabel lblEquipItemName = null;
		private HHUILabel lblEquipItemDescription = null;
		/// <summary>
		/// When present, the info panel is faded in and out with this tween instead of being
		/// activated and deactivated.
		/// </summary>
		private TweenAlpha taEquipItemInfo;

		// 우측 정보 (캐릭터 정보)
		private UILabel lblBeforeHP;							// 장착 전 스탯 체력
		/// <summary>
		/// Before labels always show the character's current stats, while the After labels below
		/// show the preview result.
		/// </summary>
		private UILabel lblBeforeATK;							// 장착 전 스탯 공격력
		private UILabel lblBeforePDEF;							// 장착 전 스탯 물리방어력
		private UILabel lblBeforeMDEF;							// 장착 전 스탯 마법방어력

		private UILabel lblAfterHP;								// 장착 후 스탯 체력
		private UILabel lblAfterATK;							// 장착 후 스탯 공격력
		private UILabel lblAfterPDEF;							// 장착 후 스탯 물리방어력
		private UILabel lblAfterMDEF;							// 장착 후 스탯 마법방어력

		/// <summary>
		/// ButtonEnabled switches between this root (sell or withdraw an equipped crest) and
		/// EquipBtnRoot (save or withdraw a preview).
		/// </summary>
		private GameObject MgrBtnRoot;			//관리자 버튼 루트
		private UIButton MgrSellBtn;			//판매 버튼
		private UIButton MgrWithdrawBtn;		//장착해제 버튼
		private GameObject EquipBtnRoot;		//장착 버튼 루트
		
		//Scroll 정보
		private float ScrollItemGap = 0.0f;
		/// <summary>
		/// One pooled row of the scroll list; a fixed set of these is reused for whichever list
		/// indexes are visible.
		/// </summary>
		public class ItemObject
		{
			public GameObject root;
			public UITexture icon;
			public UISprite iconFrame;
			public HHUILabel ItemName;
			public HHUILabel description;
			public Transform gradeRoot;
			public UIButton btnEquip;
			public UIButton btnSell;
			public UIButton btnClear;
			public Transform trGradeRoot;			//등급
			
			/// <summary>
			/// Index into OwnedCrestItemInfoList that the row shows; it is set back to 0 when the
			/// row returns to the pool.
			/// </summary>
			public int index = 0;		//현재 리스트 index
			
			/// <summary>
			/// Rows are placed at negative y, index times ScrollItemGap, and visibility is tested
			/// on this value; a null root reads as zero and ignores writes.
			/// </summary>
			public Vector3 Location
			{
				get
				{
					if( null == root )
						return Vector3.zero;
					return root.transform.localPosition;
				}
				set
				{
					if( null == root )
						return;
					root.transform.localPosition = value;
				}
			}
			
			/// <summary>
			/// After SetScrollObject this holds the crest's OwnedCrestItemInfoIdx as text; the
			/// Equip and Sell handlers receive a string that they match against it.
			/// </summary>
			public string name
			{
				get { return root.name; }
				set { root.name = value; }
			}
		}
		/// <summary>
		/// Every pooled row sits in exactly one of these two lists: EnableObject holds shown rows,
		/// DisableObject holds free ones.
		/// </summary>
		private List<ItemObject> EnableObject = new List<ItemObject>();
		private List<ItemObject> DisableObject = new List<ItemObject>();

		//최신 장착 슬롯 위치
		private int EquipCrestSlotIdx = -1;
		
		//해당 스크롤에 들어 있는 아이템 데이터 (ScrollView Mask 영역의 본인의 위치 값)
		private float ScrollSizeHeight = 0.0f;
		private Transform _ScrollRoot;
		/// <summary>
		/// Resolved lazily from the last child UIPanel whose name contains List, unless
		/// InitScrollList has already set it to the ScrollList panel.
		/// </summary>
		private Transform ScrollRoot
		{
			get
			{
				if (null == _ScrollRoot)
				{
					UIPanel[] PanelList = this.GetComponentsInChildren<UIPanel>();
					foreach (UIPanel panel in PanelList)
						if (panel.name.Contains("List"))
							ScrollRoot = panel.transform;
				}
				return _ScrollRoot;
			}
			
			set
			{
				_ScrollRoot = value;
			}
		}
		private Vector3 ScrollRootLocation
		{
			get { return ScrollRoot.localPosition; }
			set { ScrollRoot.localPosition = value; }
		}
		/// <summary>
		/// Last seen ScrollRectTop; UpdateScrollItemCheck skips all work while it is unchanged.
		/// </summary>
		private float OldScrollRectTop = 0.0f;
		/// <summary>
		/// Top edge in content space: the panel's local y minus half a row. Example: y 300 and gap
		/// 100 give 250.
		/// </summary>
		private float ScrollRectTop
		{
			//스크롤 영역 위쪽
			get { return ScrollRootLocation.y - (ScrollItemGap * 0.5f); }
		}
		
		/// <summary>
		/// Continuing the example with a view height of 500, the bottom edge is 250 + 500 + 50 =
		/// 800.
		/// </summary>
		private float ScrollRectBottom
		{
			//스크롤 영역 아래쪽
			get { return ScrollRectTop + ScrollSizeHeight + (ScrollItemGap * 0.5f); }
		}
		
		//정렬버튼
		public GameObject CrestSortRoot;
		private bool GradeAscend = false;			//등급 정렬 True:낮은 등급 순서, False:높은 등급 순서
		/// <summary>
		/// Seconds left before the sort buttons accept clicks again, set by
		/// SortButtonEnabled(false) and counted down in UpdateSort.
		/// </summary>
		private float SortChangeDelay = 0.0f;
		/// <summary>
		/// Wraps a sort button's transform and caches its UILabel and BoxCollider lazily on first
		/// access.
		/// </summary>
		public class SortObject
		{
			//요소
			public Transform root;
			private UILabel _label;
			private BoxCollider boxCollider;
			
			//프로퍼티
			public string name { get { return root.name; } set { root.name = value; } }
			public string label
			{
				get
				{
					// Returns an empty string when root is not set or has no UILabel child.
					if( null == _label && null != root )
						_label = root.GetComponentInChildren<UILabel>();
					if( null == _label )
						return string.Empty;
					return _label.text;
				}
				set
				{
					if( null == _label && null != root )
						_label = root.GetComponentInChildren<UILabel>();
					
					if( null != _label )
						_label.text = value;
				}
			}
			/// <summary>
			/// Turning the BoxCollider off keeps the button from receiving clicks, which is how the
			/// sort buttons are locked.
			/// </summary>
			public bool enable
			{
				get
				{
					if( null == boxCollider && null != root )
						boxCollider = root.GetComponent<BoxCollider>();
					return boxCollider.enabled;
				}
				set
				{
					if( null == boxCollider && null != root )
						boxCollider = root.GetComponent<BoxCollider>();
					boxCollider.enabled = value;
				}
			}
		}
		private SortObject CrestSortGradeObj = new SortObject();
		private SortObject CrestSortStatObj = new SortObject();
		
		//정렬 타입
		private enum eSortType
		{
			None = 0,
			STR_Priority = 1,
			DEX_Priority = 2,
			WIS_Priority = 3,
		}
		private int _SortStatPriority = (int)eSortType.STR_Priority;
		/// <summary>
		/// Wraps around the three stat orders: below 1 becomes 3 and above 3 becomes 1. Example: 3
		/// + 1 = 4 becomes 1 (STR), and assigning 0 (None) becomes 3 (WIS).
		/// </summary>
		public int SortStatPriority
		{
			get { return _SortStatPriority; }
			set
			{
				_SortStatPriority = value;
				if (_SortStatPriority < (int)eSortType.STR_Priority)
					_SortStatPriority = (int)eSortType.WIS_Priority;
				else if (_SortStatPriority > (int)eSortType.WIS_Priority)
					_SortStatPriority = (int)eSortType.STR_Priority;
			}
		}

		//캐싱
		private string _strUpArrow = string.Empty;							//증가 표시
		/// <summary>
		/// Looked up on first use and cached; while the lookup yields nothing, the getter returns
		/// empty and looks it up again on the next access. The getters below follow the same
		/// pattern.
		/// </summary>
		private string strUpArrow
		{
			get
			{
				if (string.IsNullOrEmpty(_strUpArrow))
				{
					HHLocalizedTextArchetype tLocal = ArchetypeDataMgr.GetLocalizedText("UP_ARROW");
					if (null != tLocal)
						_strUpArrow = tLocal.TextValue;
				}
				return _strUpArrow;
			}
		}
		private string _strDownArrow = string.Empty;						//감소 표시
		private string strDownArrow
		{
			get
			{
				if (string.IsNullOrEmpty(_strDownArrow))
				{
					HHLocalizedTextArchetype tLocal = ArchetypeDataMgr.GetLocalizedText("DOWN_ARROW");
					if (null != tLocal)
						_strDownArrow = tLocal.TextValue;
				}
				return _strDownArrow;
			}
		}
		private string _strGradeOrder = string.Empty;						//등급 정렬 표시
		private string strGradeOrder
		{
			get
			{
				if (string.IsNullOrEmpty(_strGradeOrder))
				{
					HHLocalizedTextArchetype tLocal = ArchetypeDataMgr.GetLocalizedText("GRADE");
					if (null != tLocal)
						_strGradeOrder = tLocal.TextValue;
				}
				return _strGradeOrder;
			}
		}
		private string _strSTR_Priority = string.Empty;					//근력 우선 정렬 표시
		private string strSTR_Priority
		{
			get
			{
				if (string.IsNullOrEmpty(_strSTR_Priority))
				{
					HHLocalizedTextArchetype tLocal = ArchetypeDataMgr.GetLocalizedText("STR_Priority");
					if (null != tLocal)
						_strSTR_Priority = tLocal.TextValue;
				}
				return _strSTR_Priority;
			}
		}
		private string _strDEX_Priority = string.Empty;					//민첩 우선 정렬 표시
		private string strDEX_Priority
		{
			get
			{
				if (string.IsNullOrEmpty(_strDEX_Priority))
				{
					HHLocalizedTextArchetype tLocal = ArchetypeDataMgr.GetLocalizedText("DEX_Priority");
					if (null != tLocal)
						_strDEX_Priority = tLocal.TextValue;
				}
				return _strDEX_Priority;
			}
		}
		private string _strWIS_Priority = string.Empty;					//지혜 우선 정렬 표시
		private string strWIS_Priority
		{
			get
			{
				if (string.IsNullOrEmpty(_strWIS_Priority))
				{
					HHLocalizedTextArchetype tLocal = ArchetypeDataMgr.GetLocalizedText("WIS_Priority");
					if (null != tLocal)
						_strWIS_Priority = tLocal.TextValue;
				}
				return _strWIS_Priority;
			}
		}

		/// <summary>
		/// Registers the popup in the controller's list of open popups only when HudCtrl is an
		/// HHFrontendController; OnDestroy removes it.
		/// </summary>
		void Awake()
		{
			//오픈된 화면 리스트에 등록
			if (null != HudCtrl as HHFrontendController)
				(HudCtrl as HHFrontendController).OpenedPopupList.Add(this.gameObject, true);
			
		}
		
		void Update()
		{
			// Order each frame: refill scroll rows if the view moved, count down the sort-button
			// lock, then count down the init delay.
			UpdateScrollItemCheck();	// 스크롤 여부 체크하여 처리
			
			UpdateSort();

			if (PopupInitDelay > 0.0f)
				PopupInitDelay -= Time.deltaTime;
		}
		
		/// <summary>
		/// Writes the edited character and owned list back to NetworkPlayer on every close,
		/// except a close caused by failed Init.
		/// </summary>
		protected void OnDestroy()
		{
			//오픈된 화면 리스트에 삭제
			if (null != HudCtrl as HHFrontendController)
				(HudCtrl as HHFrontendController).OpenedPopupList.Closed(this.gameObject);
			
			//보유중인 크레스트 갱신
			if (null != NetworkPlayer && null != OwnedCharInfo)
			{
				// The write-back runs only when OwnedCharInfo was set, which happens only after
				// Init passes its checks.
				NetworkPlayer.UpdateOwnedCharInfo(OwnedCharInfo);
				NetworkPlayer.OwnedCrestItem = OwnedCrestItemInfoList;
			}

			//종료 이벤트 처리
			if (null != CallToDestroyFunc)
				CallToDestroyFunc();
		}

		/// <summary>
		/// Stores the frame and close callback before validating, so CallToDestroyFunc still runs
		/// when a null frame, a zero OwnedIdx or a missing Crest node closes the popup. InitCrest
		/// is called only after the first two checks pass, because it uses CrestFrameObject.
		/// </summary>
		public void Init(long OwnedIdx, HHCrestFrameObject crestFrameObj, VoidDelegateVoid callToDestroyFunc)
		{
			CrestFrameObject = crestFrameObj;
			CallToDestroyFunc = callToDestroyFunc;

			if( null == crestFrameObj || 0 == OwnedIdx || false == this.InitCrest() )
			{
				//주입된 데이터 또는 형식이 확인 안되면 닫기
				Destroy(this.gameObject);
				return;
			}
						
			//파편 이벤트 핸들러 등록
			UIEventTrigger[] crestList = crestFrameObj.GetComponentsInChildren<UIEventTrigger>();
			// OnClickedCrest later parses each trigger's transform name as a slot index; Clear
			// first drops earlier handlers so a reused frame does not call twice.
			for( int i=0; i<crestList.Length; i++ )
			{
				crestList[i].onClick.Clear();
				crestList[i].onClick.AddDelegateExt(OnClickedCrest, crestList[i].transform);
			}

			// The character is taken from NetworkPlayer by index and used without a null check
			// from here on.
			OwnedCharInfo = NetworkPlayer.GetOwnedCharacter(OwnedIdx);
			CharInfo = ArchetypeDataMgr.GetCharacterInfoArchetype(OwnedCharInfo.CID);

			// InitCrestItemList must come first because InitStatLabel uses HudHelper for the
			// portrait. InitScrollList sets the pool and row gap that every list rebuild needs,
			// and InitSort already sorts and rebuilds the list once.
			InitCrestItemList();
			InitScrollList();
			InitStat();
			InitSort();

			this.ResetScrollItem();
			
			//닫기
			Transform tr = NxActorBase.FindObjectByNameBFS(this.transform, "btnExit");
			if (null != tr)
			{
				UIButton tButton = tr.GetComponent<UIButton>();
				if (null != tButton)
					tButton.onClick.Add(new EventDelegate(OnClickedExitBtn));
			}

			//보유 재화(크레스트)
			tr = NxActorBase.FindObjectByNameBFS(this.transform, "lblCount");
			if( null != tr )
			{
				lblCount = tr.GetComponent<HHUILabel>();
				if (null != lblCount)
					lblCount.text = OwnedCrestItemInfoList.Count.ToString("#,##0");
			}

			//최대 수량
			tr = NxActorBase.FindObjectByNameBFS(this.transform, "lblMaxCount");
			if( null != tr )
			{
				HHUILabel labelMaxCount = tr.GetComponent<HHUILabel>();
				if( null != labelMaxCount )
					labelMaxCount.text = NetworkPlayer.PlayerInfo.CrestItemInventorySlots.ToString("/#,##0");
			}
		}

		#region @@@ 초기화 @@@

		/// <summary>
		/// Returns false only when no Crest child exists; the ItemInfo panel is optional and its
		/// labels stay null when it is missing.
		/// </summary>
		bool InitCrest()	//장착된 크레스트
		{
			// 크레스트 루트 찾기
			Transform tr = NxActorBase.FindObjectByNameBFS(this.transform, "Crest");
			if( null == tr )
				return false;
			CrestRoot = tr;

			// 크레스트 세팅
			CrestFrameObject.transform.parent = tr;
			CrestFrameObject.transform.localPosition = Vector3.zero;
			
			// 크레스트 형상 새로고침
			CrestFrameObject.RefreshFormSprite();

			// 가운데 정보찾기
			tr = NxActorBase.FindObjectByNameBFS(tr, "ItemInfo");
			if( null != tr )
			{
				goEquipItemInfoRoot = tr.gameObject;
				HHUILabel[] labels = tr.GetComponentsInChildren<HHUILabel>();
				for (int i = 0; i < labels.Length; i++)
				{
					// A label whose name contains Name becomes the name label; any other label
					// becomes the description, and the last one found wins.
					if (labels[i].name.Contains("Name"))
						lblEquipItemName = labels[i];
					else
						lblEquipItemDescription = labels[i];
				}
				// The tween starts at alpha 0 so the panel stays hidden until an equipped crest is
				// selected.
				taEquipItemInfo = tr.GetComponent<TweenAlpha>();
				if (null != taEquipItemInfo)
					taEquipItemInfo.value = 0.0f;
				else
					goEquipItemInfoRoot.SetActive(false);
			}

			return true;
		}
		
		//보유중인 크레스트 리스트 초기화
		void InitCrestItemList()
		{
			//아이템 리스트 구하기
			OwnedCrestItemInfoList = NetworkPlayer.OwnedCrestItem;

			//형상 로드
			HudHelper = NxSingleton<HHGameHUDHelper>.instance;
			AssetLoader = NxSingleton<NxAssetLoader>.instance;
			// Starts loading the crest form prefab that OnClickedEquip instantiates for previews.
			AssetLoader.LoadAsset(HHGameHUDHelper.CrestFormFilePath);
		}

		#endregion

		#region @@@ 버튼 이벤트 @@@

		public void OnClickedExitBtn()
		{
			// Destroying the popup runs OnDestroy, which writes data back and calls the close
			// callback.
			Destroy(this.gameObject);
		}

		#endregion

		#region @@@ 장착 크레스트 정보 @@@

		void RefreshEquipItemInfo()
		{
			// Skipped when the panel is missing or during the init delay; after that the tween
			// plays forward when a crest is selected and backward when none is.
			if (null == goEquipItemInfoRoot || PopupInitDelay > 0.0f)
				return;

			if (null == SelectEquipItemInfo)
			{
				if (null != taEquipItemInfo)
					taEquipItemInfo.Play(false);
				else
					goEquipItemInfoRoot.SetActive(false);
				return;
			}
			else
			{
				if (null != taEquipItemInfo)
					taEquipItemInfo.Play(true);
				else
					goEquipItemInfoRoot.SetActive(true);
			}
			
			if (null != lblEquipItemName)
				lblEquipItemName.text = HHGameHUDHelper.GetCrestFormName(SelectEquipItemInfo);

			if (null != lblEquipItemDescription)
				lblEquipItemDescription.text = HHGameHUDHelper.GetCrestItemDescription(
						SelectEquipItemInfo, OwnedCharInfo.Level);
		}

		#endregion

		#region @@@ 캐릭터 정보 @@@
		
		void InitStat()
		{
			// Sets up the right-hand panel: stat labels and portrait under Info, then the button
			// roots, then button handlers chosen by name substring.
			Transform tr = NxActorBase.FindObjectByNameBFS(this.transform, "CharInfo");
			if( null == tr )
				return;
			
			//스탯 정보 구하기
			Transform trInfo = NxActorBase.FindObjectByNameBFS(tr, "Info");
			if (null != trInfo)
				InitStatLabel(trInfo);
			
			// 버튼 세팅
			trInfo = NxActorBase.FindObjectByNameBFS(tr, "MgrButton");
			if( null != trInfo )
				MgrBtnRoot = trInfo.gameObject;

			trInfo = NxActorBase.FindObjectByNameBFS(tr, "EquipButton");
			if (null != trInfo)
				EquipBtnRoot = trInfo.gameObject;

			UIButton[] BtnList = tr.GetComponentsInChildren<UIButton>();
			for (int i = 0; i < BtnList.Length; i++)
			{
				if (BtnList[i].name.Contains("Sell"))
				{
					MgrSellBtn = BtnList[i];
					MgrSellBtn.onClick.Add(new EventDelegate(OnClickedSellEquip));
				}
				else if (BtnList[i].name.Contains("Save"))
				{
					BtnList[i].onClick.Add(new EventDelegate(OnClickedEquipSave));
				}
				else if (BtnList[i].name.Contains("Withdraw"))
				{
					// Both roots hold a Withdraw button, so the direct parent decides whether it
					// withdraws an equipped crest or clears the preview. MgrBtnRoot and
					// EquipBtnRoot are dereferenced here.
					if (BtnList[i].transform.parent == MgrBtnRoot.transform)
					{
						MgrWithdrawBtn = BtnList[i];
						MgrWithdrawBtn.onClick.Add(new EventDelegate(OnClickedWithdrawEquip));
					}
					else if (BtnList[i].transform.parent == EquipBtnRoot.transform)
					{
						BtnList[i].onClick.Add(new EventDelegate(OnClickedWithdrawOwned));
					}
				}
			}
			// With nothing selected this shows the manager root with both buttons disabled and
			// hides EquipBtnRoot.
			this.ButtonEnabled();

		}

		void InitStatLabel(Transform trRoot)
		{
			UILabel[] labels = trRoot.GetComponentsInChildren<UILabel>();
			if (null != labels && 0 < labels.Length)
			{
				// The key is CLASS_ followed by the CharacterClass member name of CharInfo.Class.
				HHLocalizedTextArchetype localTextArchetype = ArchetypeDataMgr.GetLocalizedText(
						string.Format("CLASS_{0}", ((CharacterClass)CharInfo.Class).ToString()));

				int iCount = labels.Length;
				for( int i=0; i<iCount; i++ )
				{
					// Checks run in this order, so a label whose name contains both Name and HP is
					// treated as the name label; After in a stat label's name decides which field
					// it is stored in, and both start at the current value.
					if (labels[i].name.Contains("Name"))
					{
						labels[i].text = NxSingleton<HHLocalizedTextDataManager>.instance
													.GetGameDataLocalizedTextCharacterName(CharInfo.CID);
					}
					else if (labels[i].name.Contains("Class"))
					{
						if (null != localTextArchetype)
							labels[i].text = localTextArchetype.TextValue;
						else
							labels[i].text = string.Empty;
					}
					else if (labels[i].name.Contains("HP"))
					{
						labels[i].text = OwnedCharInfo.HP.ToString("#,##0");
						if (labels[i].name.Contains("After"))
							lblAfterHP = labels[i];
						else
							lblBeforeHP = labels[i];
					}
					else if (labels[i].name.Contains("ATK"))
					{
						labels[i].text = OwnedCharInfo.ATK.ToString("#,##0");
						if (labels[i].name.Contains("After"))
							lblAfterATK = labels[i];
						else
							lblBeforeATK = labels[i];
					}
					else if (labels[i].name.Contains("PDEF"))
					{
						labels[i].text = OwnedCharInfo.PDEF.ToString("#,##0");
						if (labels[i].name.Contains("After"))
							lblAfterPDEF = labels[i];
						else
							lblBeforePDEF = labels[i];
					}
					else if (labels[i].name.Contains("MDEF"))
					{
						labels[i].text = OwnedCharInfo.MDEF.ToString("#,##0");
						if (labels[i].name.Contains("After"))
							lblAfterMDEF = labels[i];
						else
							lblBeforeMDEF = labels[i];
					}
					// Runs for every label, so the default colour ends up as the last label's
					// colour.
					StatTextDefalutColor = labels[i].color;
				}
			}
			//초상화 세팅
			UITexture tPortrait = trRoot.GetComponentInChildren<UITexture>();
			if( null != tPortrait )
				HudHelper.SetPortrait(OwnedCharInfo.CID, ref tPortrait);
		}
		
		//정보 지표 정리
		void RefreshStat()
		{
			// Before labels are rewritten from OwnedCharInfo, which may have changed after an
			// equip, sell or withdraw.
			if (null != lblBeforeHP)
				lblBeforeHP.text = OwnedCharInfo.HP.ToString("#,##0");
			if (null != lblBeforeATK)
				lblBeforeATK.text = OwnedCharInfo.ATK.ToString("#,##0");
			if (null != lblBeforePDEF)
				lblBeforePDEF.text = OwnedCharInfo.PDEF.ToString("#,##0");
			if (null != lblBeforeMDEF)
				lblBeforeMDEF.text = OwnedCharInfo.MDEF.ToString("#,##0");


			//장착할 크레스트 정보가 없을 시, 장착 정보 초기화
			if (null == lblAfterHP)
			{}
			else if (null != SelectOwnedItemInfo && 0 != SelectOwnedItemInfo.HP)
			{
				// Example: HP 1000 with a crest HP of -50 shows "950" in the down colour; with no
				// preview or a crest HP of 0, the current HP is shown in the default colour.
				lblAfterHP.text = (OwnedCharInfo.HP + SelectOwnedItemInfo.HP).ToString("#,##0");
				if (0 < SelectOwnedItemInfo.HP)
					lblAfterHP.color = StatUpTextColor;
				else
					lblAfterHP.color = StatDownTextColor;
			}
			else
			{
				lblAfterHP.text = OwnedCharInfo.HP.ToString("#,##0");
				lblAfterHP.color = StatTextDefalutColor;
			}

			if (null == lblAfterATK)
			{}
			else
			{
				//계산식 = 캐릭터 스텟 + % 상승 bonus * 캐릭터 스텟 + 고정 상승 bonus
				int iValue = HHGameHUDHelper.GetCharStatCalculator(OwnedCharInfo, SelectOwnedItemInfo);
				if (iValue != OwnedCharInfo.ATK)
				{
					lblAfterATK.text = iValue.ToString("#,##0");
					if (OwnedCharInfo.ATK < iValue)
						lblAfterATK.color = StatUpTextColor;
					else if (iValue < OwnedCharInfo.ATK)
						lblAfterATK.color = StatDownTextColor;
				}
				else
				{
					lblAfterATK.text = OwnedCharInfo.ATK.ToString("#,##0");
					lblAfterATK.color = StatTextDefalutColor;
				}
			}

			if (null == lblAfterPDEF)
			{}
			else if (null != SelectOwnedItemInfo && 0 != SelectOwnedItemInfo.PDEF)
			{
				// The shown value adds both D_PDEF and PDEF, but whether it is shown and its
				// colour depend only on the crest's PDEF. Example: PDEF 100, D_PDEF 5 and crest
				// PDEF 10 give "115" in green; crest PDEF 0 shows "100" in the default colour.
				lblAfterPDEF.text = (OwnedCharInfo.PDEF + SelectOwnedItemInfo.D_PDEF + SelectOwnedItemInfo.PDEF).ToString("#,##0");
				if (0 < SelectOwnedItemInfo.PDEF)
					lblAfterPDEF.color = StatUpTextColor;
				else
					lblAfterPDEF.color = StatDownTextColor;
			}
			else
			{
				lblAfterPDEF.text = OwnedCharInfo.PDEF.ToString("#,##0");
				lblAfterPDEF.color = StatTextDefalutColor;
			}

			if (null == lblAfterMDEF)
			{}
			else if (null != SelectOwnedItemInfo && 0 != SelectOwnedItemInfo.MDEF)
			{
				// Same rule as PDEF: the value adds D_MDEF and MDEF, and only the crest's MDEF
				// decides whether it is shown and its colour.
				lblAfterMDEF.text = (OwnedCharInfo.MDEF + SelectOwnedItemInfo.D_MDEF + SelectOwnedItemInfo.MDEF).ToString("#,##0");
				if (0 < SelectOwnedItemInfo.MDEF)
					lblAfterMDEF.color = StatUpTextColor;
				else
					lblAfterMDEF.color = StatDownTextColor;
			}
			else
			{
				lblAfterMDEF.text = OwnedCharInfo.MDEF.ToString("#,##0");
				lblAfterMDEF.color = StatTextDefalutColor;
			}
		}

		void ButtonEnabled()
		{
			// Three cases: nothing selected shows the manager root with disabled buttons; a
			// preview only shows the save root; an equipped crest only enables sell and withdraw.
			// When both are set, no branch runs and the roots keep their state.
			if (null == SelectEquipItemInfo
				&& null == SelectOwnedItemInfo)
			{
				MgrBtnRoot.SetActive(true);
				MgrSellBtn.isEnabled = false;
				MgrWithdrawBtn.isEnabled = false;
				EquipBtnRoot.SetActive(false);
			}
			else if (null == SelectEquipItemInfo)
			{
				MgrBtnRoot.SetActive(false);
				EquipBtnRoot.SetActive(true);
			}
			else if( null == SelectOwnedItemInfo)
			{
				MgrBtnRoot.SetActive(true);
				MgrSellBtn.isEnabled = true;
				MgrWithdrawBtn.isEnabled = true;
			}
		}

		#endregion

		#region @@@ 리스트 초기화 @@@

		//스크롤 리스트 초기화
		protected void InitScrollList()
		{
			UIPanel[] PanelList = this.GetComponentsInChildren<UIPanel>();
			foreach( UIPanel panel in PanelList )
			{
				// Only panels whose name contains ScrollList are used. The panel's first child
				// holds the row templates and its view height sets ScrollSizeHeight.
				if( panel.name.Contains( "ScrollList" ) )
				{
					ScrollRoot = panel.transform;
					ScrollSizeHeight = panel.GetViewSize().y;
					this.InitItem( panel.transform.GetChild(0) );
				}
			}
		}
		
		protected void InitItem(Transform root)
		{
			// Each child of the content node becomes one pooled row, so the child count caps how
			// many rows can show at once.
			int iChildCount = root.childCount;
			for (int i = 0; i < iChildCount; i++)
			{
				//이벤트 핸들러 등록
				Transform childTr = root.GetChild(i);

				//오브젝트 정리
				ItemObject tObj = new ItemObject();
				tObj.root = childTr.gameObject;
				
				//형상에 필요한 정보 초기화
				Transform icon = NxActorBase.FindObjectByNameBFS(childTr, "ItemIcon");
				if( null != icon )
				{
					tObj.icon = icon.GetComponent<UITexture>();
					tObj.iconFrame = icon.GetComponentInChildren<UISprite>();
				}

				HHUILabel[] labels = tObj.root.GetComponentsInChildren<HHUILabel>();
				foreach( HHUILabel label in labels )
				{
					if( label.name.Contains("Name") )
						tObj.ItemName = label;
					else if( label.name.Contains("Description") )
						tObj.description = label;
				}

				UIButton[] buttonList = tObj.root.GetComponentsInChildren<UIButton>();
				for (int j = 0; j < buttonList.Length; j++)
				{
					if (buttonList[j].name.Contains("Equip"))
					{
						tObj.btnEquip = buttonList[j];
						// The Equip and Sell callbacks receive the row root's name, which
						// SetScrollObject sets to the crest's index.
						buttonList[j].onClick.AddDelegateExt(OnClickedEquip, (UnityEngine.Object)tObj.root.transform, typeof(string), "name");
					}
					else if (buttonList[j].name.Contains("Sell"))
					{
						tObj.btnSell = buttonList[j];
						buttonList[j].onClick.AddDelegateExt(OnClickedSellOwned, (UnityEngine.Object)tObj.root.transform, typeof(string), "name");
					}
					else if (buttonList[j].name.Contains("Clear"))
					{
						tObj.btnClear = buttonList[j];
						// Clear takes no argument because it always acts on the current preview.
						buttonList[j].onClick.Add(new EventDelegate(OnClickedClear));
					}
				}
				
				//등급
				tObj.trGradeRoot = NxActorBase.FindObjectByNameBFS(childTr, "GradeRoot");
				
				//보관함에는 보이지 않도록 처리
				tObj.root.SetActive(false);
				// Rows start hidden and free, and nothing shows until a rebuild takes them from
				// DisableObject.
				DisableObject.Add(tObj);
				
				//ScrollView Single Item 높이 정보 가져오기
				if (0.0f == ScrollItemGap)
					ScrollItemGap = tObj.root.GetComponent<UIWidget>().height;
			}
		}

		#endregion

		#region @@@ 리스트 @@@

		//해당 인덱스 로드 (리스트 갱신용)
		protected void SetScrollObject(int index)
		{
			//인덱스 유효성 검사
			if (OwnedCrestItemInfoList.Count <= index)
				return;
			
			//이미 로드된 인덱스인지 검사
			for (int i = 0; i < EnableObject.Count; i++)
				if (EnableObject[i].index == index)
					return;
			
			// Out-of-range and already-shown indexes are skipped above; with no free row left, the
			// index is simply not shown until a row is returned.
			if (0 == DisableObject.Count)
				return;
			
			// Takes the first free row and moves it into EnableObject at this index's position.
			ItemObject tObaj = DisableObject[0];
			
			//인덱스 갱신
			tObaj.index = index;
			
			//오브젝트 노츨
			tObaj.root.SetActive(true);
			DisableObject.Remove(tObaj);
			EnableObject.Add(tObaj);
			
			//ScrollView Item 이동 시키기
			tObaj.Location = Vector3.down * ((float)index * ScrollItemGap);
			
			//정보 갱신
			if (null != tObaj.icon)
				HudHelper.SetCrestIcon(OwnedCrestItemInfoList[index], ref tObaj.icon);
			
			// The frame sprite name uses a two-digit grade: grade 3 gives "CrestFrame03".
			if (null != tObaj.iconFrame)
				tObaj.iconFrame.spriteName = string.Format("CrestFrame{0:00}", OwnedCrestItemInfoList[index].ItemGrade);

			if (null != tObaj.ItemName)
				tObaj.ItemName.text = HHGameHUDHelper.GetCrestFormName(OwnedCrestItemInfoList[index]);
			
			if (null != tObaj.description)
				tObaj.description.text = HHGameHUDHelper.GetCrestItemDescription(OwnedCrestItemInfoList[index], OwnedCharInfo.Level);
			
			//등급 아이콘
			if (null != tObaj.trGradeRoot)
				HHGameHUDHelper.SetGradeIcon(tObaj.trGradeRoot, OwnedCrestItemInfoList[index].ItemGrade, (null != tObaj.icon) ? tObaj.icon.depth : 5);

			//장착 버튼 관리
			if (null != tObaj.btnEquip && null != tObaj.btnClear)
			{
				// Compares by reference, so the row of the crest being previewed shows Clear
				// instead of Equip.
				if (SelectOwnedItemInfo == OwnedCrestItemInfoList[index])
				{
					tObaj.btnEquip.gameObject.SetActive(false);
					tObaj.btnClear.gameObject.SetActive(true);
				}
				else
				{
					tObaj.btnEquip.gameObject.SetActive(true);
					tObaj.btnClear.gameObject.SetActive(false);
				}

				// Example: LevelLimit 30 with character level 25 disables Equip; at level 30 it is
				// enabled.
				if (OwnedCrestItemInfoList[index].LevelLimit > OwnedCharInfo.Level)
				{
					tObaj.btnEquip.isEnabled = false;
				}
				else
				{
					tObaj.btnEquip.isEnabled = true;
				}
			}

			//이름 변경 (비교 및 초기화용)
			tObaj.root.SetActive(true);
			// The name becomes the crest's OwnedCrestItemInfoIdx as text, for example "12345",
			// which the button handlers and FindByOwnedCrestItemInfo match against.
			tObaj.name = OwnedCrestItemInfoList[index].OwnedCrestItemInfoIdx.ToString();
		}

		//리스트 항목 갱신
		protected void UpdateScrollItemCheck()
		{
			//동일 Scroll에서는 연산을 실행하지 않도록 한다.
			if( OldScrollRectTop == ScrollRectTop )
				return;
			
			// From here the rows outside the view go back to the pool, and any indexes in the new
			// range that are not shown are loaded.
			OldScrollRectTop = ScrollRectTop;
			
			//변경된 위치 값이 있으면 인덱스 정보 변경
			float tRectBottom = ScrollRectBottom;
			
			//가장 앞쪽에 위치한 Element와 가장 뒤쪽에 위치한 Element를 추출 (Obejct List에서 불피요한 연산을 없게 한다)
			float TargetMin = float.MaxValue;
			float TargetMax = float.MinValue;
			
			//가장 상단에 위치한 Element index와 가장 하단에 표시되는 Element index
			int IndexMin = 0;	//EnableObject Index
			int IndexMax = 0;	//EnableObject Index
			
			//처리 시작
			for( int i=0; i<EnableObject.Count; i++ )
			{
				// Rows sit at negative y, so the absolute value is the distance from the content
				// top: index 4 with gap 100 gives 400.
				float TargetPos = Mathf.Abs(EnableObject[i].Location.y);
				// A row is kept only when it lies strictly between the top and bottom edges.
				if( OldScrollRectTop < TargetPos && TargetPos < tRectBottom )
				{
					//표시 있으니 앞뒤로 처리 범위 조정
					if( TargetMin > TargetPos )
					{
						TargetMin = TargetPos;
						IndexMin = EnableObject[i].index;
					}
					
					if( TargetMax < TargetPos )
					{
						TargetMax = TargetPos;
						IndexMax = EnableObject[i].index;
					}
				}
				else
				{
					//범위 벗어나 있으니 아래쪽으로 밀어 부치기
					this.DisableScrollObject(i);
					// DisableScrollObject removes the row from EnableObject, so i is stepped back
					// to avoid skipping the next row.
					--i;
				}
			}
			
			//추가 로드
			if( OldScrollRectTop < TargetMin || TargetMax > tRectBottom )
			{
				// With no visible rows, TargetMin stays float.MaxValue, so loading runs. Example:
				// top 250, bottom 800 and gap 100 give indexes 2 to 8, with already-shown ones
				// between IndexMin and IndexMax skipped.
				int min = Mathf.Max( 0, (int)(OldScrollRectTop / ScrollItemGap) );
				int max = (int)(tRectBottom / ScrollItemGap);
				
				for( int i=min; i<=max; ++i )
				{
					//필요한 데이터 체크
					if( IndexMin <= i && i <= IndexMax )
						continue;
					
					//없으니 로드
					this.SetScrollObject(i);
				}
			}
		}

		/// 기능 : 크레스트 리스트 갱신
		protected void RefreshItemScroll()
		{
			//이미 로드된 데이터들은 반납처리
			this.ClearScrollObject();
			
			//ScrollView 데이터 없음 표시 크기 조정
			UIWidget tWidget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
			// Keeps the current scroll position and only resizes and refills. Content height is
			// gap times count minus half a gap: 7 crests at 100 give 650, raised to view height
			// minus half a gap when shorter.
			if( null != tWidget )
				tWidget.height = (int)(ScrollItemGap * OwnedCrestItemInfoList.Count - (ScrollItemGap * 0.5f));
			
			if (tWidget.height < ScrollSizeHeight )
				tWidget.height = (int)(ScrollSizeHeight - (ScrollItemGap * 0.5f));
			
			// Loads every index the view edges cover; SetScrollObject drops indexes past the end
			// of the list.
			int iStart = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
			int iEnd = (int)(ScrollRectBottom / ScrollItemGap);
			for (int inx = iStart; inx <= iEnd; inx++)
				SetScrollObject(inx);
			
			if (null != lblCount)
				lblCount.text = OwnedCrestItemInfoList.Count.ToString("#,##0");
		}

		/// 기능 : 크레스트 리스트 재구성
		protected void ResetScrollItem()
		{
			//이미 로드된 데이터들은 반납처리
			this.ClearScrollObject();

			//스크롤 초기화
			this.ResetScrollPosition();
			
			//ScrollView 데이터 없음 표시 크기 조정
			UIWidget tWidget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
			// Same sizing and fill as RefreshItemScroll, but ResetScrollPosition runs first, so
			// the list starts again from the top.
			if( null != tWidget )
				tWidget.height = (int)(ScrollItemGap * OwnedCrestItemInfoList.Count - (ScrollItemGap * 0.5f) );
			if (tWidget.height < ScrollSizeHeight )
				tWidget.height = (int)(ScrollSizeHeight - (ScrollItemGap * 0.5f));

			int iStart = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
			int iEnd = (int)(ScrollRectBottom / ScrollItemGap);
			for (int inx = iStart; inx <= iEnd; inx++)
				SetScrollObject(inx);
			
			if (null != lblCount)
				lblCount.text = OwnedCrestItemInfoList.Count.ToString("#,##0");
		}

		protected void DisableScrollObject(int index)
		{
			// The caller must adjust its loop index, because this shifts the rows that follow in
			// EnableObject.
			EnableObject[index].root.SetActive(false);
			EnableObject[index].index = 0;
			DisableObject.Add(EnableObject[index]);
			EnableObject.RemoveAt(index);
		}
		
		//Scroll View 위치를 되돌리는 방법
		protected void ResetScrollPosition()
		{
			// Resets the scroll view's drag amount to the start without moving it gradually.
			UIScrollView target = this.GetComponentInChildren<UIScrollView>();
			if( null != target )
				target.SetDragAmount(0f, 0f, false);
			
			//이동된 UI 위치를 하단에서 위로 올라온다. (panel.clipOffset 이게 중요)
			UIPanel panel = ScrollRoot.GetComponent<UIPanel>();
			
			// Folds the clip offset back into the panel position. Example: y 300 with clip offset
			// -300 becomes y 0 with offset 0, so ScrollRectTop matches the top of the list again.
			Vector3 myLoc = ScrollRootLocation;
			float clipOffset = panel.clipOffset.y;
			
			myLoc.y += clipOffset;
			panel.clipOffset -= Vector2.up * clipOffset;
			
			ScrollRootLocation = myLoc;
		}

		//Scroll View에 추가된 데이터 클리어 (색인 바꿀 때 및 데이터 셋트 전체를 변경 시)
		protected void ClearScrollObject()
		{
			// Returns every shown row to the pool; callers then refill from the current list
			// order.
			foreach( ItemObject obj in EnableObject )
			{
				obj.root.SetActive(false);
				obj.index = 0;
				
				DisableObject.Add(obj);
			}
			
			EnableObject.Clear();
		}

		#endregion

		#region @@@ 리스트 UI 버튼 이벤트 @@@

		public void OnClickedCrest(object arg)
		{
			Transform btn = (Transform)arg;
			// The trigger's transform name is parsed as the clicked slot number.
			int iIndex = btn.name.ToIntegerEx();
			
			if (null != SelectOwnedItemInfo && null != SelectOwnedFormObject)
			{
				// With a preview active, a click tries to move the preview to that slot;
				// EquipCheck returns -1 when it does not fit, and the preview stays where it was.
				iIndex = CrestFrameObject.EquipCheck(SelectOwnedFormObject, iIndex);
				if ( -1 != iIndex )
				{
					//장착 가능 여부 확인
					SelectOwnedFormObject.transform.localPosition = CrestFrameObject.GetSlotLocation(iIndex);
					EquipCrestSlotIdx = iIndex;
				}
			}
			else
			{
				//장착된 아이템 정보 초기화
				if (null != SelectEquipFormObject)
				{
					SelectEquipFormObject.OnSelect(false);
					SelectEquipFormObject = null;
					SelectEquipItemInfo = null;
				}
				
				//장착된 아이템 정보 구하기
				SelectEquipFormObject = CrestFrameObject.FrameData.GetSlotFormObject(iIndex);
				if (null != SelectEquipFormObject)
				{
					SelectEquipFormObject.OnSelect();
					SelectEquipItemInfo = SelectEquipFormObject.CrestItemInfo;
				}

				this.RefreshEquipItemInfo();
			}

			this.ButtonEnabled();
		}

		public void OnClickedEquip(object arg)
		{
			// All four crest fields of the character being non-zero means every equip slot is
			// used, so an error box is shown instead.
			if (0 != OwnedCharInfo.CrestItem1 && 0 != OwnedCharInfo.CrestItem2
				&& 0 != OwnedCharInfo.CrestItem3 && 0 != OwnedCharInfo.CrestItem4)
			{
				//장착된 아이템이 4개임으로 장착 불가능 상태로 처리
				HHPopupMessage msgBox = HudCtrl.NewMessageBox();
				if (null != msgBox)
					msgBox.InitLocalizedText("CREST_EQUIP_ERROR_2", 8);
				return;
			}

			//버튼 정보로 부터 해당 정보 가져오기
			string objName = (string)arg;

			ItemObject info = null;
			// Finds the clicked row by its name, which holds the crest index as text.
			for (int i = 0, iCount = EnableObject.Count; i < iCount; i++)
			{
				if (EnableObject[i].name.Equals(objName))
				{
					info = EnableObject[i];
					break;
				}
			}

			//크레스트 정보 구하기
			HHCrestItemInfo targetCrest = OwnedCrestItemInfoList.FindByOwnedCrestItemInfo(objName.ToInt64Ex());
			if (null == targetCrest || null == info)
				return;
			
			//미리 보기용 이미지 보여주기
			GameObject target = AssetLoader.asset<GameObject>(HHGameHUDHelper.CrestFormFilePath);
			if (null == target)
				return;
			
			//장착 조각 처리
			if (null != SelectEquipFormObject)
			{
				SelectEquipFormObject.OnSelect(false);
				SelectEquipFormObject = null;
				SelectEquipItemInfo = null;
				this.RefreshEquipItemInfo();
			}
			
			//기존 장착 해제 처리
			if (null != SelectOwnedFormObject)
			{
				// Any earlier preview is dropped and its row's buttons are reset to Equip, if that
				// row is currently shown.
				ItemObject itemTemp = EnableObject.FindByOwnedCrestItemInfo(SelectOwnedItemInfo.OwnedCrestItemInfoIdx);
				if(null != itemTemp)
				{
					itemTemp.btnEquip.gameObject.SetActive(true);
					itemTemp.btnClear.gameObject.SetActive(false);
				}
				Destroy(SelectOwnedFormObject.gameObject);
				SelectOwnedItemInfo = null;
			}
			HHCrestFormObject Form = target.GetComponent<HHCrestFormObject>();
			// The fit check runs on the loaded prefab's own component after SetFormData; an
			// instance is created only when a slot is found.
			Form.SetFormData(targetCrest.CrestFormType);
			
			//장착 처리 및 결과 반영
			EquipCrestSlotIdx = CrestFrameObject.EquipCheck(Form);
			if (-1 != EquipCrestSlotIdx)
			{
				//버튼 상태 조정
				if (null != info.btnEquip)
					info.btnEquip.gameObject.SetActive(false);

				if (null != info.btnClear)
					info.btnClear.gameObject.SetActive(true);

				// The preview instance is placed under CrestRoot at the found slot and becomes the
				// new SelectOwned pair.
				GameObject tObj = Instantiate(target) as GameObject;
				if (null != tObj)
				{
					tObj.transform.parent = CrestRoot;
					tObj.transform.localScale = Vector3.one;
					tObj.transform.localPosition = CrestFrameObject.GetSlotLocation(EquipCrestSlotIdx);
					SelectOwnedFormObject = tObj.GetComponent<HHCrestFormObject>();
					SelectOwnedFormObject.Init(targetCrest.StatType, targetCrest.CrestFormType, targetCrest.ItemGrade, targetCrest);
					SelectOwnedFormObject.OnSelect();
					SelectOwnedItemInfo = targetCrest;
				}
			}
			else
			{
				//슬롯 부족으로 장착 불가능 처리
				HHPopupMessage target0 = HudCtrl.NewMessageBox();
				if (null != target0)
					target0.InitLocalizedText("CREST_EQUIP_ERROR", 8);
			}
			
			//상태 변경
			this.RefreshStat();
			// The After stat labels and the button roots are refreshed whether or not a slot was
			// found.
			this.ButtonEnabled();
		}

		public void OnClickedEquipSave()
		{
			// Needs a preview; the confirmation's OK button runs OnClickedSaveOK and then closes
			// the box.
			if( null == SelectOwnedFormObject || null == SelectOwnedItemInfo)
				return;
			
			HHPopupMessage target = HudCtrl.NewMessageBox();
			if (null != target)
			{
				target.InitLocalizedText("CREST_EQUIP_SAVE", 3);
				target.AddDelegate(HHPopupMessage.eButtonType.Cancel, target.onClickedPopupClose);
				target.AddDelegate(HHPopupMessage.eButtonType.OK, new EventDelegate.Callback(OnClickedSaveOK));
				target.AddDelegate(HHPopupMessage.eButtonType.OK, target.onClickedPopupClose);
			}
		}

		public void OnClickedSaveOK()
		{
			//선택된 영역 자릿수 체크하여 장착 가능 여부 처리
			if(CrestFrameObject.EquipCrest(SelectOwnedFormObject, EquipCrestSlotIdx))
			{
				//서버로 결과 보고
				List<int> FormSlot = null;
				CrestFrameObject.GetFormSlotIndexs(SelectOwnedFormObject, EquipCrestSlotIdx, out FormSlot);
				// The placement is committed to the frame first. It is reported to the server only
				// when exactly three slot indexes come back; otherwise the failure box below is
				// shown.
				if(null != FormSlot && 3 == FormSlot.Count)
				{
					// The response handler is assigned before the request is sent so the reply
					// reaches EquipItemDelegate.
					HttpClient.ResponseDelegate = new Action<StringBuilder>(EquipItemDelegate);
					HttpClient.ReqEquipItem(OwnedCharInfo.OwnedCharInfoIdx, SelectOwnedItemInfo.OwnedCrestItemInfoIdx, FormSlot);
					return;
				}
			}
			
			//장착 불가능한 상태로 처리
			HHPopupMessage target = HudCtrl.NewMessageBox();
			target.InitLocalizedText("CREST_EQUIP_SAVE_FAILED", 8);
		}

		void EquipItemDelegate(StringBuilder IncomingData)
		{
			EquipItemResponse response = JsonConvert.DeserializeObject<EquipItemResponse>(IncomingData.ToString());
			if (HudCtrl.HttpResponseErrorCheck(response))
			{
				//장착 처리
				HHPopupMessage target = HudCtrl.NewMessageBox();
				target.InitLocalizedText("CREST_EQUIP_SAVE_COMPLETE", 8);

				// On success the crest moves from the owned list to the equipped list. The
				// character is updated through the helper before the selection is cleared, because
				// the helper needs the crest and slot.
				NetworkPlayer.EquippedCrestItem.Add(SelectOwnedItemInfo);
				OwnedCrestItemInfoList.Remove(SelectOwnedItemInfo);

				//캐릭터 정보에 장착된 크레스트 설치
				HHGameHUDHelper.EquipCrest(ref OwnedCharInfo, SelectOwnedItemInfo, EquipCrestSlotIdx);

				//보유중인 크레스트 알림
				NetworkPlayer.UpdateOwnedCharInfo(OwnedCharInfo);
				NetworkPlayer.OwnedCrestItem = OwnedCrestItemInfoList;
				
				//데이터 초기화
				SelectOwnedFormObject.OnSelect(false);
				// The preview object is only deselected here, not destroyed.
				SelectOwnedFormObject = null;
				SelectOwnedItemInfo = null;
				EquipCrestSlotIdx = -1;
				
				//리스트 새로 고침
				this.ResetScrollItem();
				
				//버튼 상태 변경
				this.ButtonEnabled();
				
				//상태 변경
				this.RefreshStat();
			}
		}

		public void OnClickedClear()
		{
			//장착 임시 보관 영역 초기화
			if (null != SelectOwnedFormObject)
			{
				//장착 해제 버튼 상태 변경
				ItemObject itemTemp = EnableObject.FindByOwnedCrestItemInfo(SelectOwnedItemInfo.OwnedCrestItemInfoIdx);
				// Clears the preview: its row returns to Equip, the instance is destroyed, and the
				// selection and slot are reset before buttons and stats refresh.
				if (null != itemTemp)
				{
					if (null != itemTemp.btnEquip)
						itemTemp.btnEquip.gameObject.SetActive(true);
					if(null != itemTemp.btnClear)
						itemTemp.btnClear.gameObject.SetActive(false);
				}

				//장착 해제 처리
				Destroy(SelectOwnedFormObject.gameObject);
			}
			
			//보유중 파편 정보 초기화
			SelectOwnedItemInfo = null;

			//최신 장착 슬롯 위치 초기화
			EquipCrestSlotIdx = -1;
			
			//버튼 상태 변경
			this.ButtonEnabled();
			
			//상태 변경
			this.RefreshStat();
		}

		public void OnClickedSellOwned(object arg)
		{	//버튼 정보로 부터 해당 정보 가져오기
			string objName = (string)arg;
			
			//크레스트 정보 구하기
			HHCrestItemInfo crestInfo = OwnedCrestItemInfoList.FindByOwnedCrestItemInfo(objName.ToInt64Ex());
			// The crest to sell is found by the index text passed from the row's Sell button.
			if( null == crestInfo )
				return;
			
			//장착된 크레스트 해제
			if (null != SelectOwnedFormObject)
			{
				// Any active preview is removed first, as in OnClickedClear.
				ItemObject itemTemp = EnableObject.FindByOwnedCrestItemInfo(SelectOwnedItemInfo.OwnedCrestItemInfoIdx);
				if(null != itemTemp)
				{
					if (null != itemTemp.btnEquip)
						itemTemp.btnEquip.gameObject.SetActive(true);
					if(null != itemTemp.btnClear)
						itemTemp.btnClear.gameObject.SetActive(false);
				}

				Destroy(SelectOwnedFormObject.gameObject);
			}
			// SelectOwnedItemInfo becomes the sell target only when the confirmation box opened.
			SelectOwnedItemInfo = null;
			
			//팝업 처리
			if( OpenSellPopup( ArchetypeDataMgr.GetLocalizedText("SELL_CREST"), crestInfo ) )
				SelectOwnedItemInfo = crestInfo;
		}
		
		public void OnClickedSellEquip()
		{
			//판매 대상 구하기
			HHCrestItemInfo sellTarget = null;
			// An owned selection takes priority over an equipped one as the sell target.
			if( null != SelectOwnedItemInfo )
				sellTarget = SelectOwnedItemInfo;
			else if( null != SelectEquipItemInfo )
				sellTarget = SelectEquipItemInfo;
			
			if( null == sellTarget )
				return;
			
			//팝업 처리
			OpenSellPopup(ArchetypeDataMgr.GetLocalizedText("SELL_EQUIP_CREST"), sellTarget );
		}
		
		bool OpenSellPopup(HHLocalizedTextArchetype sellText, HHCrestItemInfo itemInfo)
		{
			if( null == sellText )
				return false;
			
			int sellPrice = 0;
			// The price comes from enchant data for the crest's grade and enchant level, and is 0
			// when no entry exists.
			cgt_CrestEnchantMiscInfo enchantMiscInfo = ArchetypeDataMgr.GetCrestEnchantMiscInfo(itemInfo.ItemGrade, itemInfo.EnchantLv);
			if (null != enchantMiscInfo)
				sellPrice = enchantMiscInfo.SellPrice;
			
			//messageBox 처리
			sellText.TextValue = string.Format(sellText.TextValue,
				HHGameHUDHelper.GetCrestFormName(itemInfo), sellPrice);
			HHPopupMessage msgBox = HudCtrl.NewMessageBox();
			if (null == msgBox)
				return false;
							
			// Format slot {0} takes the crest name and {1} the price. Cancel drops the owned
			// selection; OK sends the sell request.
			msgBox.Init(sellText.TextValue, 3);
			msgBox.AddDelegate(HHPopupMessage.eButtonType.Cancel, OnClicked_SellCancel);
			msgBox.AddDelegate(HHPopupMessage.eButtonType.Cancel, msgBox.onClickedPopupClose);
			msgBox.AddDelegate(HHPopupMessage.eButtonType.OK, OnClicked_SellOK);
			msgBox.AddDelegate(HHPopupMessage.eButtonType.OK, msgBox.onClickedPopupClose);
			return true;
		}
		
		public void OnClicked_SellCancel()
		{
			// Clears the owned sell target; an equipped selection is kept.
			if (null != SelectOwnedItemInfo)
			{
				SelectOwnedItemInfo = null;
			}
		}
		
		public void OnClicked_SellOK()
		{
			//선택된 크레스트 판매 처리
			ReqSellOwnedCrestItem(null != SelectOwnedItemInfo ? SelectOwnedItemInfo : SelectEquipItemInfo);
		}
		
		// 크레스트 판매 관련 서버 송신 처리
		private void ReqSellOwnedCrestItem(HHCrestItemInfo targetCrest)
		{
			// The response handler is assigned before the request so the reply reaches
			// ResSellOwnedCrestItem.
			HttpClient.ResponseDelegate = ResSellOwnedCrestItem;
			HttpClient.ReqSellOwnedCrestItem(targetCrest.OwnedCrestItemInfoIdx, targetCrest.ItemCode);
		}
		
		// 크레스트 판매 관련 서버 수신 처리
		private void ResSellOwnedCrestItem(StringBuilder IncomingData)
		{
			// 수신 정보에 대한 역직렬화
			SellOwnedCrestItemResponse response = JsonConvert.DeserializeObject<SellOwnedCrestItemResponse>(IncomingData.ToString());

			// Only a response that passes the controller's error check changes any state.
			if (HudCtrl.HttpResponseErrorCheck(response))
				SuccessedSellCrest(response);
		}
		
		// 크레스트 판매에 대해 성공
		private void SuccessedSellCrest(SellOwnedCrestItemResponse response)
		{
			HHCrestItemInfo SellCrest = null;
			
			// An owned crest leaves the list and the scroll view is refilled in place; an equipped
			// crest leaves the frame and the equipped list, and the character and NetworkPlayer
			// are updated.
			if (null != SelectOwnedItemInfo) //1. 조각
			{
				SellCrest = SelectOwnedItemInfo;
				OwnedCrestItemInfoList.Remove(SelectOwnedItemInfo);
				SelectOwnedItemInfo = null;
				RefreshItemScroll();
				UIScrollView tScrollView = ScrollRoot.GetComponent<UIScrollView>();
				if (null != tScrollView)
					tScrollView.Scroll(0.01f); // 이거 안하면 스크롤 이상해짐
			}
			else if (null != SelectEquipItemInfo) //2. 장착
			{
				SellCrest = SelectEquipItemInfo;
				CrestFrameObject.RemoveCrest( SelectEquipFormObject );
				Destroy(SelectEquipFormObject.gameObject);
				SelectEquipFormObject = null;
				
				NetworkPlayer.EquippedCrestItem.Remove(SelectEquipItemInfo);

				HHGameHUDHelper.UnequipCrest(ref OwnedCharInfo, SelectEquipItemInfo);
				NetworkPlayer.UpdateOwnedCharInfo(OwnedCharInfo);
				NetworkPlayer.OwnedCrestItem = OwnedCrestItemInfoList;
				SelectEquipItemInfo = null;
				//현재 장착중인 조각 정보 갱신
				RefreshEquipItemInfo();
			}
			
			this.ButtonEnabled();
			
			//상태 변경
			this.RefreshStat();
			
			// Player info from the response replaces the stored one, and the wealth display is
			// refreshed from it.
			NetworkPlayer.PlayerInfo = response.PlayerInfo;

			//상단에 귀중한 화폐 갱신
			if (null != HHWealthInfo.instance)
				HHWealthInfo.instance.SetWealthInfo();

			//메시지 출력
			HHLocalizedTextArchetype tLocal = ArchetypeDataMgr.GetLocalizedText("ITEM_SELL_SUCCESS");
			
			if (null == tLocal || null == SellCrest)
				return;

			// {0} in the success text takes the reward amount, and %VALUE% is replaced with the
			// crest's name.
			tLocal.TextValue = string.Format(tLocal.TextValue, response.RewardAmount);
			tLocal.TextValue = tLocal.TextValue.Replace("%VALUE%", HHGameHUDHelper.GetCrestFormName(SellCrest));
			
			//MessageBox 처리
			HHPopupMessage tMessageBox = HudCtrl.NewMessageBox();
			if (null != tMessageBox)
				tMessageBox.Init(tLocal, 8);
		}

		// 장착된 크레스트 장착 해제 UI 버튼 핸들러
		public void OnClickedWithdrawEquip() 
		{
			// 장착 해제 팝업 생성
			HHLocalizedTextArchetype tLocal = ArchetypeDataMgr.GetLocalizedText("WITHDRAW_CREST");
			// Asks for confirmation before removing the selected equipped crest; a fixed English
			// text is used when the localized text or name is missing.
			string CrestName = HHGameHUDHelper.GetCrestFormName(SelectEquipItemInfo);
			string WaitingMessage = string.Empty;

			if (null != tLocal && null != CrestName)
			{
				// %PP% 부분 고유명사 조사 변경
				WaitingMessage = (string.Format(tLocal.TextValue, CrestName)).ReplacePPWord();
			}
			else WaitingMessage = "UNEQUIP ITEM.";

			//messageBox 처리
			HHPopupMessage msgBox = HudCtrl.NewMessageBox();
			if (null == msgBox)
				return;
			
			msgBox.Init(WaitingMessage, 3);
			msgBox.AddDelegate(HHPopupMessage.eButtonType.Cancel, msgBox.onClickedPopupClose);
			// OK sends the unequip request and then closes the box.
			msgBox.AddDelegate(HHPopupMessage.eButtonType.OK, OnClickedWithdrawOK);
			msgBox.AddDelegate(HHPopupMessage.eButtonType.OK, msgBox.onClickedPopupClose);

		}

		// 보유중인 크레스트 장착 해제 UI 버튼 핸들러
		public void OnClickedWithdrawOwned() //임시 장착 보관 영역 초기화 함수
		{
			//장착 임시 보관 영역 초기화
			if (null != SelectOwnedFormObject)
			{
				//장착 해제 버튼 상태 변경
				ItemObject itemTemp = EnableObject.FindByOwnedCrestItemInfo(SelectOwnedItemInfo.OwnedCrestItemInfoIdx);
				// Same reset as OnClickedClear: the preview row returns to Equip, the instance is
				// destroyed, and the selection and slot are cleared.
				if (null != itemTemp)
				{
					if (null != itemTemp.btnEquip)
						itemTemp.btnEquip.gameObject.SetActive(true);
					if (null != itemTemp.btnClear)
						itemTemp.btnClear.gameObject.SetActive(false);
				}
				//임시 보관 영역 파괴
				Destroy(SelectOwnedFormObject.gameObject);
			}
			
			//보유중 파편 정보 초기화
			SelectOwnedItemInfo = null;
			
			//최신 장착 슬롯 위치 초기화
			EquipCrestSlotIdx = -1;
			
			//버튼 상태 변경
			this.ButtonEnabled();
			
			//상태 변경
			this.RefreshStat();
		}
		
		// 크레스트 장착 해제 UI 버튼
		public void OnClickedWithdrawOK() 
		{
			// The response handler is assigned before the request so the reply reaches
			// UnEquipItemDelegate.
			HttpClient.ResponseDelegate = UnEquipItemDelegate;
			HttpClient.ReqUnEquipItem( OwnedCharInfo.OwnedCharInfoIdx, SelectEquipItemInfo.OwnedCrestItemInfoIdx );
		}
		
		// 장착된 크레스트 장착 해제 UI 버튼 이벤트 함수
		void UnEquipItemDelegate(StringBuilder IncomingData)
		{
			// 수신 정보에 대한 역직렬화
			UnEquipItemResponse response = JsonConvert.DeserializeObject<UnEquipItemResponse>(IncomingData.ToString());

			// Only a response that passes the error check runs the withdraw success path.
			if (HudCtrl.HttpResponseErrorCheck(response))
				SuccessedWithdrawCrest(response);
		}

		// 장착된 크레스트 장착 해제 대해 성공
		void SuccessedWithdrawCrest(UnEquipItemResponse response)
		{
			//장착 해제 처리
			CrestFrameObject.RemoveCrest( SelectEquipFormObject );
			// The crest leaves the frame before its object is destroyed.
			Destroy(SelectEquipFormObject.gameObject);
			SelectEquipFormObject = null;

			//보유중인 크레스트 및 장착된 상태 정리
			NetworkPlayer.EquippedCrestItem.Remove(SelectEquipItemInfo);
			// The crest returns to the owned list; CrestSortTypeChange below re-sorts and rebuilds
			// the list so it appears in sort order.
			OwnedCrestItemInfoList.Add(SelectEquipItemInfo);
			
			//캐릭터 정보에 장착된 크레스트 해제
			HHGameHUDHelper.UnequipCrest(ref OwnedCharInfo, SelectEquipItemInfo);
			NetworkPlayer.UpdateOwnedCharInfo(OwnedCharInfo);
			NetworkPlayer.OwnedCrestItem = OwnedCrestItemInfoList;
			SelectEquipItemInfo = null;

			//리스트 새로 고침
			CrestSortTypeChange();
			
			RefreshEquipItemInfo();
			
			//버튼 상태 변경
			this.ButtonEnabled();
						
			//상태 변경
			this.RefreshStat();
		}

		#endregion
		#region @@@ 리스트 정렬 @@@

		private void InitSort()
		{
			// Buttons whose name contains Grade or Stat get their SortObject; any other button
			// passes null, which the handler ignores.
			UIButton[] btns = CrestSortRoot.gameObject.GetComponentsInChildren<UIButton>();
			for (int i = 0; i < btns.Length; i++)
			{
				SortObject sortObj = null;
				if (btns[i].name.Contains("Grade"))
				{
					CrestSortGradeObj.root = btns[i].transform;
					sortObj = CrestSortGradeObj;
				}
				else if (btns[i].name.Contains("Stat"))
				{
					CrestSortStatObj.root = btns[i].transform;
					sortObj = CrestSortStatObj;
				}
				btns[i].onClick.AddDelegateExt(CrestSortValueChanged, sortObj);
			}

			// The default stat order follows the character's main stat; any other MSTAT value
			// keeps STR order.
			switch ((MainStatType)CharInfo.MSTAT)
			{
			case MainStatType.STR: SortStatPriority = (int)eSortType.STR_Priority; break;
			case MainStatType.DEX: SortStatPriority = (int)eSortType.DEX_Priority; break;
			case MainStatType.WIS: SortStatPriority = (int)eSortType.WIS_Priority; break;
			}
			// Sorts and rebuilds the list once, which also sets both button labels.
			this.CrestSortTypeChange();
		}

		public void CrestSortValueChanged(object arg)
		{
			// Grade toggles between ascending and descending; Stat steps to the next stat order,
			// wrapping from WIS back to STR.
			SortObject sortObj = (SortObject)arg;
			if (null == sortObj)
				return;

			//정렬 기준 변경
			if (sortObj == CrestSortGradeObj) GradeAscend = !GradeAscend;
			else if (sortObj == CrestSortStatObj) SortStatPriority += (int)eSortType.STR_Priority;

			//리스트 다시 구성
			this.CrestSortTypeChange();
			
			//짜증나는 연타 방지용
			SortButtonEnabled(false);
		}

		//정렬 기준이 변경되면 해당 내용 리스트 정보를 갱신한다.
		protected void CrestSortTypeChange()
		{
			//정렬 기준값 변경
			CrestSortGradeObj.label = string.Format("{0}{1}",
				strGradeOrder,
				GradeAscend ? strUpArrow : strDownArrow);

			//정렬 처리
			switch ((eSortType)SortStatPriority)
			{
			// GradeAscend picks the ascending variant of each stat comparer, and the stat button
			// label shows the active stat order.
			case eSortType.STR_Priority:
				if (GradeAscend) OwnedCrestItemInfoList.Sort(new CrestInfoSTRAscendComparer());
				else OwnedCrestItemInfoList.Sort(new CrestInfoSTRComparer());
				CrestSortStatObj.label = strSTR_Priority; break;
			case eSortType.DEX_Priority:
				if(GradeAscend) OwnedCrestItemInfoList.Sort(new CrestInfoDEXAscendComparer());
				else OwnedCrestItemInfoList.Sort(new CrestInfoDEXComparer());
				CrestSortStatObj.label = strDEX_Priority; break;
			case eSortType.WIS_Priority:
				if(GradeAscend) OwnedCrestItemInfoList.Sort(new CrestInfoWISAscendComparer());
				else OwnedCrestItemInfoList.Sort(new CrestInfoWISComparer());
				CrestSortStatObj.label = strWIS_Priority; break;
			}
			//리스트 전체 갱신
			this.ResetScrollItem();
		}

		protected void SortButtonEnabled(bool enable)
		{
			// Disabling starts a 0.3 second lock that UpdateSort releases by calling this with
			// true.
			if (!enable)
				SortChangeDelay = 0.3f;

			if (CrestSortGradeObj != null)
				CrestSortGradeObj.enable = enable;
			if (CrestSortStatObj != null)
				CrestSortStatObj.enable = enable;
		}

		private void UpdateSort()
		{
			// Counts down only while the lock is active and re-enables both sort buttons when it
			// runs out.
			if (SortChangeDelay <= 0.0f)
				return;
			SortChangeDelay -= Time.deltaTime;
			if (SortChangeDelay <= 0.0f)
				SortButtonEnabled(true);
		}

		#endregion
	}
}
