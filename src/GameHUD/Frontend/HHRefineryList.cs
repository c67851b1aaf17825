/*
 * Shows a scroll list of the player's crests and shape-change items for the refinery scene,
 * reusing a fixed pool of row objects as the list scrolls. Start calls Init, which reads the crest
 * and inventory lists from NetworkPlayer, builds the row pool from the scroll panel's template
 * children, wires the tab toggles and sort buttons, and only then sets isInitialized so Update
 * begins recycling rows and timing the sort lock. The menu tab set by the scene (Reinforce,
 * Combine, FormChange) and the list toggle (Owned, Equip, EtcItem) together choose which list
 * feeds the rows and which rows can be picked. Equip and Clear clicks ask the scene's callbacks
 * whether an item joins the selection. Sell clicks open a popup whose OK sends an HTTP request,
 * and its response edits the local lists and character stats. OnDestroy writes the crest lists
 * back to NetworkPlayer.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using Telnolor;
using Telnolor.Core;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Helper;
using static CYRATIA.Unity.Client.HHProtocol;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
public class HHRefineryList : HHFrontendBase
{
	//////////////////////////////////////////////////////////////////////
	#region Common

	private enum eListTap
	{
		/// <summary>
		/// CurrentListTap starts at None, so the first OnChangedTap call always sees a change and
		/// builds the rows.
		/// </summary>
		None = 0,
		/// <summary>
		/// These value names are matched as substrings of the toggle object names in InitListTap
		/// and OnChangedTap, so renaming either side stops that tab from being recognised.
		/// </summary>
		Owned,
		Equip,
		EtcItem,
	}

	/// <summary>
	/// Updated only by OnChangedTap from the active toggle of the group.
	/// </summary>
	private eListTap CurrentListTap;
	/// <summary>
	/// Changed only through TapChange, which ignores repeats and any call before Init; until then
	/// it holds the enum's default value.
	/// </summary>
	private HHRefineryScene.eRefineryTap CurrentMenuTap;
	/// <summary>
	/// The one shape-change item picked in the EtcItem tab. Row refreshes compare rows to it by
	/// reference to decide whether they show Clear instead of Equip.
	/// </summary>
	private OwnedShapeChangeItem SelectPlayEtcItemInfo;

	/// <summary>
	/// After InitCrestItemList this field refers to whatever list NetworkPlayer.OwnedCrestItem
	/// returned, so the Add and Remove calls here edit that list object.
	/// </summary>
	private List<HHCrestItemInfo> OwnedCrestItemInfoList = new List<HHCrestItemInfo>();
	private List<HHCrestItemInfo> EquipCrestItemInfoList = new List<HHCrestItemInfo>();
	/// <summary>
	/// Owned crests at or above CrestReinforce_MaxLevel. It is filled in InitCrestItemList,
	/// NewCrestInfo and UpdateCrestInfo, and it is the only source of rows while the Combine menu
	/// is open.
	/// </summary>
	private List<HHCrestItemInfo> CombineCrestItemInfoList = new List<HHCrestItemInfo>();
	/// <summary>
	/// Crests the scene's callback accepted. Its first entry's grade limits Combine picks and sets
	/// the FormChange cost lookup in SetScrollObject_PlayEtcItem.
	/// </summary>
	private List<HHCrestItemInfo> SelectCrestInfoList = new List<HHCrestItemInfo>();

	/// <summary>
	/// Rebuilt by InitEtcItemList from inventory entries that have the item type checked there and
	/// a positive count.
	/// </summary>
	private List<OwnedShapeChangeItem> OwnedShapeChangeItem = new List<OwnedShapeChangeItem>();

	/// <summary>
	/// Called with a crest when its Equip button is pressed, where a true return adds it to
	/// SelectCrestInfoList. It is also called on Clear and after a sell, and in those cases the
	/// return value is ignored.
	/// </summary>
	public HHRefineryScene.BoolDelegateCrestInfo OnClickedListCrestItem;
	public HHRefineryScene.VoidDelegateOwnedCharInfo OnClickedListCharObj;
	/// <summary>
	/// Equip asks this callback before an item becomes SelectPlayEtcItemInfo. Clear calls it with
	/// the current selection and ignores the result.
	/// </summary>
	public HHRefineryScene.BoolDelegatePlayEtcItemInfo OnClickedListPlayEtcItem;

	/// <summary>
	/// Write-only route for the scene to switch menus through TapChange.
	/// </summary>
	public HHRefineryScene.eRefineryTap ChangeMenuTap { set { TapChange(value); } }
	/// <summary>
	/// Picks the crest list that row indices refer to. Combine always wins: with the Combine menu
	/// and the Equip toggle, rows still come from CombineCrestItemInfoList. Otherwise the Equip
	/// toggle gives equipped crests, and every other toggle state, including None and EtcItem,
	/// gives owned crests.
	/// </summary>
	private List<HHCrestItemInfo> CrestItemInfoList
	{
		get
		{
			if (CurrentMenuTap == HHRefineryScene.eRefineryTap.Combine)
				return CombineCrestItemInfoList;

			if (CurrentListTap == eListTap.Equip)
				return EquipCrestItemInfoList;
			
			return OwnedCrestItemInfoList;
		}
	}

	private bool isInitialized = false;		// 데이터 초기화 여부

	#endregion


	//////////////////////////////////////////////////////////////////////
	#region UnityOverride

	void Update()
	{
		// The scroll math divides by CrestScrollItemGap and walks the row pool, and neither exists
		// before Init.
		if (isInitialized == false) return;

		// Row recycling runs before the sort timer each frame.
		UpdateScrollItemCheck();
		UpdateSort();
	}

	void Start()
	{
		Init();
	}

	void OnDestroy()
	{
		if (NetworkPlayer != null)
		{
			// Hands the lists back as this screen left them, with sells, equips and the current
			// sort order, so NetworkPlayer sees these changes.
			NetworkPlayer.OwnedCrestItem = this.OwnedCrestItemInfoList;
			NetworkPlayer.EquippedCrestItem = this.EquipCrestItemInfoList;
		}
	}

	#endregion


	//////////////////////////////////////////////////////////////////////
	#region BaseInit

	public void Init()
	{
		// Order matters here. InitListTap finds the toggles TapChange uses. The crest lists must
		// exist before InitSort, because its CrestSortTypeChange sorts them and calls
		// ResetScrollItem, which needs the row pool and row gap from InitCrestScrollList.
		// isInitialized is set last so Update and TapChange stay idle until everything exists.
		InitListTap();
		InitCrestItemList();
		InitEtcItemList();
		InitCrestScrollList();
		InitSort();
		isInitialized = true;
	}

	/// <summary>
	/// Builds the Combine candidates from the owned crests and starts loading the crest form asset.
	/// </summary>
	void InitCrestItemList()
	{
		OwnedCrestItemInfoList = NetworkPlayer.OwnedCrestItem;
		EquipCrestItemInfoList = NetworkPlayer.EquippedCrestItem;
		// With a max level of 30, an owned crest at level 30 joins the Combine list and one at 29
		// does not. Equipped crests are never considered here.
		for (int i = 0, max = OwnedCrestItemInfoList.Count; i < max; ++i)
		{
			if (OwnedCrestItemInfoList[i].EnchantLv >= CrestReinforce_MaxLevel)
				CombineCrestItemInfoList.Add(OwnedCrestItemInfoList[i]);
		}
		NxSingleton<Telnolor.AssetBundleHelper.NxAssetLoader>.instance.LoadAsset(HHGameHUDHelper.CrestFormFilePath);
	}

	void InitEtcItemList()
	{
		// Clearing first means a second Init does not duplicate entries.
		OwnedShapeChangeItem.Clear();

		List<OwnedInventoryItemInfo> networkOwnedInventoryITemList = NetworkPlayer.OwnedInventoryItems;
		for (int i = 0, max = networkOwnedInventoryITemList.Count; i < max; ++i)
		{
			// Only entries of item type 13 with a count above zero become rows.
			if(networkOwnedInventoryITemList[i].ItemType == 13 && networkOwnedInventoryITemList[i].Count > 0)
			{
				OwnedShapeChangeItem.Add(new OwnedShapeChangeItem(networkOwnedInventoryITemList[i]));
			}
		}

		// Sorted once here. The sort buttons reorder only the crest lists, never this one.
		OwnedShapeChangeItem.Sort(new OwnedShapeChangeItemComparer());
	}
	#endregion


	//////////////////////////////////////////////////////////////////////
	#region Interface

	public void TapChange(HHRefineryScene.eRefineryTap changeTap)
	{
		// The early return also covers the ChangeMenuTap setter being used before Start has run
		// Init.
		if (CurrentMenuTap == changeTap || isInitialized == false) return;

		CurrentMenuTap = changeTap;

		// In every menu, Owned is shown and switched on. Equip is visible only in Reinforce, and
		// EtcItem only in FormChange. Setting TapOwned.value can raise the toggle's onChange,
		// which InitListTap wired to OnChangedTap.
		if (CurrentMenuTap == HHRefineryScene.eRefineryTap.Reinforce)
		{
			if (TapOwned != null)
			{
				TapOwned.gameObject.SetActive(true);
				TapOwned.value = true;
			}

			if (TapEquip != null)
				TapEquip.gameObject.SetActive(true);

			if (TapEtcItem != null)
				TapEtcItem.gameObject.SetActive(false);
		}
		else if (CurrentMenuTap == HHRefineryScene.eRefineryTap.Combine)
		{
			if (TapOwned != null)
			{
				TapOwned.gameObject.SetActive(true);
				TapOwned.value = true;
			}

			if (TapEquip != null)
				TapEquip.gameObject.SetActive(false);

			if (TapEtcItem != null)
				TapEtcItem.gameObject.SetActive(false);
		}
		else if(CurrentMenuTap == HHRefineryScene.eRefineryTap.FormChange)
		{
			if (TapOwned != null)
			{
				TapOwned.gameObject.SetActive(true);
				TapOwned.value = true;
			}

			if (TapEquip != null)
				TapEquip.gameObject.SetActive(false);

			if (TapEtcItem != null)
				TapEtcItem.gameObject.SetActive(true);
		}

		// A selection made under the previous menu is dropped. The rows are then rebuilt from the
		// top, and OnChangedTap rebuilds again only if the active list toggle has also changed.
		SelectCrestInfoList.Clear();
		SelectPlayEtcItemInfo = null;
		ResetScrollItem();
		OnChangedTap();
	}
	
	/// <summary>
	/// Finds the visible row named after the crest's OwnedCrestItemInfoIdx, swaps its Clear button
	/// back to Equip, and then drops the crest from the selection. A null crest does nothing. Rows
	/// not on screen need no change, since SetScrollObject sets their buttons from the selection
	/// when they appear.
	/// </summary>
	public void ClearSelectCrestList(HHCrestItemInfo CrestInfo)
	{
		if (CrestInfo == null) return;

		for (int i = 0; i < CrestEnableObjects.Count; ++i)
		{
			if (CrestEnableObjects[i].name.Equals(CrestInfo.OwnedCrestItemInfoIdx.ToString()))
			{
				if (CrestEnableObjects[i].btnEquip != null)
					CrestEnableObjects[i].btnEquip.gameObject.SetActive(true);
				if (CrestEnableObjects[i].btnClear != null)
					CrestEnableObjects[i].btnClear.gameObject.SetActive(false);
			}
		}
		SelectCrestInfoList.Remove(CrestInfo);
	}
	
	/// <summary>
	/// Updates only the buttons of visible rows and leaves the scroll position and row contents
	/// alone.
	/// </summary>
	public void AllClearSelectCrestList()
	{
		SelectCrestInfoList.Clear();
		if (CurrentListTap != eListTap.EtcItem)
			RefreshScrollObject();
		else
			RefreshScrollObject_EtcItem();
	}
	
	/// <summary>
	/// Moves the crest from the owned list to the equipped list and rebinds the visible rows at the
	/// current scroll position. The selection and the Combine list are left untouched.
	/// </summary>
	public void SaveSelectCrestInfo(HHCrestItemInfo CrestInfo)
	{
		OwnedCrestItemInfoList.Remove(CrestInfo);
		EquipCrestItemInfoList.Add(CrestInfo);
		RefreshItemScroll();
	}
	
	/// <summary>
	/// Removes the crest from the selection and the equipped list, then rebinds the rows.
	/// </summary>
	public void WithdrawSelectCrestInfo(HHCrestItemInfo CrestInfo)
	{
		SelectCrestInfoList.Remove(CrestInfo);
		EquipCrestItemInfoList.Remove(CrestInfo);
		RefreshItemScroll();
		
		// Scrolls by a tiny delta after the content may have shrunk. Any resulting move of the
		// panel changes CrestScrollRectTop, so the next Update reruns UpdateScrollItemCheck.
		UIScrollView scrollView = CrestScrollRoot.GetComponent<UIScrollView>();
		if (scrollView != null)
			scrollView.Scroll(0.01f);
	}
	
	/// <summary>
	/// Removes the crest locally from the owned, equipped and selection lists without contacting
	/// the server. CombineCrestItemInfoList is not touched here.
	/// </summary>
	public void SellSelectCrestInfo(HHCrestItemInfo CrestInfo)
	{
		OwnedCrestItemInfoList.Remove(CrestInfo);
		EquipCrestItemInfoList.Remove(CrestInfo);
		SelectCrestInfoList.Remove(CrestInfo);
		RefreshItemScroll();

		UIScrollView scrollView = CrestScrollRoot.GetComponent<UIScrollView>();
		if (scrollView != null)
			scrollView.Scroll(0.01f);
	}

	/// <summary>
	/// A null item only rebinds the rows. Otherwise the row whose name equals the item code is
	/// switched back to Equip before the selection is cleared and the rows are rebound.
	/// </summary>
	public void ClearSelectEtcItemInfo(OwnedShapeChangeItem EtcItemInfo)
	{
		if (EtcItemInfo == null)
		{
			RefreshItemScroll();
			return;
		}

		for (int i = 0; i < CrestEnableObjects.Count; ++i)
		{
			if (CrestEnableObjects[i].name.Equals(EtcItemInfo.ItemCode))
			{
				if (CrestEnableObjects[i].btnEquip != null)
					CrestEnableObjects[i].btnEquip.gameObject.SetActive(true);
				if (CrestEnableObjects[i].btnClear != null)
					CrestEnableObjects[i].btnClear.gameObject.SetActive(false);
			}
		}
		SelectPlayEtcItemInfo = null;
		RefreshItemScroll();
	}
	#endregion


	//////////////////////////////////////////////////////////////////////
	#region ListTap

	void InitListTap()
	{
		// Without a "ListTap" object, the tap fields stay null and TapGroupIdx stays 0, which is
		// why TapChange checks each toggle for null.
		Transform ListTapTr = FindObjectByNameBFS(transform, "ListTap");
		if (ListTapTr == null) return;
		UIToggle[] tabs = ListTapTr.GetComponentsInChildren<UIToggle>();
		for (int i = 0; i < tabs.Length; ++i)
		{
			// Each toggle overwrites TapGroupIdx, so OnChangedTap queries the group of the last
			// toggle found.
			TapGroupIdx = tabs[i].group;
			tabs[i].onChange.AddDelegateExt(OnChangedTap);
			// Owned is tested before Equip and EtcItem, so a name containing both "Owned" and
			// another tab name counts as Owned.
			if (tabs[i].name.Contains(eListTap.Owned.ToString()))
				TapOwned = tabs[i];
			else if (tabs[i].name.Contains(eListTap.Equip.ToString()))
				TapEquip = tabs[i];
			else if (tabs[i].name.Contains(eListTap.EtcItem.ToString()))
				TapEtcItem = tabs[i];
		}
	}

	/// <summary>
	/// Every list toggle's onChange calls this, so one switch can arrive more than once.
	/// </summary>
	public void OnChangedTap()
	{
		// Reads whichever toggle of the group is on; while none is, nothing changes.
		UIToggle activeTap = UIToggle.GetActiveToggle(TapGroupIdx);
		if (activeTap == null) return;

		eListTap currentTap = eListTap.None;
		if (activeTap.name.Contains(eListTap.Owned.ToString()))
			currentTap = eListTap.Owned;
		else if (activeTap.name.Contains(eListTap.Equip.ToString()))
			currentTap = eListTap.Equip;
		else if (activeTap.name.Contains(eListTap.EtcItem.ToString()))
			currentTap = eListTap.EtcItem;

		// Returning on an unchanged tab stops repeated toggle events from resetting the list
		// twice.
		if (CurrentListTap == currentTap) return;
		CurrentListTap = currentTap;

		// The sort buttons apply only to crest lists, so they are hidden for shape-change items.
		if (CurrentListTap == eListTap.EtcItem)
			CrestSortRoot.SetActive(false);
		else
			CrestSortRoot.SetActive(true);

		// A new list always starts scrolled to the top.
		ResetScrollItem();
	}
	#endregion


	//////////////////////////////////////////////////////////////////////
	#region Crest ListInit
	///
	/// Crest
	///
	int TapGroupIdx = 0;

	/// <summary>
	/// Found by name in InitListTap and possibly null if no matching toggle exists.
	/// </summary>
	UIToggle TapOwned;
	UIToggle TapEquip;
	UIToggle TapEtcItem;

	/// <summary>
	/// Vertical distance between rows in local units, taken from the first template row's height in
	/// InitCrestItem. Every visible-index calculation divides by it.
	/// </summary>
	float CrestScrollItemGap = 0;
	/// <summary>
	/// Height of the scroll panel's clipped view, read in InitCrestScrollList.
	/// </summary>
	float CrestScrollSizeHeight = 0;
	/// <summary>
	/// Grandparent of the scroll panel, shown and hidden by CrestActive and CrestDeactive.
	/// </summary>
	GameObject goCrestListRoot;
	Transform _CrestScrollRoot = null;
	/// <summary>
	/// Lazy fallback lookup. It keeps assigning for every matching panel, so the last panel whose
	/// name contains "List" wins. InitCrestScrollList normally sets it first to the
	/// "ScrollList_Crest" panel.
	/// </summary>
	Transform CrestScrollRoot
	{
		get
		{
			if (_CrestScrollRoot == null)
			{
				UIPanel[] Panels = GetComponentsInChildren<UIPanel>();
				foreach (UIPanel panel in Panels)
				{
					if (panel.name.Contains("List"))
						CrestScrollRoot = panel.transform;
				}
			}
			return _CrestScrollRoot;
		}
		set { _CrestScrollRoot = value; }
	}
	
	/// <summary>
	/// While NGUI scrolls, the panel's localPosition moves, and the visible window is derived from
	/// that position.
	/// </summary>
	Vector3 CrestScrollRootLocation
	{
		get { return CrestScrollRoot.localPosition; }
		set { CrestScrollRoot.localPosition = value; }
	}
	
	/// <summary>
	/// Top of the visible window measured down the row column. Rows sit at y = -index × gap, so a
	/// panel y of 250 with a gap of 100 gives a top of 200, which makes row 2 the first visible
	/// row.
	/// </summary>
	float CrestScrollRectTop { get { return CrestScrollRootLocation.y - CrestScrollItemGap * 0.5f; } }
	/// <summary>
	/// Continuing that example with a view height of 400: 200 + 400 + 50 = 650, so (int)(650/100)
	/// makes row 6 the last visible row.
	/// </summary>
	float CrestScrollRectBottom { get { return CrestScrollRectTop + CrestScrollSizeHeight + CrestScrollItemGap * 0.5f; } }

	/// <summary>
	/// Uses child 0 of the "ScrollList_Crest" panel as the holder of the template rows, and those
	/// children become the row pool.
	/// </summary>
	protected void InitCrestScrollList()
	{
		UIPanel[] Panels = GetComponentsInChildren<UIPanel>();
		foreach (UIPanel panel in Panels)
		{
			if (panel.name.Contains("ScrollList_Crest"))
			{
				CrestScrollRoot = panel.transform;
				goCrestListRoot = CrestScrollRoot.parent.parent.gameObject;
				// GetViewSize gives the clipped region's size, which sets how many rows fit in the
				// window.
				CrestScrollSizeHeight = panel.GetViewSize().y;
				InitCrestItem(panel.transform.GetChild(0));
			}
		}
	}
	
	/// <summary>
	/// A row is either in CrestEnableObjects, bound to an item index, or in CrestDisableObjects,
	/// free and hidden. SetScrollObject, DisableScrollObject and ClearScrollObject move rows
	/// between the two lists. The pool size is the number of template children, so when the window
	/// needs more rows than that, the extra indices get no row.
	/// </summary>
	List<CrestItemObject> CrestEnableObjects = new List<CrestItemObject>();
	List<CrestItemObject> CrestDisableObjects = new List<CrestItemObject>();
	
	/// <summary>
	/// Cached component handles for one pooled row, found by child object names and name substrings
	/// in InitCrestItem.
	/// </summary>
	public class CrestItemObject
	{
		public GameObject	root;
		public UITexture	icon;
		public UISprite		iconFrame;
		public HHUILabel	ItemName;
		public HHUILabel	description;
		public UISprite		GradeIcon;
		public UIButton		btnEquip;
		public UIButton		btnSell;
		public GameObject	goSell;
		public UIButton		btnClear;
		public UITexture	portrait;
		/// <summary>
		/// Position in whichever list the row was bound from, either CrestItemInfoList or
		/// OwnedShapeChangeItem. It is reset to 0 when the row returns to the pool.
		/// </summary>
		public int			index;

		/// <summary>
		/// Null-safe: with no root, reads return zero and writes are ignored.
		/// </summary>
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

		/// <summary>
		/// The row GameObject's name doubles as the item key. It holds OwnedCrestItemInfoIdx as
		/// text for crest rows and ItemCode for shape-change rows, and the button handlers receive
		/// it as their argument.
		/// </summary>
		public string name
		{
			get { return root.name; }
			set { root.name = value; }
		}
	}
	
	/// <summary>
	/// Turns every child of the template holder into a pooled row, wires its buttons, hides it and
	/// adds it to CrestDisableObjects.
	/// </summary>
	protected void InitCrestItem(Transform root)
	{
		for (int i = 0, max = root.childCount; i < max; ++i)
		{
			Transform ObjectTr = root.GetChild(i);
			CrestItemObject Object = new CrestItemObject();
			
			Object.root = ObjectTr.gameObject;
			// A row without an "ItemIcon" child keeps icon and iconFrame null, and SetScrollObject
			// checks both before using them.
			Transform ResultTr = NxActorBase.FindObjectByNameBFS(ObjectTr, "ItemIcon");
			if (ResultTr != null)
			{
				Object.icon = ResultTr.GetComponent<UITexture>();
				Object.iconFrame = ResultTr.GetComponentInChildren<UISprite>();
			}
			
			ResultTr = NxActorBase.FindObjectByNameBFS(ObjectTr, "Portrait");
			if (ResultTr != null)
				Object.portrait = ResultTr.GetComponent<UITexture>();

			// A label name containing "Name" becomes ItemName, and one containing "Description"
			// becomes description; if several match, the last one wins.
			HHUILabel[] Labels = Object.root.GetComponentsInChildren<HHUILabel>();
			foreach (HHUILabel label in Labels)
			{
				if (label.name.Contains("Name"))
					Object.ItemName = label;
				else if (label.name.Contains("Description"))
					Object.description = label;
			}

			// Button roles come from name substrings, tested in the order Equip, Sell, Clear.
			UIButton[] buttons = Object.root.GetComponentsInChildren<UIButton>();
			for (int j = 0; j < buttons.Length; ++j)
			{
				if (buttons[j].name.Contains("Equip"))
				{
					// The three handlers cast their argument to string and look it up as the row
					// name, which is what this binding passes: the row transform's "name" member.
					buttons[j].onClick.AddDelegateExt(OnClickedEquipCrest, Object.root.transform, typeof(string), "name");
					// A zero tween duration makes the button's state colour change at once.
					buttons[j].duration = 0;
					Object.btnEquip = buttons[j];
				}
				else if (buttons[j].name.Contains("Sell"))
				{
					buttons[j].onClick.AddDelegateExt(OnClickedSellCrest, Object.root.transform, typeof(string), "name");
					buttons[j].duration = 0;
					Object.btnSell = buttons[j];
					Object.goSell = buttons[j].gameObject;
				}
				else if (buttons[j].name.Contains("Clear"))
				{
					buttons[j].onClick.AddDelegateExt(OnClickedClearCrest, Object.root.transform, typeof(string), "name");
					buttons[j].duration = 0;
					Object.btnClear = buttons[j];
				}
			}
			ResultTr = NxActorBase.FindObjectByNameBFS(ObjectTr, "Rank");
			// The "Rank" child is dereferenced without a null check.
			Object.GradeIcon = ResultTr.GetComponent<UISprite>();

			// Every row starts hidden in the free pool, and only SetScrollObject or
			// SetScrollObject_PlayEtcItem brings it on screen.
			Object.root.SetActive(false);
			CrestDisableObjects.Add(Object);

			// Only the first row's height is read, so every row is treated as having that height.
			if (CrestScrollItemGap == 0)
				CrestScrollItemGap = Object.root.GetComponent<UIWidget>().height;
		}
	}
	#endregion


    //////////////////////////////////////////////////////////////////////
    #region Crest ListInfo
    
    private int _CrestReinforce_MaxLevel = 0;
    /// <summary>
    /// Read once from fixed game data, falling back to 30 when the entry is missing. Because 0
    /// marks the value as not yet loaded, a stored value of 0 would be looked up again on every
    /// access.
    /// </summary>
    private int CrestReinforce_MaxLevel
    {
        get
        {
            if (_CrestReinforce_MaxLevel == 0)
            {
                cgt_GameFixedData BaseData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("CrestReinforce_MaxLevel");
                if (BaseData != null)
                    _CrestReinforce_MaxLevel = BaseData.IntValue;
                else
                    _CrestReinforce_MaxLevel = 30;
            }

            return _CrestReinforce_MaxLevel;
        }
    }

	/// <summary>
	/// Optional count labels; each is null-checked before use.
	/// </summary>
	public HHUILabel lblOwnedCountMsg;
	public HHUILabel lblOwnedCount;
	public HHUILabel lblOwnedMaxCount;
	/// <summary>
	/// Localization key shown in lblOwnedCountMsg on crest tabs.
	/// </summary>
	public string LocalizedKeyCrestCount;

	private string _OwnedAmountCount = string.Empty;
	/// <summary>
	/// Cached localized template that receives the owned count as {0}. If the lookup fails, the
	/// empty string is returned and the lookup is retried next time. NeedOwnedCount below works the
	/// same way, with {0} as the required count and {1} as the owned count.
	/// </summary>
	private string OwnedAmountCount
	{
		get
		{
			if (string.IsNullOrEmpty(_OwnedAmountCount))
			{
				HHLocalizedTextArchetype LocalizedArchetype = ArchetypeDataMgr.GetLocalizedText("OWNED_AMOUNT_COUNT");
				if (LocalizedArchetype != null)
				{
					_OwnedAmountCount = LocalizedArchetype.TextValue;
				}
			}
			return _OwnedAmountCount;
		}
	}

	private string _NeedOwnedCount = string.Empty;
	private string NeedOwnedCount
	{
		get
		{
			if (string.IsNullOrEmpty(_NeedOwnedCount))
			{
				HHLocalizedTextArchetype LocalizedArchetype = ArchetypeDataMgr.GetLocalizedText("NEED_OWNED_COUNT");
				if (LocalizedArchetype != null)
				{
					_NeedOwnedCount = LocalizedArchetype.TextValue;
				}
			}
			return _NeedOwnedCount;
		}
	}
	/// <summary>
	/// Binds a free row to crest position index. It returns without change if the index is past the
	/// list, if a visible row already shows that index, or if the pool is empty. Index 3 with a gap
	/// of 100 places the row at y = -300.
	/// </summary>
	protected void SetScrollObject(int index)
	{
		if (CrestItemInfoList.Count <= index) return;

		for (int i = 0; i < CrestEnableObjects.Count; ++i)
		{
			if (CrestEnableObjects[i].index == index)
				return;
		}
		
		if (CrestDisableObjects.Count == 0) return;
		CrestItemObject Object = CrestDisableObjects[0];
		
		Object.index = index;
		Object.root.SetActive(true);
		CrestDisableObjects.Remove(Object);
		CrestEnableObjects.Add(Object);
		Object.Location = Vector3.down * (index * CrestScrollItemGap);

		if (Object.icon != null)
			NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon(CrestItemInfoList[index], ref Object.icon);
		if (Object.iconFrame != null)
			Object.iconFrame.spriteName = string.Format("CrestFrame{0:00}", CrestItemInfoList[index].ItemGrade);
		if (Object.GradeIcon != null)
		{
			Object.GradeIcon.spriteName = string.Format("Grade{0}", CrestItemInfoList[index].ItemGrade);
			Object.GradeIcon.MakePixelPerfectRetainScale();
		}
		if (Object.ItemName != null)
			Object.ItemName.text = HHGameHUDHelper.GetCrestFormName(CrestItemInfoList[index]);
		if (Object.description != null)
			Object.description.text = HHGameHUDHelper.GetCrestItemDescription(CrestItemInfoList[index]);

		Object.btnSell.gameObject.SetActive(true);
		// Selection buttons are set up only when the row has both an Equip and a Clear button. The
		// portrait is cleared here and refilled only in the Equip tab.
		if (Object.btnEquip != null && Object.btnClear != null)
		{
			if (SelectCrestInfoList.Contains(CrestItemInfoList[index]))
			{
				Object.btnEquip.gameObject.SetActive(false);
				Object.btnClear.gameObject.SetActive(true);
			}
			else
			{
				Object.btnEquip.gameObject.SetActive(true);
				Object.btnClear.gameObject.SetActive(false);
			}

			Object.btnEquip.isEnabled = true;
			Object.portrait.mainTexture = null;
			// In Reinforce with the Equip toggle, once anything is selected every Equip button is
			// disabled. The row also shows the portrait of the first owned character wearing this
			// crest in any of its four slots.
			if (CurrentMenuTap == HHRefineryScene.eRefineryTap.Reinforce)
			{
				if (CurrentListTap == eListTap.Equip)
				{
					if (SelectCrestInfoList.Count > 0)
					{
						Object.btnEquip.isEnabled = false;
					}

					long ItemIdx = CrestItemInfoList[index].OwnedCrestItemInfoIdx;
					List<OwnedCharInfo> OwnedCharacters = NetworkPlayer.OwnedCharacter;
					for (int i = 0, max = OwnedCharacters.Count; i < max; ++i)
					{
						if (OwnedCharacters[i].CrestItem1 == ItemIdx || OwnedCharacters[i].CrestItem2 == ItemIdx || OwnedCharacters[i].CrestItem3 == ItemIdx || OwnedCharacters[i].CrestItem4 == ItemIdx)
						{
							NxSingleton<HHGameHUDHelper>.instance.SetPortrait(OwnedCharacters[i].CID, ref Object.portrait);
							break;
						}
					}
				}

				// A max-level crest cannot be the first pick in Reinforce, but it can once
				// something is selected. With max 30, a level 30 crest is disabled while the
				// selection is empty and enabled after one crest is chosen.
				if (CrestItemInfoList[index].EnchantLv >= CrestReinforce_MaxLevel && SelectCrestInfoList.Count < 1)
				{
					Object.btnEquip.isEnabled = false;
				}
			}
			else if (CurrentMenuTap == HHRefineryScene.eRefineryTap.Combine)
			{
				// In Combine, only crests at max level can be picked. The grade match with the
				// first selection is checked in RefreshScrollObject.
				if (CrestItemInfoList[index].EnchantLv < CrestReinforce_MaxLevel)
				{
					Object.btnEquip.isEnabled = false;
				}
			}
			else if(CurrentMenuTap == HHRefineryScene.eRefineryTap.FormChange)
			{

			}
		}

		Object.root.SetActive(true);
		// The name is set last, because the button handlers read it as the crest key.
		Object.name = CrestItemInfoList[index].OwnedCrestItemInfoIdx.ToString();
	}
	
	/// <summary>
	/// Re-evaluates Equip and Clear for rows already on screen, without rebinding icons, text or
	/// portraits. Unlike SetScrollObject, it uses btnEquip and btnClear without null checks.
	/// </summary>
	void RefreshScrollObject()
	{
		for (int i = 0, max = CrestEnableObjects.Count; i < max; ++i)
		{
			CrestItemObject Object = CrestEnableObjects[i];
			int CrestIndex = Object.index;
			if (SelectCrestInfoList.Contains(CrestItemInfoList[CrestIndex]))
			{
				Object.btnEquip.gameObject.SetActive(false);
				Object.btnClear.gameObject.SetActive(true);
			}
			else
			{
				Object.btnEquip.gameObject.SetActive(true);
				Object.btnClear.gameObject.SetActive(false);
			}

			Object.btnEquip.isEnabled = true;
			if (CurrentMenuTap == HHRefineryScene.eRefineryTap.Reinforce)
			{
				if (CurrentListTap == eListTap.Equip)
				{
					if (SelectCrestInfoList.Count > 0)
						Object.btnEquip.isEnabled = false;
				}

				if (CrestItemInfoList[CrestIndex].EnchantLv >= CrestReinforce_MaxLevel && SelectCrestInfoList.Count < 1)
				{
					Object.btnEquip.isEnabled = false;
				}
			}
			else if (CurrentMenuTap == HHRefineryScene.eRefineryTap.Combine)
			{
				// In Combine, a row is disabled if it is below max level, or if something is
				// selected and its grade differs from the first selected crest. For example, with
				// a grade 3 crest selected, a max-level grade 4 row is disabled.
				if (CrestItemInfoList[CrestIndex].EnchantLv < CrestReinforce_MaxLevel ||
				    (SelectCrestInfoList.Count > 0 && SelectCrestInfoList[0].ItemGrade != CrestItemInfoList[CrestIndex].ItemGrade))
				{
					Object.btnEquip.isEnabled = false;
				}
			}
			else if(CurrentMenuTap == HHRefineryScene.eRefineryTap.FormChange)
			{

			}
		}
	}

	/// <summary>
	/// Binds a free row to shape-change item index, with the same skip rules and placement as
	/// SetScrollObject. Unlike that method, it uses the row's icon, labels, grade icon and portrait
	/// without null checks.
	/// </summary>
	protected void SetScrollObject_PlayEtcItem(int index)
	{
		if (OwnedShapeChangeItem.Count <= index) return;

		for (int i = 0; i < CrestEnableObjects.Count; ++i)
		{
			if (CrestEnableObjects[i].index == index)
				return;
		}
		
		if (CrestDisableObjects.Count == 0) return;
		CrestItemObject Object = CrestDisableObjects[0];
		
		Object.index = index;
		Object.root.SetActive(true);
		CrestDisableObjects.Remove(Object);
		CrestEnableObjects.Add(Object);
		Object.Location = Vector3.down * (index * CrestScrollItemGap);

		NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(OwnedShapeChangeItem[index].ThumbImg, ref Object.icon);
		Object.iconFrame.spriteName = "SliceFrame04";
		Object.ItemName.text = OwnedShapeChangeItem[index].Name;
		// With no crest selected, the row shows the owned count and cannot be picked.
		if(SelectCrestInfoList.Count == 0)
		{
			Object.description.text = string.Format("{0}\n{1}",OwnedShapeChangeItem[index].Descriptions, string.Format(OwnedAmountCount, OwnedShapeChangeItem[index].Count));
			Object.btnEquip.isEnabled = false;
		}
		else
		{
			// With a crest selected, the cost is looked up by that crest's grade and this item's
			// code. If the required count is 5 and 3 are owned, Equip is disabled. If no entry
			// exists, the row keeps whatever description and enabled state it already had.
			cgt_CrestFormChangeInfo ChangeInfo = ArchetypeDataMgr.GetCrestFormChangeInfo(SelectCrestInfoList[0].ItemGrade, OwnedShapeChangeItem[index].ItemCode);
			if(ChangeInfo != null)
			{
				Object.description.text = string.Format("{0}\n{1}",OwnedShapeChangeItem[index].Descriptions, string.Format(NeedOwnedCount, ChangeInfo.EID_Count, OwnedShapeChangeItem[index].Count));
				if(ChangeInfo.EID_Count > OwnedShapeChangeItem[index].Count)
					Object.btnEquip.isEnabled = false;
				else
					Object.btnEquip.isEnabled = true;
			}
		}

		// Shape-change rows never offer selling.
		Object.btnSell.gameObject.SetActive(false);

		// Reference comparison: only the exact object stored in SelectPlayEtcItemInfo shows Clear.
		if (OwnedShapeChangeItem[index] == SelectPlayEtcItemInfo)
		{
			Object.btnEquip.gameObject.SetActive(false);
			Object.btnClear.gameObject.SetActive(true);
		}
		else
		{
			Object.btnEquip.gameObject.SetActive(true);
			Object.btnClear.gameObject.SetActive(false);
		}

		Object.GradeIcon.spriteName = string.Format("Grade{0}", OwnedShapeChangeItem[index].ItemGrade);
		Object.GradeIcon.MakePixelPerfectRetainScale();
		Object.portrait.mainTexture = null;
		Object.root.SetActive(true);
		// The name holds the item code, which OnClickedEquipCrest and OnClickedClearCrest use to
		// find the item.
		Object.name = OwnedShapeChangeItem[index].ItemCode;
	}
	
	/// <summary>
	/// Recomputes the cost text and button states of visible shape-change rows in place, using the
	/// same rules as SetScrollObject_PlayEtcItem.
	/// </summary>
	void RefreshScrollObject_EtcItem()
	{
		for (int i = 0, max = CrestEnableObjects.Count; i < max; ++i)
		{
			CrestItemObject Object = CrestEnableObjects[i];
			int item_index = Object.index;
			if(SelectCrestInfoList.Count == 0)
			{
				Object.description.text = string.Format("{0}\n{1}",OwnedShapeChangeItem[item_index].Descriptions, string.Format(OwnedAmountCount, OwnedShapeChangeItem[item_index].Count));
				Object.btnEquip.isEnabled = false;
			}
			else
			{
				cgt_CrestFormChangeInfo ChangeInfo = ArchetypeDataMgr.GetCrestFormChangeInfo(SelectCrestInfoList[0].ItemGrade, OwnedShapeChangeItem[item_index].ItemCode);
				if(ChangeInfo != null)
				{
					Object.description.text = string.Format("{0}\n{1}",OwnedShapeChangeItem[item_index].Descriptions, string.Format(NeedOwnedCount, ChangeInfo.EID_Count, OwnedShapeChangeItem[item_index].Count));
					if(ChangeInfo.EID_Count > OwnedShapeChangeItem[item_index].Count)
						Object.btnEquip.isEnabled = false;
					else
						Object.btnEquip.isEnabled = true;
				}
			}

			if (OwnedShapeChangeItem[item_index] == SelectPlayEtcItemInfo)
			{
				Object.btnEquip.gameObject.SetActive(false);
				Object.btnClear.gameObject.SetActive(true);
			}
			else
			{
				Object.btnEquip.gameObject.SetActive(true);
				Object.btnClear.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Last window top seen; UpdateScrollItemCheck does nothing until the panel actually moves.
	/// </summary>
	float OldCrestScrollRectTop = 0;
	/// <summary>
	/// Runs every frame after Init. It returns rows outside the visible window to the pool and then
	/// fills the window.
	/// </summary>
	protected void UpdateScrollItemCheck()
	{
		float CrestRectTop = CrestScrollRectTop;
		if (OldCrestScrollRectTop == CrestRectTop) return;
		OldCrestScrollRectTop = CrestRectTop;
		
		// The top goes negative when the view is dragged past the first row, so the index is held
		// at 0.
		int first = Mathf.Max(0, (int)(CrestRectTop / CrestScrollItemGap));
		// last can exceed the list length; SetScrollObject ignores such indices.
		int last = (int)(CrestScrollRectBottom / CrestScrollItemGap);
		int MinIndex = int.MaxValue;
		int MaxIndex = int.MinValue;
		
		for (int i = 0; i < CrestEnableObjects.Count; ++i)
		{
			int CrestIndex = CrestEnableObjects[i].index;
			// A row outside first..last goes back to the pool. DisableScrollObject removes
			// position i, which shifts the next row into i, so i is decremented to check that row
			// too.
			if (first > CrestIndex || CrestIndex > last)
			{
				DisableScrollObject(i);
				--i;
			}
			else
			{
				if (MinIndex > CrestIndex)
					MinIndex = CrestIndex;
				if (MaxIndex < CrestIndex)
					MaxIndex = CrestIndex;
			}
		}

		// If the remaining rows do not span exactly first..last, every index in the window is
		// requested. Indices already shown return early in the setters. When no rows remain,
		// MinIndex stays at int.MaxValue, so the refill always runs.
		if (first != MinIndex || MaxIndex != last)
		{
			for (int i = first; i <= last; ++i)
			{
				if (CurrentListTap != eListTap.EtcItem)
					SetScrollObject(i);
				else
					SetScrollObject_PlayEtcItem(i);
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the rows at the current scroll position: it pools every row, sizes the content and
	/// binds the visible window.
	/// </summary>
	protected void RefreshItemScroll()
	{
		ClearScrollObject();
		int listcount = CrestItemInfoList.Count;
		if (CurrentListTap == eListTap.EtcItem)
			listcount = OwnedShapeChangeItem.Count;

		if (lblOwnedCount != null)
			lblOwnedCount.text = listcount.ToString();
		// ItemCount then overwrites lblOwnedCount, with the owned crest count on crest tabs and
		// with empty text on EtcItem, replacing the listcount text written just above.
		ItemCount();

		// Child 0 of the scroll panel is the content widget, and its height sets how far the list
		// can scroll. With a gap of 100, 10 items give 950. 2 items would give 150, which is below
		// a 400 view height, so it becomes 350.
		UIWidget ScrollWidget = CrestScrollRoot.GetChild(0).GetComponent<UIWidget>();
		if (ScrollWidget != null)
			ScrollWidget.height = (int)(CrestScrollItemGap * listcount - CrestScrollItemGap * 0.5f);
		if (ScrollWidget.height < CrestScrollSizeHeight)
			ScrollWidget.height = (int)(CrestScrollSizeHeight - CrestScrollItemGap * 0.5f);

		// The window here is computed from the panel's current position, so the list keeps its
		// scroll offset.
		int first = Mathf.Max(0, (int)(CrestScrollRectTop / CrestScrollItemGap));
		int last = (int)(CrestScrollRectBottom / CrestScrollItemGap);
		for (int i = first; i <= last; ++i)
		{
			if (CurrentListTap != eListTap.EtcItem)
				SetScrollObject(i);
			else
				SetScrollObject_PlayEtcItem(i);
		}
	}
	
	/// <summary>
	/// Same as RefreshItemScroll, except that the list is first scrolled to the top, so the rows
	/// are rebound from index 0.
	/// </summary>
	protected void ResetScrollItem()
	{
		ClearScrollObject();
		// The position is reset before sizing, so the window computed below starts at the top.
		ResetScrollPosition();
		int listcount = CrestItemInfoList.Count;
		if (CurrentListTap == eListTap.EtcItem)
			listcount = OwnedShapeChangeItem.Count;

		if (lblOwnedCount != null)
			lblOwnedCount.text = listcount.ToString();
		ItemCount();

		UIWidget ScrollWidget = CrestScrollRoot.GetChild(0).GetComponent<UIWidget>();
		if (ScrollWidget != null)
			ScrollWidget.height = (int)(CrestScrollItemGap * listcount - CrestScrollItemGap * 0.5f);
		if (ScrollWidget.height < CrestScrollSizeHeight)
			ScrollWidget.height = (int)(CrestScrollSizeHeight - CrestScrollItemGap * 0.5f);

		int first = Mathf.Max(0, (int)(CrestScrollRectTop / CrestScrollItemGap));
		int last = (int)(CrestScrollRectBottom / CrestScrollItemGap);
		for (int i = first; i <= last; ++i)
		{
			if (CurrentListTap != eListTap.EtcItem)
				SetScrollObject(i);
			else
				SetScrollObject_PlayEtcItem(i);
		}
	}

	/// <summary>
	/// index is a position in CrestEnableObjects, not an item index.
	/// </summary>
	protected void DisableScrollObject(int index)
	{
		CrestEnableObjects[index].root.SetActive(false);
		CrestEnableObjects[index].index = 0;
		CrestDisableObjects.Add(CrestEnableObjects[index]);
		CrestEnableObjects.RemoveAt(index);
	}
	
	protected void ResetScrollPosition()
	{
		// SetDragAmount(0, 0, false) moves the scroll view to its start.
		UIScrollView scrollView = GetComponentInChildren<UIScrollView>();
		if (scrollView != null)
			scrollView.SetDragAmount(0, 0, false);
		
		// Folds the remaining clip offset into the panel position. A y of 120 with a clipOffset.y
		// of -120 becomes a y of 0 with an offset of 0, so the view does not move but
		// CrestScrollRectTop then reads from zero.
		UIPanel panel = CrestScrollRoot.GetComponent<UIPanel>();
		Vector3 pos = CrestScrollRootLocation;
		float offset = panel.clipOffset.y;
		pos.y += offset;
		panel.clipOffset -= Vector2.up * offset;
		CrestScrollRootLocation = pos;
	}
	
	/// <summary>
	/// Returns every visible row to the free pool and hides it.
	/// </summary>
	protected void ClearScrollObject()
	{
		for (int i = 0, max = CrestEnableObjects.Count; i < max; ++i)
		{
			CrestEnableObjects[i].root.SetActive(false);
			CrestEnableObjects[i].index = 0;
			CrestDisableObjects.Add(CrestEnableObjects[i]);
		}
		CrestEnableObjects.Clear();
	}
	
	/// <summary>
	/// Crest tabs show the localized caption, the owned crest count and the player's crest slot
	/// limit; the EtcItem tab blanks all three labels.
	/// </summary>
	private void ItemCount()
	{
		if (CurrentListTap != eListTap.EtcItem)
		{
			if (lblOwnedCountMsg != null)
				lblOwnedCountMsg.SetLocalizedText(LocalizedKeyCrestCount);
			if (lblOwnedCount != null)
				lblOwnedCount.text = OwnedCrestItemInfoList.Count.ToString();
			// For crest tabs the count always comes from the owned list, even in the Equip tab.
			// With 50 slots the max label reads "/50".
			if (lblOwnedMaxCount != null)
				lblOwnedMaxCount.text = string.Format("/{0}", NetworkPlayer.PlayerInfo.CrestItemInventorySlots);
		}
		else
		{
			if (lblOwnedCountMsg != null)
				lblOwnedCountMsg.text = string.Empty;
			if (lblOwnedCount != null)
				lblOwnedCount.text = string.Empty;
			if (lblOwnedMaxCount != null)
				lblOwnedMaxCount.text = string.Empty;
		}
	}

	/// <summary>
	/// Shows the list container and rebuilds the rows from the top.
	/// </summary>
	void CrestActive()
	{
		goCrestListRoot.SetActive(true);
		ResetScrollItem();
	}
	
	/// <summary>
	/// Rows go back to the pool before the container is hidden.
	/// </summary>
	void CrestDeactive()
	{
		ClearScrollObject();
		goCrestListRoot.SetActive(false);
	}

	/// <summary>
	/// The numeric values 1 to 3 match the SortStatPriority range; None is never reached through
	/// the setter.
	/// </summary>
	private enum eSortType
	{
		None = 0,
		STR_Priority,
		DEX_Priority,
		WIS_Priority,
	}
	
	/// <summary>
	/// Wraps by one step at either end, so ++ cycles STR, DEX, WIS, STR. A value of 4 becomes 1,
	/// and 0 becomes 3.
	/// </summary>
	public int SortStatPriority
	{
		get { return _SortStatPriority; }
		set
		{
			_SortStatPriority = value;
			if (_SortStatPriority < 1)
				_SortStatPriority = 3;
			else if (_SortStatPriority > 3)
				_SortStatPriority = 1;
		}
	}

	/// <summary>
	/// Cached localized strings for the sort button labels, looked up again while empty, like the
	/// count templates.
	/// </summary>
	private string _strUpArrow = string.Empty;
	private string strUpArrow
	{
		get
		{
			if (string.IsNullOrEmpty(_strUpArrow))
			{
				HHLocalizedTextArchetype text = ArchetypeDataMgr.GetLocalizedText("UP_ARROW");
				if (text != null)
				{
					_strUpArrow = text.TextValue;
				}
			}
			return _strUpArrow;
		}
	}
	private string _strDownArrow = string.Empty;
	private string strDownArrow
	{
		get
		{
			if (string.IsNullOrEmpty(_strDownArrow))
			{
				HHLocalizedTextArchetype text = ArchetypeDataMgr.GetLocalizedText("DOWN_ARROW");
				if (text != null)
				{
					_strDownArrow = text.TextValue;
				}
			}
			return _strDownArrow;
		}
	}
	private string _strGradeOrder = string.Empty;
	private string strGradeOrder
	{
		get
		{
			if (string.IsNullOrEmpty(_strGradeOrder))
			{
				HHLocalizedTextArchetype text = ArchetypeDataMgr.GetLocalizedText("GRADE");
				if (text != null)
				{
					_strGradeOrder = text.TextValue;
				}
			}
			return _strGradeOrder;
		}
	}
	private string _strSTR_Priority = string.Empty;
	private string strSTR_Priority
	{
		get
		{
			if (string.IsNullOrEmpty(_strSTR_Priority))
			{
				HHLocalizedTextArchetype text = ArchetypeDataMgr.GetLocalizedText("STR_Priority");
				if (text != null)
				{
					_strSTR_Priority = text.TextValue;
				}
			}
			return _strSTR_Priority;
		}
	}
	private string _strDEX_Priority = string.Empty;
	private string strDEX_Priority
	{
		get
		{
			if (string.IsNullOrEmpty(_strDEX_Priority))
			{
				HHLocalizedTextArchetype text = ArchetypeDataMgr.GetLocalizedText("DEX_Priority");
				if (text != null)
				{
					_strDEX_Priority = text.TextValue;
				}
			}
			return _strDEX_Priority;
		}
	}
	private string _strWIS_Priority = string.Empty;
	private string strWIS_Priority
	{
		get
		{
			if (string.IsNullOrEmpty(_strWIS_Priority))
			{
				HHLocalizedTextArchetype text = ArchetypeDataMgr.GetLocalizedText("WIS_Priority");
				if (text != null)
				{
					_strWIS_Priority = text.TextValue;
				}
			}
			return _strWIS_Priority;
		}
	}
	
	/// <summary>
	/// Sorting starts with STR priority.
	/// </summary>
	private int _SortStatPriority = (int)eSortType.STR_Priority;
	
	/// <summary>
	/// Serialized reference that InitSort and OnChangedTap use without a null check.
	/// </summary>
	public GameObject CrestSortRoot;
	SortObject CrestSortGradeObj = new SortObject();
	SortObject CrestSortStatObj = new SortObject();
	/// <summary>
	/// False means descending order, shown with the down arrow.
	/// </summary>
	private bool GradeAscend = false;
	/// <summary>
	/// Wraps one sort button. Its label and BoxCollider are looked up lazily from root and cached.
	/// </summary>
	public class SortObject
	{
		public Transform root;
		private UILabel _label = null;
		
		private BoxCollider boxCollider = null;
		
		public string name { get { return root.name; } set { root.name = value; } }
		public string label
		{
			get
			{
				if (_label == null && root != null)
					_label = root.GetComponentInChildren<UILabel>();
				return (_label == null) ? string.Empty : _label.text;
			}
			set
			{
				if (_label == null && root != null)
					_label = root.GetComponentInChildren<UILabel>();
                if(_label != null)
				    _label.text = value;
			}
		}

		/// <summary>
		/// Turning off the BoxCollider makes the button stop receiving clicks. Neither accessor
		/// null-checks the collider.
		/// </summary>
		public bool enable
		{
			get
			{
				if (boxCollider == null && root != null)
					boxCollider = root.GetComponent<BoxCollider>();
				return boxCollider.enabled;
			}
			set
			{
				if (boxCollider == null && root != null)
					boxCollider = root.GetComponent<BoxCollider>();
				boxCollider.enabled = value;
			}
		}
	}
	
	/// <summary>
	/// Buttons are told apart by "Grade" or "Stat" in their names. Any other button is registered
	/// with a null argument, which CrestSortValueChanged ignores.
	/// </summary>
	void InitSort()
	{
		UIButton[] buttons = CrestSortRoot.gameObject.GetComponentsInChildren<UIButton>();
		foreach (UIButton btn in buttons)
		{
			SortObject Object = null;
			if (btn.name.Contains("Grade"))
			{
				CrestSortGradeObj.root = btn.transform;
				Object = CrestSortGradeObj;
			}
			else if (btn.name.Contains("Stat"))
			{
				CrestSortStatObj.root = btn.transform;
				Object = CrestSortStatObj;
			}
			btn.onClick.AddDelegateExt(CrestSortValueChanged, Object);
		}
		// Applies the initial sort and labels, which also builds the first rows through
		// ResetScrollItem.
		CrestSortTypeChange();
	}
	
	/// <summary>
	/// The grade button flips ascending and descending, and the stat button advances to the next
	/// stat. Both then re-sort and lock the sort buttons for 0.3 seconds.
	/// </summary>
	public void CrestSortValueChanged(object arg)
	{
		SortObject button = (SortObject)arg;
		if (button == null) return;

		if (button == CrestSortGradeObj)
		{
			GradeAscend = !GradeAscend;
		}
		else if (button == CrestSortStatObj)
		{
			++SortStatPriority;
		}
		
		CrestSortTypeChange();
		SortButtonEnabled(false);
	}
	
	protected void CrestSortTypeChange()
	{
		// The label is the grade caption followed by the up or down arrow text.
		CrestSortGradeObj.label = string.Format("{0}{1}", strGradeOrder, GradeAscend ? strUpArrow : strDownArrow);

		// Each stat and direction pair has its own comparer, used for both the owned and the
		// equipped list. The Combine list is not re-sorted. The list is then reset to the top.
		switch ((eSortType)SortStatPriority)
		{
		case eSortType.STR_Priority: {
			if(GradeAscend == true)
			{
				OwnedCrestItemInfoList.Sort(new CrestInfoSTRAscendComparer());
				EquipCrestItemInfoList.Sort(new CrestInfoSTRAscendComparer());
			}
			else
			{
				OwnedCrestItemInfoList.Sort(new CrestInfoSTRComparer());
				EquipCrestItemInfoList.Sort(new CrestInfoSTRComparer());
			}
			CrestSortStatObj.label = strSTR_Priority;
			break;
		}
		case eSortType.DEX_Priority: {
			if(GradeAscend == true)
			{
				OwnedCrestItemInfoList.Sort(new CrestInfoDEXAscendComparer());
				EquipCrestItemInfoList.Sort(new CrestInfoDEXAscendComparer());
			}
			else
			{
				OwnedCrestItemInfoList.Sort(new CrestInfoDEXComparer());
				EquipCrestItemInfoList.Sort(new CrestInfoDEXComparer());
			}
			CrestSortStatObj.label = strDEX_Priority;
			break;
		}
		case eSortType.WIS_Priority: {
			if(GradeAscend == true)
			{
				OwnedCrestItemInfoList.Sort(new CrestInfoWISAscendComparer());
				EquipCrestItemInfoList.Sort(new CrestInfoWISAscendComparer());
			}
			else
			{
				OwnedCrestItemInfoList.Sort(new CrestInfoWISComparer());
				EquipCrestItemInfoList.Sort(new CrestInfoWISComparer());
			}
			CrestSortStatObj.label = strWIS_Priority;
			break;
		}
		}
		ResetScrollItem();
	}
	
	/// <summary>
	/// Disabling also arms a 0.3 second countdown that UpdateSort uses to re-enable the buttons.
	/// </summary>
	protected void SortButtonEnabled(bool enable)
	{
		if (!enable) SortChangeDelay = 0.3f;

		if (CrestSortGradeObj != null) CrestSortGradeObj.enable = enable;
		if (CrestSortStatObj != null) CrestSortStatObj.enable = enable;
	}
	
	float SortChangeDelay = 0f;
	/// <summary>
	/// Counts the lock down by frame time; at 60 fps the buttons come back after about 18 frames.
	/// </summary>
	private void UpdateSort()
	{
		if (SortChangeDelay <= 0) return;
		SortChangeDelay -= Time.deltaTime;
		if (SortChangeDelay <= 0)
			SortButtonEnabled(true);
	}
	#endregion


	//////////////////////////////////////////////////////////////////////
	#region UIClickedEvent

	public void OnClickedEquipCrest(object arg)
	{
		// The argument is the row name: a crest's OwnedCrestItemInfoIdx as text, or a shape-change
		// ItemCode.
		string itemIdx = (string)arg;
		if (CurrentListTap != eListTap.EtcItem)
		{
			// The Equip tab allows only one selected crest.
			if (CurrentListTap == eListTap.Equip && SelectCrestInfoList.Count > 0)
				return;

			long ItemIdx = itemIdx.ToInt64Ex();
			HHCrestItemInfo Object = CrestItemInfoList.FindByOwnedCrestItemInfo(ItemIdx);
			// The scene's callback decides whether the crest is accepted, and only a true result
			// adds it to the selection.
			if (Object != null && OnClickedListCrestItem != null && OnClickedListCrestItem(Object))
			{
				SelectCrestInfoList.Add(Object);
				RefreshScrollObject();
			}
		}
		else
		{	
			// A shape-change item replaces any earlier pick, since only one is held.
			OwnedShapeChangeItem Object = OwnedShapeChangeItem.FindByItemCode(itemIdx);
			if (Object != null && OnClickedListPlayEtcItem != null && OnClickedListPlayEtcItem(Object))
			{
				SelectPlayEtcItemInfo = Object;
				RefreshScrollObject_EtcItem();
			}
		}

	}


	/// <summary>
	/// Sell buttons are hidden on shape-change rows, so only the crest branch opens a popup.
	/// </summary>
	public void OnClickedSellCrest(object arg)
	{
		string itemIdx = (string)arg;
		if (CurrentListTap != eListTap.EtcItem)
		{
			long OwnedIdx = itemIdx.ToInt64Ex();
			HHCrestItemInfo Object = CrestItemInfoList.Find(item => item.OwnedCrestItemInfoIdx == OwnedIdx);
			if (Object != null)
			{
				// The popup text comes from the "SELL_CREST" template, filled by OpenSellPopup.
				HHLocalizedTextArchetype LocalizedArchetype = ArchetypeDataMgr.GetLocalizedText("SELL_CREST");
				OpenSellPopup(LocalizedArchetype, Object);
			}
		}
		else
		{	
			OwnedShapeChangeItem Object = OwnedShapeChangeItem.FindByItemCode(itemIdx);
			if (Object == null) return;
		}
	}


	public void OnClickedClearCrest(object arg)
	{
		string itemIdx = (string)arg;
		// The row is looked up by name among visible rows only.
		CrestItemObject Object = null;
		for (int i = 0, max = CrestEnableObjects.Count; i < max; ++i)
		{
			if (CrestEnableObjects[i].name.Equals(itemIdx))
			{
				Object = CrestEnableObjects[i];
				break;
			}
		}

		// For crests, the row goes back to Equip, the scene's callback is told about the crest
		// with its return ignored, and the crest leaves the selection.
		if (CurrentListTap != eListTap.EtcItem)
		{
			if (Object != null)
			{
				if (Object.btnEquip != null)
					Object.btnEquip.gameObject.SetActive(true);
				if (Object.btnClear != null)
					Object.btnClear.gameObject.SetActive(false);
			}

			long ItemIdx = itemIdx.ToInt64Ex();
			HHCrestItemInfo CrestInfo = CrestItemInfoList.FindByOwnedCrestItemInfo(ItemIdx);
			if (CrestInfo != null && OnClickedListCrestItem != null)
				OnClickedListCrestItem(CrestInfo);
			SelectCrestInfoList.Remove(CrestInfo);
			RefreshScrollObject();
		}
		else
		{	
			if (Object != null)
			{
				if (Object.btnEquip != null)
					Object.btnEquip.gameObject.SetActive(true);
				if (Object.btnClear != null)
					Object.btnClear.gameObject.SetActive(false);
			}

			// The callback receives the current selection, which is then cleared.
			if (OnClickedListPlayEtcItem != null && SelectPlayEtcItemInfo != null)
				OnClickedListPlayEtcItem(SelectPlayEtcItemInfo);
			SelectPlayEtcItemInfo = null;
			RefreshScrollObject_EtcItem();
		}
	}
	#endregion


	//////////////////////////////////////////////////////////////////////
	#region Sell Crest
	bool OpenSellPopup(HHLocalizedTextArchetype SellText, HHCrestItemInfo itemInfo)
	{
		// Without the text no popup opens. The price comes from the enchant data for the crest's
		// grade and level and is 0 when no entry exists. The template receives {0} as the crest
		// name and {1} as the price.
		if (SellText == null) return false;
		int price = 0;
		cgt_CrestEnchantMiscInfo EnchantMiscInfo = ArchetypeDataMgr.GetCrestEnchantMiscInfo(itemInfo.ItemGrade, itemInfo.EnchantLv);
		if (EnchantMiscInfo != null)
			price = EnchantMiscInfo.SellPrice;
        // GetLocalizedText hands out a copy of a text with placeholders, so formatting it here
        // leaves the stored template as it is.
        SellText.TextValue = string.Format(SellText.TextValue, HHGameHUDHelper.GetCrestFormName(itemInfo), price);

		// SellCrestInfo is set only after a popup exists, because the OK handler reads it when the
		// request is sent.
		HHPopupMessage msgPopup = HudCtrl.NewMessageBox();
		if (msgPopup == null) return false;
		SellCrestInfo = itemInfo;
		msgPopup.Init(SellText, HHPopupMessage.eType.YesNo);
		// OK sends the sell request and then closes; Cancel only closes.
		msgPopup.AddDelegate(HHPopupMessage.eButtonType.Cancel, msgPopup.onClickedPopupClose);
		msgPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClicked_SellOK);
		msgPopup.AddDelegate(HHPopupMessage.eButtonType.OK, msgPopup.onClickedPopupClose);

		return true;
	}

	/// <summary>
	/// Sends the request for the crest that OpenSellPopup stored.
	/// </summary>
	public void OnClicked_SellOK()
	{
		ReqSellOwnedCrestItem(SellCrestInfo);
	}
	#endregion


	//////////////////////////////////////////////////////////////////////
	#region Server
	///
	/// Server
	///
	HHCrestItemInfo SellCrestInfo = null;
	/// <summary>
	/// The response delegate is set before the request, so this response is routed to
	/// ResSellOwnedCrestItem.
	/// </summary>
	private void ReqSellOwnedCrestItem(HHCrestItemInfo targetCrest)
	{
		HttpClient.ResponseDelegate = ResSellOwnedCrestItem;
		HttpClient.ReqSellOwnedCrestItem(targetCrest.OwnedCrestItemInfoIdx, targetCrest.ItemCode);
	}
	
	private void ResSellOwnedCrestItem(StringBuilder IncomingData)
	{
		// Only responses that pass HudCtrl's error check reach SuccessedSellCrest.
		SellOwnedCrestItemResponse response = JsonConvert.DeserializeObject<SellOwnedCrestItemResponse>(IncomingData.ToString());
		if (HudCtrl.HttpResponseErrorCheck(response))
			SuccessedSellCrest(response);
	}
	
	/// <summary>
	/// Applies a confirmed sale locally. On the Equip tab it removes the crest from the first
	/// character found wearing it, then drops it from every crest list, refreshes wealth and shows
	/// a success popup.
	/// </summary>
	private void SuccessedSellCrest(SellOwnedCrestItemResponse response)
	{
		if (CurrentListTap == eListTap.Equip)
		{
			// Only the first character and the first slot found holding the crest are changed.
			// That slot's index becomes -1 and its item id becomes 0.
			for (int i = 0, max = NetworkPlayer.OwnedCharacter.Count; i < max; ++i)
			{
				bool isHave = false;
				if (NetworkPlayer.OwnedCharacter[i].CrestItem1 == SellCrestInfo.OwnedCrestItemInfoIdx)
				{
					NetworkPlayer.OwnedCharacter[i].CrestItem1SlotIdx = -1;
					NetworkPlayer.OwnedCharacter[i].CrestItem1 = 0;
					isHave = true;
				}
				else if (NetworkPlayer.OwnedCharacter[i].CrestItem2 == SellCrestInfo.OwnedCrestItemInfoIdx)
				{
					NetworkPlayer.OwnedCharacter[i].CrestItem2SlotIdx = -1;
					NetworkPlayer.OwnedCharacter[i].CrestItem2 = 0;
					isHave = true;
				}
				else if (NetworkPlayer.OwnedCharacter[i].CrestItem3 == SellCrestInfo.OwnedCrestItemInfoIdx)
				{
					NetworkPlayer.OwnedCharacter[i].CrestItem3SlotIdx = -1;
					NetworkPlayer.OwnedCharacter[i].CrestItem3 = 0;
					isHave = true;
				}
				else if (NetworkPlayer.OwnedCharacter[i].CrestItem4 == SellCrestInfo.OwnedCrestItemInfoIdx)
				{
					NetworkPlayer.OwnedCharacter[i].CrestItem4SlotIdx = -1;
					NetworkPlayer.OwnedCharacter[i].CrestItem4 = 0;
					isHave = true;
				}

				// The crest's stat bonuses are subtracted before GetCharStatCalculator recomputes
				// the character.
				if (isHave)
				{
					NetworkPlayer.OwnedCharacter[i].STR -= SellCrestInfo.STR;
					NetworkPlayer.OwnedCharacter[i].DEX -= SellCrestInfo.DEX;
					NetworkPlayer.OwnedCharacter[i].WIS -= SellCrestInfo.WIS;
					NetworkPlayer.OwnedCharacter[i].CRI -= SellCrestInfo.CRI;
					NetworkPlayer.OwnedCharacter[i].CDMG -= SellCrestInfo.CDMG;
					NetworkPlayer.OwnedCharacter[i].AGI -= SellCrestInfo.AGI;
					NetworkPlayer.OwnedCharacter[i].PDEF -= SellCrestInfo.PDEF;
					NetworkPlayer.OwnedCharacter[i].MDEF -= SellCrestInfo.MDEF;
					NetworkPlayer.OwnedCharacter[i].HP -= SellCrestInfo.HP;
					NetworkPlayer.OwnedCharacter[i].HPA -= SellCrestInfo.HPA;
					NetworkPlayer.OwnedCharacter[i].HPR -= SellCrestInfo.HPR;
					NetworkPlayer.OwnedCharacter[i] = HHGameHUDHelper.GetCharStatCalculator(NetworkPlayer.OwnedCharacter[i]);
					break;
				}
			}
		}

		// A selected crest is passed to the scene's callback before it is removed from the
		// selection.
		if (SelectCrestInfoList.Contains(SellCrestInfo) && OnClickedListCrestItem != null)
			OnClickedListCrestItem(SellCrestInfo);
		// The crest is removed from all four crest lists, and the rows are rebound at the current
		// scroll position.
		OwnedCrestItemInfoList.Remove(SellCrestInfo);
		EquipCrestItemInfoList.Remove(SellCrestInfo);
		CombineCrestItemInfoList.Remove(SellCrestInfo);
		SelectCrestInfoList.Remove(SellCrestInfo);
		RefreshItemScroll();

		// The player info from the response replaces the local copy, and the wealth display is
		// refreshed from it.
		NetworkPlayer.PlayerInfo = response.PlayerInfo;
		if (HHWealthInfo.instance != null)
			HHWealthInfo.instance.SetWealthInfo();

		// Without the success text no popup is shown. {0} receives the reward amount, and
		// "%VALUE%" is replaced with the crest name.
		HHLocalizedTextArchetype LocalizedArchetype = ArchetypeDataMgr.GetLocalizedText("ITEM_SELL_SUCCESS");
		if(LocalizedArchetype == null || SellCrestInfo == null) return;
		LocalizedArchetype.TextValue = string.Format(LocalizedArchetype.TextValue, response.RewardAmount);
		LocalizedArchetype.TextValue = LocalizedArchetype.TextValue.Replace("%VALUE%", HHGameHUDHelper.GetCrestFormName(SellCrestInfo));
		HHPopupMessage successPopup = HudCtrl.NewMessageBox();
		if(successPopup != null) successPopup.Init(LocalizedArchetype, HHPopupMessage.eType.Ok);
	}
	#endregion


	//////////////////////////////////////////////////////////////////////
	#region ExternalMethod
	public void UsedCrestInfo(HHCrestItemInfo CrestInfo)
	{
		// Removes the crest from the owned, Combine and selection lists, but not the equipped
		// list, then rebuilds from the top.
		if (OwnedCrestItemInfoList.Contains(CrestInfo))
			OwnedCrestItemInfoList.Remove(CrestInfo);
		if (CombineCrestItemInfoList.Contains(CrestInfo))
			CombineCrestItemInfoList.Remove(CrestInfo);
		if (SelectCrestInfoList.Contains(CrestInfo))
			SelectCrestInfoList.Remove(CrestInfo);
		ResetScrollItem();
	}

	public void UpdateCrestInfo(HHCrestItemInfo NewCrestInfo)
	{
		// Replaces the entry with the same OwnedCrestItemInfoIdx, searching the owned list first
		// and then the equipped list. An equipped match also goes through UpdateEquipedCrest. The
		// new object is appended and placed by the re-sort at the end.
		HHCrestItemInfo foundCrest = OwnedCrestItemInfoList.FindByOwnedCrestItemInfo(NewCrestInfo.OwnedCrestItemInfoIdx);
		if (foundCrest != null)
		{
			OwnedCrestItemInfoList.Remove(foundCrest);
			OwnedCrestItemInfoList.Add(NewCrestInfo);
		}
		else
		{
			foundCrest = EquipCrestItemInfoList.FindByOwnedCrestItemInfo(NewCrestInfo.OwnedCrestItemInfoIdx);
			if (foundCrest != null)
			{
				HHGameHUDHelper.UpdateEquipedCrest(foundCrest, NewCrestInfo);
				EquipCrestItemInfoList.Remove(foundCrest);
				EquipCrestItemInfoList.Add(NewCrestInfo);
			}
		}
		// A crest that reaches max level becomes a Combine candidate.
		if (NewCrestInfo.EnchantLv >= CrestReinforce_MaxLevel)
			CombineCrestItemInfoList.Add(NewCrestInfo);

		// The old object is swapped for the new one in the selection. The new crest is added even
		// if the old one was not selected.
		if (SelectCrestInfoList.Contains(foundCrest))
			SelectCrestInfoList.Remove(foundCrest);
		SelectCrestInfoList.Add(NewCrestInfo);
		CrestSortTypeChange();
	}

	public void NewCrestInfo(HHCrestItemInfo CrestInfo)
	{
		// New crests always go to the owned list. They join Combine only at max level, and
		// CrestSortTypeChange then re-sorts and rebuilds from the top.
		OwnedCrestItemInfoList.Add(CrestInfo);
		if (CrestInfo.EnchantLv >= CrestReinforce_MaxLevel)
			CombineCrestItemInfoList.Add(CrestInfo);

		CrestSortTypeChange();
	}
	
	public void RemoveCrestItemInfo(HHCrestItemInfo CrestInfo)
	{
		// Removes the crest from the owned, Combine and selection lists, not the equipped list,
		// then rebuilds from the top.
		OwnedCrestItemInfoList.Remove(CrestInfo);
		if (CombineCrestItemInfoList.Contains(CrestInfo))
			CombineCrestItemInfoList.Remove(CrestInfo);
		if (SelectCrestInfoList.Contains(CrestInfo))
			SelectCrestInfoList.Remove(CrestInfo);
		ResetScrollItem();
	}

	public void UsedOwnedShapeChangeItem(OwnedShapeChangeItem PlayEtcItemInfo, int UsedCount)
	{
		// Finds the first entry with the same ItemCode and adds UsedCount to it. Its Count is read
		// afterwards, and the entry is dropped once that is zero or below.
		for (int i = 0, imax = OwnedShapeChangeItem.Count; i < imax; ++i)
		{
			if(string.Equals(OwnedShapeChangeItem[i].ItemCode, PlayEtcItemInfo.ItemCode))
			{
				OwnedShapeChangeItem[i].UsedCount += UsedCount;
				if(OwnedShapeChangeItem[i].Count <= 0)
					OwnedShapeChangeItem.RemoveAt(i);
				break;
			}
		}
		
		// The use is also recorded on NetworkPlayer under the same item code.
		NetworkPlayer.UsedOwnedInventoryItem(PlayEtcItemInfo.ItemCode, UsedCount);

		// Reference comparison; the selection is cleared only if it is the same object that was
		// passed in.
		if (PlayEtcItemInfo == SelectPlayEtcItemInfo)
			SelectPlayEtcItemInfo = null;
		ResetScrollItem();
	}
	#endregion
}
}
