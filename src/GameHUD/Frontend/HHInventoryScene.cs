/*
 * Builds the inventory screen's item lists from the network player's owned items and crests, and
 * shows the selected tab's list in a pooled, virtualized scroll view. InitItemList fills three
 * lists (crests, soul stones, other items), and ActiveList picks one by the current tab.
 * UpdateScroll runs each frame and moves a fixed pool of line objects between DisableObject and
 * EnableObject so only visible rows are bound. The crest list is re-sorted through two sort
 * buttons. Selecting a slot fills the detail panel. Sell, bulk-sale and slot-purchase popups call
 * back into this class to rebuild the lists, scroll and counters.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// Init must build the data lists before the scroll template and crest sort. InitCrestSort ends
	/// in ResetScroll, which divides by ChildCount, and ChildCount is only set once
	/// InitItemList(Transform) has read the line template.
	/// </summary>
	public class HHInventoryScene : HHFrontendBase
	{
		/// <summary>
		/// The tab that is active is found by matching these names inside tab object names. Crest,
		/// SoulStone and Etc also line up numerically with InventoryItemData.ItemType (1, 2, 3),
		/// which OnClicked_Sell relies on when it casts.
		/// </summary>
		public enum eInventoryType
		{
			All,
			Crest,
			SoulStone,
			Etc,
		}
		/// <summary>
		/// 이미 관리되고 있는 아이템 종류별 갯수 제한
		/// </summary>
		static int _Inventory_CrestSlotMaxCount = 0;
		/// <summary>
		/// Both limits are cached in statics and shared by every instance. Zero means "not loaded
		/// yet", so a configured value of 0 is looked up again on every read.
		/// </summary>
		static int _MaxEtcItemCount = 0;
		/// <summary>
		/// Reads the fixed-data entry once. It falls back to 50000 when the entry is missing.
		/// </summary>
		public static int MaxEtcItemCount
		{
			get
			{
				if (_MaxEtcItemCount == 0)
				{
					var data = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("Inventory_EtcItemMaxCount");
					if (data != null)
						_MaxEtcItemCount = data.IntValue;
					else
						_MaxEtcItemCount = 50000;
				}

				return _MaxEtcItemCount;
			}
		}
		/// <summary>
		/// Same lazy pattern as MaxEtcItemCount, with a fallback of 400.
		/// OnClicked_CrestSlotPurchase compares this cap against the player's current crest slot
		/// count.
		/// </summary>
		public static int Inventory_CrestSlotMaxCount
		{
			get
			{
				if (_Inventory_CrestSlotMaxCount == 0)
				{
					var data = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("Inventory_CrestSlotMaxCount");
					if (data != null)
						_Inventory_CrestSlotMaxCount = data.IntValue;
					else
						_Inventory_CrestSlotMaxCount = 400;
				}

				return _Inventory_CrestSlotMaxCount;
			}
		}
		#region ===== Member Variable =====
		/// <summary>
		/// Null while nothing is selected. SetItemInfo sets it, and the Use/Sell handlers and popup
		/// callbacks read it.
		/// </summary>
		private InventoryItemData SelectItem;
		/// <summary>
		/// Starts on Crest, so ActiveList shows crests until a tab change is handled.
		/// </summary>
		private eInventoryType InvType = eInventoryType.Crest;
		private List<InventoryItemData> ItemList_Crest = new List<InventoryItemData>();
		private List<InventoryItemData> ItemList_SoulStone = new List<InventoryItemData>();
		private List<InventoryItemData> ItemList_Etc = new List<InventoryItemData>();
		/// <summary>
		/// Overwritten for every toggle in InitTap, so the last toggle's group wins. This assumes
		/// all tab toggles share one group.
		/// </summary>
		private int tapGroupIndex = 0;
		#endregion

		#region ===== Scroll =====
		/// <summary>
		/// Height of one row in scroll units, read once from the line container. Every row index to
		/// position conversion divides or multiplies by it.
		/// </summary>
		private float ScrollItemGap = 0;
		/// <summary>
		/// Visible height of the scroll panel. It sets how many rows past the top are bound and the
		/// minimum content height.
		/// </summary>
		private float ScrollSizeHeight = 0;
		/// <summary>
		/// Number of item slots per line, taken from the template line. An ActiveList index k sits
		/// on line k / ChildCount.
		/// </summary>
		private int ChildCount = 0;
		private Transform _ScrollRoot = null;
		/// <summary>
		/// Last top edge seen by UpdateScroll, so rows are only rebound when the scroll position
		/// actually changes.
		/// </summary>
		private float OldScrollRectTop = 0;
		private Texture texEmpty = null;

		/// <summary>
		/// The two lists split one fixed pool of LineObjects. EnableObject holds lines bound to a
		/// row index, and DisableObject holds free lines. A line is always in exactly one of them,
		/// and the pool never grows beyond the template's line count.
		/// </summary>
		private List<LineObject> EnableObject = new List<LineObject>();
		private List<LineObject> DisableObject = new List<LineObject>();
		public HHUILabel lblItemCount;
		private string LocalText_CrestCount;
		private string LocalText_SoulStoneCount;
		private string LocalText_EtcCount;

		/// <summary>
		/// A flattened view of one owned item or crest for display. ItemType is 1 for crests, 2 for
		/// soul stones and 3 for other items. Crest-only fields stay 0 for other items.
		/// </summary>
		public class InventoryItemData
		{
			public long OwnedIdx;
			public string ItemCode;
			public int ItemType;
			public string Name;
			public string Description;
			public int Count;
			public string ThumbImg;

			//Price
			public int Price;
			public int EnchantLv;
			public int StatType;
			public int ItemGrade;
			public int CrestFormType;
			public int CrestItemType;
		}
		/// <summary>
		/// Cached widgets of one slot in a scroll line. The name property is null-tolerant and is
		/// used to store the slot's ActiveList index.
		/// </summary>
		public class ItemListObject
		{
			public GameObject root;
			public UITexture texIcon;
			public UISprite IconFrame;
			public UILabel lblCount;
			public UISprite ItemGrade;
			public string name
			{
				get
				{
					if (root == null) return string.Empty;
					return root.name;
				}
				set
				{
					if (root == null) return;
					root.name = value;
				}
			}
			public UIButton button;
		}
		/// <summary>
		/// One pooled row of slots. line is the row index it is currently bound to, and Location
		/// places it in the scroll content.
		/// </summary>
		public class LineObject
		{
			public GameObject root;
			public ItemListObject[] Objects;
			public int line;

			public Vector3 Location
			{
				get
				{
					if (root == null) return Vector3.zero;
					return root.transform.localPosition;
				}
				set
				{
					if (root == null) return;
					root.transform.localPosition = value;
				}
			}
		}
		#endregion

		#region ===== Crest Sort ===== 
		/// <summary>
		/// Seconds left before the sort buttons are re-enabled after a click. UpdateSort counts it
		/// down.
		/// </summary>
		private float SortChangeDelay = 0;
		public GameObject CrestSortRoot;
		private bool GradeAscend = false;
		private SortObject CrestSortGradeObj = new SortObject();
		private SortObject CrestSortStatObj = new SortObject();
		/// <summary>
		/// Holds a value from 1 to 3 matching eSortType.STR_Priority..WIS_Priority. It starts at
		/// STR.
		/// </summary>
		private int _SortStatPriority = (int)eSortType.STR_Priority;
		private string _strUpArrow = string.Empty;
		private string _strDownArrow = string.Empty;
		private string _strGradeOrder = string.Empty;
		private string _strSTR_Priority   = string.Empty;
		private string _strDEX_Priority = string.Empty;
		private string _strWIS_Priority = string.Empty;

		enum eSortType
		{
			None,
			STR_Priority,
			DEX_Priority,
			WIS_Priority
		}
		/// <summary>
		/// Client 에서만 관리되는 Value.
		/// 실제 데이터에 영향 주지는 않고 표시(정렬)용
		/// </summary>
		public int SortStatPriority 
		{ 
			get
			{
				return _SortStatPriority;
			}
			// Wraps instead of clamping: setting 4 becomes 1 and setting 0 becomes 3. This lets
			// CrestSortValueChanged cycle STR → DEX → WIS → STR with ++.
			set
			{
				_SortStatPriority = value;
				if (_SortStatPriority < 1) _SortStatPriority = 3;
				else if (_SortStatPriority > 3) _SortStatPriority = 1;
			}		
		}

		/// <summary>
		/// Wraps a sort button's transform. It lazily finds the child UILabel for its caption and
		/// the BoxCollider used to block clicks.
		/// </summary>
		public class SortObject
		{
			public Transform root;
			private UILabel _label;
			public string name
			{
				get { return root.name; }
				set { root.name = value; }
			}
			public string label
			{
				get
				{
					if (_label == null && root != null) _label = root.GetComponentInChildren<UILabel>();
					return _label == null ? string.Empty : _label.text;
				}
				set
				{
					if (_label == null && root != null) _label = root.GetComponentInChildren<UILabel>();
					if (_label != null) _label.text = value;
				}
			}
			BoxCollider boxCollider;
			public bool enable
			{
				get
				{
					if (boxCollider == null && root != null) boxCollider = root.GetComponent<BoxCollider>();
					return boxCollider.enabled;
				}
				set
				{
					if (boxCollider == null && root != null) boxCollider = root.GetComponent<BoxCollider>();
					boxCollider.enabled = value;
				}
			}
		}
    #region Language Check
		/// <summary>
		/// Each localized caption is fetched on first use and cached. While the lookup returns
		/// nothing or an empty string, it is retried on every read.
		/// </summary>
		string strUpArrow
		{
			get
			{
				if (string.IsNullOrEmpty(_strUpArrow))
				{
					Archetype.HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText("UP_ARROW");
					if (data != null) _strUpArrow = data.TextValue;
				}
				return _strUpArrow;
			}
		}
		string strDownArrow
		{
			get
			{
				if (string.IsNullOrEmpty(_strDownArrow))
				{
					Archetype.HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText("DOWN_ARROW");
					if (data != null) _strDownArrow = data.TextValue;
				}
				return _strDownArrow;
			}
		}
		string strGradeOrder
		{
			get
			{
				if (string.IsNullOrEmpty(_strGradeOrder))
				{
					Archetype.HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText("GRADE");
					if (data != null) _strGradeOrder = data.TextValue;
				}
				return _strGradeOrder;
			}
		}
		string strSTR_Priority
		{
			get
			{
				if (string.IsNullOrEmpty(_strSTR_Priority))
				{
					Archetype.HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText("STR_Priority");
					if (data != null) _strSTR_Priority = data.TextValue;
				}
				return _strSTR_Priority;
			}
		}
		string strDEX_Priority
		{
			get
			{
				if (string.IsNullOrEmpty(_strDEX_Priority))
				{
					Archetype.HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText("DEX_Priority");
					if (data != null) _strDEX_Priority = data.TextValue;
				}
				return _strDEX_Priority;
			}
		}
		string strWIS_Priority
		{
			get
			{
				if (string.IsNullOrEmpty(_strWIS_Priority))
				{
					Archetype.HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText("WIS_Priority");
					if (data != null) _strWIS_Priority = data.TextValue;
				}
				return _strWIS_Priority;
			}
		}
    
    #endregion
		#endregion
		/// <summary>
		/// Sprite used for the frame of non-crest items and for the empty detail panel. Crest
		/// frames are built from the grade instead.
		/// </summary>
		string defaultItemFrame = "SliceFrame04";
		#region ===== UI Binder ===== 
		
		public UITexture texIcon;
		public UISprite IconFrame;
		public Transform GradeRoot;
		public UILabel lblName;
        public UILabel lblCount;
		public UILabel lblDescription;
		public UILabel lblPrice;
		public GameObject goPriceIcon;
		public UIButton btnUse;
		public UIButton btnSell;

		public GameObject UseItemPrefab;
		public GameObject SellItemPrefab;
		public GameObject CrestSaleByBulkPrefab;

		public UIButton btnSlotPurchase;
		private HHPopupMessage SlotPurchasePopup;
		private cgt_ShopItemInfo CrestSlotItemData;

		#endregion

		#region ===== Member Function =====
		private void Start()
		{
			Init();
		}
		/// <summary>
		/// Scrolling and the sort-button cooldown are both polled every frame. There are no scroll
		/// events.
		/// </summary>
		private void Update()
		{
			UpdateScroll();
			UpdateSort();
		}
		private void Init()
		{
			InitItemList();

			Transform tr = NxActorBase.FindObjectByNameBFS(transform, "Tap");
			if (tr != null)
			{
				InitTap(tr);
			}

			tr = NxActorBase.FindObjectByNameBFS(transform, "ItemList");
			if (tr != null)
			{
				InitItemList(tr);
			}

			ClearItemInfo();
			// Must run after the scroll template is built, because it triggers the first sort and
			// ResetScroll.
			InitCrestSort();

			SetInvenItemCount();
		}
		/// <summary>
		/// All has no list of its own, so it falls back to the crest list, as does any other value.
		/// </summary>
		private List<InventoryItemData> ActiveList
		{
			get
			{
				if (InvType == eInventoryType.Crest) return ItemList_Crest;
				if (InvType == eInventoryType.SoulStone) return ItemList_SoulStone;
				if (InvType == eInventoryType.Etc) return ItemList_Etc;
				return ItemList_Crest;
			}
		}
		/// <summary>
		/// Rebuilds all three lists from scratch out of the player's owned inventory and crests.
		/// With no network player, all lists stay empty.
		/// </summary>
		private void InitItemList()
		{
			ItemList_Crest.Clear();
			ItemList_SoulStone.Clear();
			ItemList_Etc.Clear();
			if (NetworkPlayer == null) return;

			List<OwnedInventoryItemInfo> OwnedInvenItem = NetworkPlayer.OwnedInventoryItems;
			for (int i = 0, Count = OwnedInvenItem.Count; i < Count; ++i)
			{
				// Stacks with a count of zero or less are not shown at all.
				if (OwnedInvenItem[i].Count <= 0) continue;
				// Raw item type 12 marks a soul stone. Everything else that isn't a crest goes to
				// the Etc list with ItemType 3.
				bool isSoulStone = OwnedInvenItem[i].ItemType == 12;
				
				InventoryItemData item = new InventoryItemData();
				item.ItemType = isSoulStone ? 2 : 3;

				item.Count = OwnedInvenItem[i].Count;
				item.OwnedIdx = OwnedInvenItem[i].OwnedItemInfoIdx;
				item.ItemCode = OwnedInvenItem[i].ItemCode;
				item.Name = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(item.ItemCode);
				item.Description = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextDesctiprion(item.ItemCode);
				// Price and thumbnail come from the persistent item table first, then from the
				// consumable table. If neither knows the code, Price stays 0 and ThumbImg stays
				// null. When a table entry has no thumbnail, the item code itself is used as the
				// image name.
				var data = ArchetypeDataMgr.GetPlayPersistentItemInfo(item.ItemCode);
				
				if (data != null)
				{
					item.Price = data.Sell;
					item.ThumbImg = string.IsNullOrEmpty(data.ThumbImg) ? item.ItemCode : data.ThumbImg;
				}
				else
				{
					var consum = ArchetypeDataMgr.GetPlayConsumableItemInfo(item.ItemCode);
					if (consum != null)
					{
						item.Price = consum.Sell;
						item.ThumbImg = string.IsNullOrEmpty(consum.ThumbImg) ? item.ItemCode : consum.ThumbImg;
					}
				}

				if (isSoulStone)
					ItemList_SoulStone.Add(item);
				else
					ItemList_Etc.Add(item);
			}

			// Each crest is a separate entry with Count 1. Its sell price comes from the enchant
			// table keyed by grade and enchant level.
			List<HHCrestItemInfo> OwnedCrest = NetworkPlayer.OwnedCrestItem;
			for (int i = 0, Count = OwnedCrest.Count; i < Count; ++i)
			{
				InventoryItemData item = new InventoryItemData();
				item.ItemType = 1;
				item.Count = 1;
				item.OwnedIdx = OwnedCrest[i].OwnedCrestItemInfoIdx;
				item.ItemCode = OwnedCrest[i].ItemCode;
				item.EnchantLv = OwnedCrest[i].EnchantLv;
				item.StatType = OwnedCrest[i].StatType;
				item.ItemGrade = OwnedCrest[i].ItemGrade;
				item.CrestFormType = OwnedCrest[i].CrestFormType;
				item.CrestItemType = OwnedCrest[i].CrestItemType;

				item.Name = HHGameHUDHelper.GetCrestFormName(OwnedCrest[i]);
				item.Description = HHGameHUDHelper.GetCrestItemDescription(OwnedCrest[i], 0);
				var data = ArchetypeDataMgr.GetCrestEnchantMiscInfo(OwnedCrest[i].ItemGrade, OwnedCrest[i].EnchantLv);
				if (data != null)
				{
					item.Price = data.SellPrice;
				}

				ItemList_Crest.Add(item);
			}
		}
		/// <summary>
		/// Every tab toggle calls OnChangedType by name. The group index is kept so the active
		/// toggle can be looked up later.
		/// </summary>
		private void InitTap(Transform trRoot)
		{
			UIToggle[] toggles = trRoot.GetComponentsInChildren<UIToggle>();
			for (int i = 0; i < toggles.Length; i++)
			{
				tapGroupIndex = toggles[i].group;
				toggles[i].onChange.Add(new EventDelegate(this, "OnChangedType"));
			}
		}
		/// <summary>
		/// Toggle change events also fire for the toggle being switched off. The value check
		/// ignores those and handles only the newly active tab.
		/// </summary>
		public void OnChangedType()
		{
			UIToggle activeTab = UIToggle.GetActiveToggle(this.tapGroupIndex);
			if (activeTab == null || activeTab.value == false) return;

			// Matches by substring in the order All, Crest, SoulStone, Etc. If a name matches none
			// of them, InvType keeps its previous value.
			if (activeTab.name.Contains(eInventoryType.All.ToString()))
				InvType = eInventoryType.All;
			else if (activeTab.name.Contains(eInventoryType.Crest.ToString()))
				InvType = eInventoryType.Crest;
			else if (activeTab.name.Contains(eInventoryType.SoulStone.ToString()))
				InvType = eInventoryType.SoulStone;
			else if (activeTab.name.Contains(eInventoryType.Etc.ToString()))
				InvType = eInventoryType.Etc;
			
			// Sort buttons only apply to crests, so they are hidden on every other tab, including
			// All, even though All shows the crest list.
			if (InvType == eInventoryType.Crest)
				CrestSortRoot.SetActive(true);
			else
				CrestSortRoot.SetActive(false);

			// Returns the scroll to the top, rebinds the new list and selects its first entry.
			// SetItemInfo(0) clears the panel when the list is empty.
			ResetScroll();
			SetItemInfo(0);
			SetInvenItemCount();
		}
		/// <summary>
		/// Finds the scroll panel, records its visible height and builds the line pool from the
		/// panel's first child. That child's own children are the template lines.
		/// </summary>
		private void InitItemList(Transform trRoot)
		{
			Transform tr = NxActorBase.FindObjectByNameBFS(trRoot, "ScrollList");
			if (tr != null)
			{
				ScrollRoot = tr;

				var panel = tr.GetComponent<UIPanel>();
				if (panel != null)
				{
					ScrollSizeHeight = panel.GetViewSize().y;
				}

				InitItem(tr.GetChild(0));
			}
		}
		/// <summary>
		/// The argument is converted to an integer and used as an ActiveList index. SetScrollObject
		/// names each slot with that index when binding it.
		/// </summary>
		public void OnClickedItem(object arg)
		{
			string buttonname = (string)arg;

			int index = buttonname.ToIntegerEx();
			SetItemInfo(index);
		}
		/// <summary>
		/// Each child of root becomes a pooled LineObject, and each of its children a slot. All
		/// slots start hidden in DisableObject. ChildCount ends up as the child count of the last
		/// line, so all lines are expected to have the same number of slots.
		/// </summary>
		protected void InitItem(Transform root)
		{
			int lineCount = root.childCount;
			for (int i = 0; i < lineCount; ++i)
			{
				Transform line = root.GetChild(i);

				LineObject lineObj = new LineObject();
				lineObj.root = line.gameObject;

				ChildCount = line.childCount;
				lineObj.Objects = new ItemListObject[ChildCount];
				for (int j = 0; j < ChildCount; ++j)
				{
					ItemListObject obj = new ItemListObject();
					obj.root = line.GetChild(j).gameObject;
					obj.IconFrame = obj.root.GetComponent<UISprite>();
					obj.button = obj.root.GetComponentInChildren<UIButton>();
					// Registers the click handler once per slot. The slot's name changes with
					// rebinding, so one handler serves whatever item the slot currently shows.
					obj.button.onClick.AddDelegateExt(OnClickedItem, obj.button, typeof(string), "name");

					Transform tr = NxActorBase.FindObjectByNameBFS(obj.root.transform, "texIcon");
					if (tr != null)
						obj.texIcon = tr.GetComponent<UITexture>();
					tr = NxActorBase.FindObjectByNameBFS(obj.root.transform, "lblCount");
					if (tr != null)
						obj.lblCount = tr.GetComponent<UILabel>();
					tr = NxActorBase.FindObjectByNameBFS(obj.root.transform, "Rank");
					if (tr != null)
						obj.ItemGrade = tr.GetComponent<UISprite>();
					
					lineObj.Objects[j] = obj;
					obj.root.SetActive(false);
				}
				DisableObject.Add(lineObj);

				// The gap is read once from the line container's height, before RefreshScroll or
				// ResetScroll resize that same widget.
				if (ScrollItemGap == 0)
					ScrollItemGap = lineObj.root.transform.parent.GetComponent<UIWidget>().height;
			}
		}
		/// <summary>
		/// Falls back to searching child panels whose name contains "List" when nothing was
		/// assigned. If several match, the last one found is kept.
		/// </summary>
		private Transform ScrollRoot
		{
			get
			{
				if (_ScrollRoot == null)
				{
					UIPanel[] panels = GetComponentsInChildren<UIPanel>();
					foreach (var panel in panels)
					{
						if (panel.name.Contains("List"))
						{
							ScrollRoot = panel.transform;
						}
					}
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
		/// The top edge is the root's local y minus half a row. With a gap of 100 and a root y of
		/// 250, the top is 200, which is row 2.
		/// </summary>
		private float ScrollRectTop
		{
			get { return ScrollRootLocation.y - ScrollItemGap * 0.5f; }
		}
		/// <summary>
		/// Bottom edge is the top plus the visible height plus half a row. With top 200, view 400
		/// and gap 100, the bottom is 650, so rows 2 to 6 are bound.
		/// </summary>
		private float ScrollRectBottom
		{
			get { return ScrollRectTop + ScrollSizeHeight + ScrollItemGap * 0.5f; }
		}
		/// <summary>
		/// Binds one free pooled line to row line, if that row has any items, is not already bound,
		/// and a free line exists. Otherwise it does nothing.
		/// </summary>
		protected void SetScrollObject(int line)
		{
			int fromKey = line * ChildCount;
			if (ActiveList.Count <= fromKey) return;

			// Rows already on screen are left untouched, so callers can safely request a whole
			// range repeatedly.
			foreach (var list in EnableObject)
				if (list.line == line)
					return;

			// With the pool exhausted, the row stays unbound. This happens when the visible range
			// spans more rows than the template provides.
			LineObject lineObj = DisableObject.FirstOrDefaultExt();
			if (lineObj == null) return;
		
			lineObj.line = line;
			lineObj.root.SetActive(true);
			DisableObject.Remove(lineObj);
			EnableObject.Add(lineObj);

			// Rows stack downward from the content origin, one gap apart. Row 3 with a gap of 100
			// sits at y = -300.
			lineObj.Location = Vector3.down * (line * ScrollItemGap);

			for (int i = 0; i < lineObj.Objects.Length; ++i)
			{
				int key = fromKey + i;
				if (ActiveList.Count <= key) continue;

				var item = lineObj.Objects[i];
				item.root.SetActive(true);
				// The slot's name is set to its list index so OnClickedItem can map a click back
				// to ActiveList. Slots past the end of the list stay hidden because they were
				// deactivated when the line was pooled.
				item.name = key.ToString();

				// Crests show a grade-based frame and grade badge and no count. Other items show
				// the default frame, their thumbnail and a stack count.
				if (ActiveList[key].ItemType == 1)	// Crest
				{
					int grade = HHHelper.ItemCodeToGrade(ActiveList[key].ItemCode);
					
					NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon(ActiveList[key].ItemCode, ref item.texIcon);
					item.IconFrame.spriteName = string.Format("CrestFrame{0:00}", grade);
					item.button.normalSprite = string.Format("CrestFrame{0:00}", grade);
					item.ItemGrade.gameObject.SetActive(true);
					item.ItemGrade.spriteName = string.Format("Grade{0}", grade);
					item.ItemGrade.MakePixelPerfectRetainScale();
					item.lblCount.gameObject.SetActive(false);
				}
				else
				{
					NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(ActiveList[key].ThumbImg, ref item.texIcon);
					item.IconFrame.spriteName = defaultItemFrame;
					item.button.normalSprite = defaultItemFrame;
					item.lblCount.gameObject.SetActive(true);
					item.lblCount.text = ActiveList[key].Count.ToString();
					item.ItemGrade.gameObject.SetActive(false);
				}
			}
		}
		/// <summary>
		/// Recomputes the visible row range only when the top edge has moved. Lines that left the
		/// range go back to the pool, and missing rows are bound.
		/// </summary>
		protected void UpdateScroll()
		{
			float top = ScrollRectTop;
			// Exact float comparison is used as a cheap "not scrolled" test. Any movement at all
			// triggers a recompute.
			if (OldScrollRectTop == top) return;
			OldScrollRectTop = top;

			int from = Mathf.Max(0, (int)(top / ScrollItemGap));
			int to = (int)(ScrollRectBottom / ScrollItemGap);

			int firstLine = int.MaxValue;
			int lastLine = int.MinValue;
			// When no lines are active, every line in the visible range from..to is filled.
			if (EnableObject.Count == 0)
			{
				for (int i = from; i <= to; ++i)
					SetScrollObject(i);
			}
			else
			{
				for (int i = 0; i < EnableObject.Count; ++i)
				{
					int line = EnableObject[i].line;
					if (from > line || line > to)
					{
						DisableScrollObject(i);
						// DisableScrollObject removes entry i from EnableObject, shifting later
						// entries down. The index steps back so the shifted entry is not skipped.
						--i;
					}
					else 
					{
						if (firstLine > line) firstLine = line;
						if (lastLine < line) lastLine = line;
					}
				}

				// Rebinds only when the remaining lines don't span exactly from..to. If every line
				// was removed, firstLine stays int.MaxValue and the range is always refilled.
				if (from != firstLine || lastLine != to)
				{
					for (int i = from; i <= to; ++i)
						SetScrollObject(i);
				}
			}
		}
		/// <summary>
		/// Rebinds the current list without moving the scroll position, and resizes the content for
		/// the new item count.
		/// </summary>
		protected void RefreshScroll()
		{
			ClearScrollObject();

			// Ceiling division: 11 items with 5 per line gives 2 + 1 = 3 lines.
			int lineCountMax = ActiveList.Count / ChildCount + (ActiveList.Count % ChildCount == 0 ? 0 : 1);

			UIWidget mainWidget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
			if (mainWidget != null)
			{
				mainWidget.height = (int)(ScrollItemGap * (lineCountMax - 1) + ScrollItemGap * 0.5f); 
			}

			// Keeps the content at least as tall as the view minus half a row. With 3 lines and a
			// gap of 100, the height would be 250, and a 400 view raises it to 350.
			if (mainWidget.height < ScrollSizeHeight)
			{
				mainWidget.height = (int)(ScrollSizeHeight - ScrollItemGap * 0.5f);
			}

			// Syncs the cached top so the next UpdateScroll does not immediately redo the binding
			// done below.
			OldScrollRectTop = ScrollRectTop;

			int from = Mathf.Max(0, (int)(OldScrollRectTop / ScrollItemGap));
			int to = (int)(ScrollRectBottom / ScrollItemGap);
			for (int i = from; i <= to; ++i)
				SetScrollObject(i);
		}
		/// <summary>
		/// Same as RefreshScroll, but first drags the scroll view back to the top. It is used after
		/// tab changes, sorting and bulk sales.
		/// </summary>
		protected void ResetScroll()
		{
			ClearScrollObject();
			ResetScrollPosition();

			int lineCountMax = ActiveList.Count / ChildCount + (ActiveList.Count % ChildCount == 0 ? 0 : 1);

			UIWidget mainWidget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
			if (mainWidget != null)
			{
				mainWidget.height = (int)(ScrollItemGap * (lineCountMax - 1) + ScrollItemGap * 0.5f);
			}

			if (mainWidget.height < ScrollSizeHeight)
			{
				mainWidget.height = (int)(ScrollSizeHeight - ScrollItemGap * 0.5f);
			}

			int from = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
			int to = (int)(ScrollRectBottom / ScrollItemGap);
			for (int i = from; i <= to; ++i)
				SetScrollObject(i);
		}
		/// <summary>
		/// Returns one bound line to the pool by its position in EnableObject. The caller must
		/// account for the removal when iterating.
		/// </summary>
		protected void DisableScrollObject(int index)
		{
			EnableObject[index].root.SetActive(false);
			foreach (var item in EnableObject[index].Objects)
			{
				item.root.SetActive(false);
			}
			DisableObject.Add(EnableObject[index]);
			EnableObject.RemoveAt(index);
		}
		/// <summary>
		/// Resets the drag amount, then moves the panel's vertical clip offset into the root's
		/// local position. This leaves clipOffset.y at zero while keeping the panel visually
		/// aligned.
		/// </summary>
		protected void ResetScrollPosition()
		{
			UIScrollView scrollView = GetComponentInChildren<UIScrollView>();
			if (scrollView != null)
			{
				scrollView.SetDragAmount(0, 0, false);
			}

			UIPanel panel = ScrollRoot.GetComponent<UIPanel>();
			Vector3 newLocation = ScrollRootLocation;
			float moveAmountY = panel.clipOffset.y;
			newLocation.y += moveAmountY;
			panel.clipOffset -= Vector2.up * moveAmountY;

			ScrollRootLocation = newLocation;
		}
		/// <summary>
		/// Returns every bound line to the pool and hides its slots. Afterwards, SetScrollObject
		/// will rebind any row.
		/// </summary>
		protected void ClearScrollObject()
		{
			foreach (var line in EnableObject)
			{
				line.root.SetActive(false);
				foreach (var obj in line.Objects)
				{
					obj.root.SetActive(false);
				}
				DisableObject.Add(line);
			}
			EnableObject.Clear();
		}

		/// <summary>
		/// Lazily loads the three count formats, then writes the label for the current tab. The
		/// crest format gets the crest count and the slot capacity. The others get only the count.
		/// On the All tab, the label is left unchanged.
		/// </summary>
		private void SetInvenItemCount()
		{
			if (string.IsNullOrEmpty(LocalText_CrestCount))
			{
				Archetype.HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText("CREST_OWEND_COUNT");
				if (data != null) LocalText_CrestCount = data.TextValue;
			}
			if (string.IsNullOrEmpty(LocalText_SoulStoneCount))
			{
				Archetype.HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText("SOUL_STONE_OWNED_COUNT");
				if (data != null) LocalText_SoulStoneCount = data.TextValue;
			}
			if (string.IsNullOrEmpty(LocalText_EtcCount))
			{
				Archetype.HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText("ETC_ITEM_OWNED_COUNT");
				if (data != null) LocalText_EtcCount = data.TextValue;
			}

			if (InvType == eInventoryType.Crest)
			{
				lblItemCount.text = string.Format(LocalText_CrestCount,  ActiveList.Count, NetworkPlayer.PlayerInfo.CrestItemInventorySlots);
			}
			else if (InvType == eInventoryType.SoulStone)
			{
				lblItemCount.text = string.Format(LocalText_SoulStoneCount, ActiveList.Count);
			}
			else if (InvType == eInventoryType.Etc)
			{
				lblItemCount.text = string.Format(LocalText_EtcCount, ActiveList.Count);
			}
		}
		/// <summary>
		/// Binds the buttons whose names contain "Grade" or "Stat" to their SortObjects. Any other
		/// button gets a null argument, which CrestSortValueChanged ignores.
		/// </summary>
		private void InitCrestSort()
		{
			UIButton[] buttons = CrestSortRoot.gameObject.GetComponentsInChildren<UIButton>();
			for (int i = 0; i < buttons.Length; i++)
			{
				SortObject buttonObj = null;
				if (buttons[i].name.Contains("Grade"))
				{
					CrestSortGradeObj.root = buttons[i].transform;
					buttonObj = CrestSortGradeObj;
				}
				else if (buttons[i].name.Contains("Stat"))
				{
					CrestSortStatObj.root = buttons[i].transform;
					buttonObj = CrestSortStatObj;
				}

				buttons[i].onClick.AddDelegateExt(CrestSortValueChanged, buttonObj);
			}
			
			// The initial call sets both captions and sorts the crest list with the defaults: STR
			// priority, GradeAscend false.
			CrestSortTypeChange(CrestSortStatObj);	// 초기 Invoke
		}
		/// <summary>
		/// Grade button toggles ascending/descending. Stat button cycles STR → DEX → WIS. Both
		/// buttons are then locked briefly to stop rapid re-sorting.
		/// </summary>
		public void CrestSortValueChanged(object arg)
		{
			var sortObj = arg as SortObject;
			if (sortObj == null) return;

			if (sortObj == CrestSortGradeObj)
			{
				GradeAscend = !GradeAscend;
			}
			else if (sortObj == CrestSortStatObj)
			{
				++SortStatPriority;
			}
			
			CrestSortTypeChange(sortObj);
			SortButtonEnabled(false);
		}
		/// <summary>
		/// Rewrites both captions, sorts ItemList_Crest with the comparer chosen by stat priority
		/// and GradeAscend, and rebinds from the top. The sort runs on the crest list regardless of
		/// the active tab.
		/// </summary>
		protected void CrestSortTypeChange(SortObject sortObj)
		{
			CrestSortGradeObj.label = string.Format("{0}{1}", strGradeOrder, GradeAscend ? strUpArrow : strDownArrow);
			switch ((eSortType)SortStatPriority)
			{
				case eSortType.STR_Priority:
					if (GradeAscend)
					{
						ItemList_Crest.Sort(new InvCrestInfoSTRAscendComparer());
					}
					else
					{
						ItemList_Crest.Sort(new InvCrestInfoSTRComparer());
					}
					CrestSortStatObj.label = strSTR_Priority;
					break;
				case eSortType.DEX_Priority:
					if (GradeAscend)
					{	
						ItemList_Crest.Sort(new InvCrestInfoDEXAscendComparer());
					}
					else
					{
						ItemList_Crest.Sort(new InvCrestInfoDEXComparer());
					}
					CrestSortStatObj.label = strDEX_Priority;
					break;
				case eSortType.WIS_Priority:
					if (GradeAscend)
					{
						ItemList_Crest.Sort(new InvCrestInfoWISAscendComparer());
					}
					else
					{
						ItemList_Crest.Sort(new InvCrestInfoWISComparer());
					}
					CrestSortStatObj.label = strWIS_Priority;
					break;
				default:
					break;
			}

			ResetScroll();
		}
		/// <summary>
		/// Disabling also starts the 0.3-second cooldown that UpdateSort uses to turn the buttons
		/// back on.
		/// </summary>
		protected void SortButtonEnabled(bool enable)
		{
			if (enable == false) SortChangeDelay = 0.3f;

			if (CrestSortGradeObj != null) CrestSortGradeObj.enable = enable;
			if (CrestSortStatObj != null) CrestSortStatObj.enable = enable;
		}
		private void UpdateSort()
		{
			if (SortChangeDelay <= 0) return;
			SortChangeDelay -= Time.deltaTime;
			if (SortChangeDelay <= 0)
			{
				SortButtonEnabled(true);
			}
		}

		/// <summary>
		/// An index outside ActiveList clears the selection and the panel. Otherwise, it fills the
		/// panel from that entry, and the Use button's caption follows the selection.
		/// </summary>
		private void SetItemInfo(int index)
		{
			if (index < 0 || ActiveList.Count <= index)
			{
				SelectItem = null;
				ClearItemInfo();
			}
			else
			{
				SelectItem = ActiveList[index];
				if (SelectItem.ItemType == 1)
				{
					lblCount.gameObject.SetActive(false);
					int Grade = HHHelper.ItemCodeToGrade(SelectItem.ItemCode);
					// Crest icons are drawn at 100×100 with a grade badge one depth above the
					// icon. Other items use 85×85 and show their count instead.
					texIcon.width = 100;
					texIcon.height = 100;

					NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon(SelectItem.ItemCode, ref texIcon);
					IconFrame.spriteName = string.Format("CrestFrame{0:00}", Grade);

					GradeRoot.gameObject.SetActive(true);
					HHGameHUDHelper.SetGradeIcon(GradeRoot, Grade, texIcon.depth + 1);
				}
				else
				{
					GradeRoot.gameObject.SetActive(false);
					texIcon.width = 85;
					texIcon.height = 85;

					NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(SelectItem.ItemCode, ref texIcon);
					IconFrame.spriteName = defaultItemFrame;
					lblCount.gameObject.SetActive(true);
					lblCount.text = SelectItem.Count.ToString();
				}

				lblName.text = SelectItem.Name;
				lblDescription.text = SelectItem.Description;
				goPriceIcon.SetActive(true);
				// Formats with thousands separators: a price of 12345 shows as "12,345".
				lblPrice.text = SelectItem.Price.ToString("#,##0");
				// Comparing with eInventoryType.Etc (3) disables Use for other items. Crests and
				// soul stones keep it enabled.
				if (SelectItem.ItemType == (int)eInventoryType.Etc)
				{
					btnUse.isEnabled = false;
				}
				else
				{
					btnUse.isEnabled = true;
				}
				btnSell.isEnabled = true;
			}

			// For crests, the Use button acts as bulk sale, so its caption is swapped to match. It
			// reverts to "USE" otherwise, including when nothing is selected.
			HHUILabel labelUse = btnUse.GetComponentInChildren<HHUILabel>();
			if (labelUse != null)
			{
				if (SelectItem != null && SelectItem.ItemType == 1)
				{
					labelUse.SetLocalizedText("SALE_BY_BULK");
				}
				else
				{
					labelUse.SetLocalizedText("USE");
				}
			}
		}
		/// <summary>
		/// Resets the detail panel to its empty state and disables Use and Sell, so the handlers
		/// below are only reachable with a selection.
		/// </summary>
		private void ClearItemInfo()
		{
			texIcon.mainTexture = null;
			HHGameHUDHelper.SetGradeIcon(GradeRoot, 0, 0);
			IconFrame.spriteName = defaultItemFrame;
			lblName.text = string.Empty;
			lblCount.gameObject.SetActive(false);
			lblDescription.text = string.Empty;
			lblPrice.text = string.Empty;
			goPriceIcon.SetActive(false);
			btnUse.isEnabled = false;
			btnSell.isEnabled = false;
		}

		/// <summary>
		/// Routes by item type: crests open bulk sale, soul stones go to squad management, and
		/// other items call UseItem_Etc, which has an empty body.
		/// </summary>
		public void OnClicked_Use()
		{
			if(SelectItem.ItemType == 1)
			{
				SaleByBulk_Crest();
			}
			if (SelectItem.ItemType == 2) UseItem_SoulStone();
			else if (SelectItem.ItemType == 3) UseItem_Etc();
		}
		/// <summary>
		/// Spawns the sell popup under the HUD popup root and hands it the selected item. It
		/// registers the callback that updates this screen when the popup closes.
		/// </summary>
		public void OnClicked_Sell()
		{
			NGUITools.AddChild(HudCtrl.popupRoot, SellItemPrefab);
            
            HHItemSellPopup.instance.ItemCode = SelectItem.ItemCode;
            HHItemSellPopup.instance.ItemType = (eInventoryType)SelectItem.ItemType;
            HHItemSellPopup.instance.OwnedItemIdx = SelectItem.OwnedIdx;
			HHItemSellPopup.instance.OwnedItemCount = SelectItem.Count;
			HHItemSellPopup.instance.EnchantLv = SelectItem.EnchantLv;
			HHItemSellPopup.ClosedItemSellPopupDelegate = ClosedItemSellPopupDelegate;
		}
		/// <summary>
		/// Crests are removed from the list and the selection and scroll reset to the top. For
		/// stackable items, the count is refreshed from the player's inventory by item code. A
		/// stack that drops to 0 is removed, and the entry now at the same index is selected while
		/// keeping the scroll position.
		/// </summary>
		private void ClosedItemSellPopupDelegate()
		{
			if (SelectItem.ItemType == 1) 
			{
				ActiveList.Remove(SelectItem);
				SetItemInfo(0);
				ResetScroll();
			}
			else
			{
				OwnedInventoryItemInfo info = NetworkPlayer.OwnedInventoryItems.Find(item => item.ItemCode.Equals(SelectItem.ItemCode));
				for (int i = 0, Count = ActiveList.Count; i < Count; ++i)
				{
					if (ActiveList[i] == SelectItem)
					{
						ActiveList[i].Count = info.Count;
						if (ActiveList[i].Count == 0)
						{
							ActiveList.RemoveAt(i);
						}
						SetItemInfo(i);
						RefreshScroll();
						break;
					}
				}
			}
			
			SetInvenItemCount();
		}
		/// <summary>
		/// Bulk sales can remove any number of crests, so all lists are rebuilt from the network
		/// player before rebinding.
		/// </summary>
		private void ClosedCrestSaleByBulkPopupDelegate()
		{
			InitItemList();
			ResetScroll();
			SetItemInfo(0);
			SetInvenItemCount();
		}
		/// <summary>
		/// The bulk-sale popup is parented to this scene's object and reports back through
		/// ClosedCrestSaleByBulkPopupDelegate.
		/// </summary>
		private void SaleByBulk_Crest()
		{
			if (CrestSaleByBulkPrefab == null) return;

			NGUITools.AddChild(gameObject, CrestSaleByBulkPrefab);
			HHCrestSaleByBulkPopup.ClosedItemSellPopupDelegate = ClosedCrestSaleByBulkPopupDelegate;
		}
		/// <summary>
		/// Stores the character ID linked to the stone, if any, in a static for the squad
		/// management scene. It passes the owned item index through the frontend controller, then
		/// switches to that scene.
		/// </summary>
		private void UseItem_SoulStone()
		{
			var data = ArchetypeDataMgr.GetItemNavigationInfo(SelectItem.ItemCode);
			if(data != null)
			{
				HHSquadManagementScene.SoulStonePopup_SelectCID = data.CID;
			}
			
			((HHFrontendController)HudCtrl).SelectOwnedItemInfoIdx = SelectItem.OwnedIdx;
			HudCtrl.sceneChangeSideMenu(GAMEHUD_SCENE.SQUAD_MANAGEMENT);	// 해당 캐릭터 정보창이 뜨고
		}
		private void UseItem_Etc()
		{
		}

		/// <summary>
		/// 장비슬롯 증가를 위한 구매
		/// </summary>
		public void OnClicked_CrestSlotPurchase()
		{
			// Only one purchase popup at a time. SlotPurchase_Cancel destroys its object, after
			// which Unity's null check on SlotPurchasePopup passes again.
			if (SlotPurchasePopup != null)
				return;

			// The shop item is resolved once and cached. Its code comes from fixed data, with a
			// built-in fallback code.
			if (CrestSlotItemData == null)
			{
				string itemCode = "IID0025";
				var data = ArchetypeDataMgr.GetGameFixedData("Inventory_CrestSlotItemCode");
				if (data != null) itemCode = data.StringValue;

				CrestSlotItemData = ArchetypeDataMgr.GetShopItemInfo(itemCode);
			}
			// The same popup shows one of three outcomes: shop item missing, slot cap already
			// reached, or a confirm/cancel prompt wired to the purchase handlers.
			SlotPurchasePopup = HudCtrl.NewMessageBox();

			if (CrestSlotItemData == null)
			{
				//Archetype 상의 정보가 없는 경우 단순 Popup
				SlotPurchasePopup.InitLocalizedText("PURCHASE_CREST_SLOT_PACK_FAILED", 8);
			}
			else if (Inventory_CrestSlotMaxCount <= NetworkPlayer.PlayerInfo.CrestItemInventorySlots)
			{
				//이미 넘은 경우 Popup
				SlotPurchasePopup.InitLocalizedText("PURCHASE_CREST_SLOT_PACK_FULL", 8);
			}
			else
			{
				SlotPurchasePopup.InitLocalizedText("PURCHASE_CREST_SLOT_PACK", 3);
				SlotPurchasePopup.AddDelegate(HHPopupMessage.eButtonType.Cancel, this.SlotPurchase_Cancel);
				SlotPurchasePopup.AddDelegate(HHPopupMessage.eButtonType.OK, this.SlotPurchase_OK);
			}

		}
		private void SlotPurchase_Cancel()
		{
			Destroy(SlotPurchasePopup.gameObject);
		}
		/// <summary>
		/// Sets the response callback before sending, so ResSlotPurchase handles this request's
		/// reply.
		/// </summary>
		private void SlotPurchase_OK()
		{
			//서버에 상점 구매요청
			HttpClient.ResponseDelegate = ResSlotPurchase;
			HttpClient.ReqShopInventoryPurchase(0, CrestSlotItemData.ItemIdx, CrestSlotItemData.ItemCode);
		}
		/// <summary>
		/// Handles the purchase reply by reusing the open popup. On failure, it shows the server's
		/// fault message. On success, it updates the slot count, refreshes wealth and counters, and
		/// shows a success message.
		/// </summary>
		private void ResSlotPurchase(StringBuilder IncomingData)
		{
			var response = JsonConvert.DeserializeObject<ShopInventoryPurchaseResponse>(IncomingData.ToString());

			if (!HudCtrl.HttpResponseErrorCheck(response, false))	//구매 실패
			{
				SlotPurchasePopup.Init(response.Fault.Message, 8);
			}
			else
			{
				// AfterSlots is written to the current PlayerInfo first. If the response carries a
				// full PlayerInfo, that object replaces it, and its slot count is what remains.
				NetworkPlayer.PlayerInfo.CrestItemInventorySlots = response.AfterSlots;
				if (response.PlayerInfo != null)
					NetworkPlayer.PlayerInfo = response.PlayerInfo;

				// The wealth display may not exist on this screen, hence the instance check before
				// refreshing the shown currency after payment.
				if (HHWealthInfo.instance != null)
					HHWealthInfo.instance.SetWealthInfo();

				SetInvenItemCount();

				SlotPurchasePopup.InitLocalizedText("PURCHASE_CREST_SLOT_PACK_SUCCESS", 8);
			}
		}
		#endregion
	}
}
