/*
 * Runs the crest reinforce panel: the player picks one target crest, then adds ingredient crests,
 * at most one per IngredientObjs slot, and the panel previews the resulting level, progress, stat
 * and price. InsertCrest decides where each clicked crest goes, and SetReinforceInfo and
 * SetIngredientObjects redraw the preview from the shared TargetCrestInfo, IngredientCrestInfos
 * and DefaultMainStat. The reinforce button asks for confirmation and then sends the target and
 * ingredient indexes to the server. On success, the server's crest becomes the new target, the
 * ingredient list is emptied and the scene is told which crests were consumed. SetReinforceInfo
 * needs a non-null target and a DefaultMainStat already set by InsertCrest.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.GameAnalytics;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using static CYRATIA.Unity.Client.HHProtocol;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHRefineryReinforce : HHFrontendBase
	{
		#region INSPECTOR
		/// <summary>
		/// One ingredient slot's icon and frame; the length of IngredientObjs caps how many
		/// ingredients InsertCrest accepts.
		/// </summary>
		[System.Serializable]
		public class IngredientObject
		{
			public UITexture Icon;
			public UISprite Frame;
		}

		public HHUILabel		lblName;				// 크레스트 이름
		public UITexture		texTargetCrest;			// 크레스트 아이콘
		public UISprite			sprCrestFrame;			// 크레스트 프레임
		public UILabel			lblBeforeStat;			// 강화 전 스텟
		public UILabel			lblAfterStat;			// 강화 후 스텟
		public HHUILabel		lblSpecialStat;			// 특별 스텟 툴팁
		public GameObject		goStrIcon;				// STR icon
		public GameObject		goDexIcon;				// DEX icon
		public GameObject		goWisIcon;				// WIS icon
		public UILabel			lblReinforceLv;			// 강화 레벨
		public UIProgressBar	ExpProgress;			// 강화 수치
		public UISprite			sprCurrency;			// 스톤 아이콘
		public UILabel			lblPrice;				// 강화 비용
		public IngredientObject[] IngredientObjs;		// 재료 아이콘 오브젝트
		#endregion

		#region MEMBERS
		private UIButton		btnReinforce;

		/// <summary>
		/// Kept in insertion order; OnClickedIngredientCrest always removes the newest entry.
		/// </summary>
		private List<HHCrestItemInfo> IngredientCrestInfos = new List<HHCrestItemInfo>();
		private HHCrestItemInfo	TargetCrestInfo;
		/// <summary>
		/// Zero means not loaded yet; the CrestReinforce_MaxLevel property fills it on first read.
		/// </summary>
		private int				_CrestReinforce_MaxLevel = 0;
		/// <summary>
		/// Set by SetReinforceInfo when the predicted level reaches the maximum; while true,
		/// InsertCrest refuses further ingredients.
		/// </summary>
		private bool			isMaxLevel = false;
		/// <summary>
		/// Target's main stat minus the table stat for its current level, so adding the table stat
		/// of a predicted level gives the after value.
		/// </summary>
		private int				DefaultMainStat;
		/// <summary>
		/// Sum of ingredient charges from the last SetReinforceInfo, used in the confirmation text.
		/// </summary>
		private int				EnchantPrice = 0;
		#endregion

		#region PUBLIC MEMBERS
		public HHRefineryScene.VoidDelegateCrestInfo 	ClearSelectCrest;
		public HHHUDBase.VoidDelegateVoid				AllClearSelectCrest;
		public HHRefineryScene.VoidDelegateCrestInfo	DestReinforceCrestInfo;
		public HHRefineryScene.VoidDelegateCrestInfo	ReinforceCrestInfo;
		public Color			UpColor = Color.green;
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Activating the object also runs Active, which drops the current selection; deactivating
		/// keeps it.
		/// </summary>
		public bool isEnabled {
			get {
				return gameObject.activeSelf;
			}
			set {
				gameObject.SetActive(value);
				if (value) Active();
			}
		}
		#endregion

		#region UNITY_CALLBACK
		void Start()
		{
			Init();
		}
		#endregion

		public void Init()
		{
            InitButton();
			ClearInfo();
		}

		void InitButton()
		{
			if (texTargetCrest != null) {
				texTargetCrest.enabled = false;
				UIButton btnTarget = texTargetCrest.GetComponentInChildren<UIButton>();
				if (btnTarget != null)
					btnTarget.onClick.AddDelegateExt(OnClickedTargetCrest);
			}

			// Searches the children breadth-first by name, so the button may sit at any depth.
			Transform trReinforce = NxActorBase.FindObjectByNameBFS(transform, "btnReinforce");
			if (trReinforce != null) {
				btnReinforce = trReinforce.GetComponent<UIButton>();

				if (btnReinforce != null)
					btnReinforce.onClick.AddDelegateExt(OnClicked_Reinforce);
			}
		}

		void ClearInfo()
		{
			if (lblName != null)
				lblName.text = string.Empty;

			if (texTargetCrest != null)
				texTargetCrest.enabled = false;

			sprCrestFrame.spriteName = "ItemSlot";

			if (lblBeforeStat != null)
				lblBeforeStat.text = "0";

			if (lblAfterStat != null) {
				lblAfterStat.text = "0";
				lblAfterStat.color = lblBeforeStat.color;
			}

			if (lblSpecialStat != null)
				lblSpecialStat.text = string.Empty;

			if (goStrIcon != null)
				goStrIcon.SetActive(false);

			if (goDexIcon != null)
				goDexIcon.SetActive(false);

			if (goWisIcon != null)
				goWisIcon.SetActive(false);

			if (ExpProgress != null)
				ExpProgress.value = 0;

			// With nothing selected, the level reads "0/max"; reading the property may load the
			// max level from fixed data.
			lblReinforceLv.text = string.Format("{0}/{1}", 0, CrestReinforce_MaxLevel);

			if (lblPrice != null) {
				lblPrice.text = string.Empty;
				sprCurrency.gameObject.SetActive(false);
			}
			
			if (IngredientObjs != null) {
				for (int i=0; i<IngredientObjs.Length; i++) {
					IngredientObjs[i].Icon.enabled = false;
					IngredientObjs[i].Frame.enabled = false;
				}
			}
		}

		public void OnClickedTargetCrest()
		{
			// Clicking an empty target does nothing; otherwise the target and all ingredients are
			// dropped and the scene is told to clear every selection.
			if (TargetCrestInfo == null) return;

			TargetCrestInfo = null;
			IngredientCrestInfos.Clear();

			if (AllClearSelectCrest != null) AllClearSelectCrest();

			ResetInfo();
		}

		public void OnClickedIngredientCrest()
		{
			// Tells the scene to unselect the newest ingredient before removing it, then
			// recomputes the preview and slots.
			if (IngredientCrestInfos.Count == 0) return;

			if (ClearSelectCrest != null) 
				ClearSelectCrest( IngredientCrestInfos[IngredientCrestInfos.Count-1] );
			IngredientCrestInfos.RemoveAt(IngredientCrestInfos.Count-1);

			SetReinforceInfo();
			SetIngredientObjects();
		}

		void Active()
		{
			ResetInfo();
		}

		void ResetInfo()
		{
			// Turning smoothing off lets the progress bar jump straight to zero instead of
			// animating.
			ExpProgress.SmoothChangeValue = false;
			TargetCrestInfo = null;
			IngredientCrestInfos.Clear();

			if (AllClearSelectCrest != null)
				AllClearSelectCrest();

			ClearInfo();
		}

		int CrestReinforce_MaxLevel {
			get {
				// Loaded once from fixed data, falling back to 30 when the entry is missing; a
				// stored value of 0 causes the lookup to run again on every read.
				if (_CrestReinforce_MaxLevel == 0) {
					cgt_GameFixedData data = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("CrestReinforce_MaxLevel");
					if (data != null) {
						_CrestReinforce_MaxLevel = data.IntValue;
					} else {
						_CrestReinforce_MaxLevel = 30;
					}
				}

				return _CrestReinforce_MaxLevel;
			}
		}

		private void SetTargetObject()
		{
			if (TargetCrestInfo == null) {
				ResetInfo();
				return;
			}

			if (lblName != null)
				lblName.text = HHGameHUDHelper.GetCrestFormName(TargetCrestInfo);

			if (texTargetCrest != null) {
				texTargetCrest.enabled = true;
				NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon(TargetCrestInfo, ref texTargetCrest);
			}

			// Frame sprite comes from the grade with two digits, e.g. grade 3 gives
			// "CrestFrame03".
			sprCrestFrame.spriteName = string.Format("CrestFrame{0:00}", TargetCrestInfo.ItemGrade);

			if (lblBeforeStat != null) {
				// Only the stat matching StatType is shown; any other type leaves the label
				// unchanged.
				switch (TargetCrestInfo.StatType)
				{
				case (int)MainStatType.STR:		lblBeforeStat.text = TargetCrestInfo.STR.ToString("#,##0");	break;
				case (int)MainStatType.DEX:		lblBeforeStat.text = TargetCrestInfo.DEX.ToString("#,##0");	break;
				case (int)MainStatType.WIS:		lblBeforeStat.text = TargetCrestInfo.WIS.ToString("#,##0");	break;
				}
			}

			if (lblSpecialStat != null)
				lblSpecialStat.text = HHGameHUDHelper.GetCrestItemBonusStatString(TargetCrestInfo);

			SetStatIcon();

			lblReinforceLv.text = string.Format("{0}/{1}", TargetCrestInfo.EnchantLv, CrestReinforce_MaxLevel);
		}

		private void SetStatIcon()
		{
			if (goStrIcon != null)
				goStrIcon.SetActive( TargetCrestInfo.StatType == (int)MainStatType.STR ? true : false);

			if (goDexIcon != null)
				goDexIcon.SetActive( TargetCrestInfo.StatType == (int)MainStatType.DEX ? true : false);

			if (goWisIcon != null)
				goWisIcon.SetActive( TargetCrestInfo.StatType == (int)MainStatType.WIS ? true : false);
		}

		private void SetReinforceInfo()
		{
			EnchantPrice = 0;
			// Starts from the target's accumulated points and adds each ingredient's EnchantPoint
			// and Charge from the table row for its grade and enchant level; ingredients without a
			// row add nothing.
			float fENum = TargetCrestInfo.EnchantAccumulatePoint;
			for (int i=0; i<IngredientCrestInfos.Count; i++) {
				cgt_CrestEnchantMiscInfo data = ArchetypeDataMgr.GetCrestEnchantMiscInfo(IngredientCrestInfos[i].ItemGrade, IngredientCrestInfos[i].EnchantLv);
				if (data == null) continue;

				EnchantPrice += data.Charge;
				fENum += data.EnchantPoint;
			}

			int		iLevelUp = -1;
			float	fValue = 0;
			int		iMax = 0;
			int		iMin = 1;
			cgt_CrestEnchantInfo data2 = null;
			// Walks levels EnchantLv+1, +2, and so on, taking each row's band iMin..iMax, and
			// stops once fENum fits in the band or no row exists. Example: EnchantLv 2, fENum 150;
			// level 3 has accumulate 101 and max 100, giving band 0..100, and 150 > 100, so the
			// walk continues; level 4 has accumulate 301 and max 200, giving band 100..300, so it
			// stops with iLevelUp 1.
			do {
				iLevelUp++;
				data2 = ArchetypeDataMgr.GetCrestEnchantInfo(
					TargetCrestInfo.StatType
					, TargetCrestInfo.ItemGrade
					, TargetCrestInfo.EnchantLv+1+iLevelUp
				);
				if (data2 == null) break;

				iMax = data2.EnchantAccumulatePoint-1;
				iMin = iMax - data2.EnchantMaxPoint;
			} while (fENum > iMax);
			isMaxLevel = false;
			
			// The whole part counts the levels gained and the fraction is the progress in the next
			// band; in the example, (150-100)/(300-100)+1 = 1.25.
			fValue = (fENum - iMin) / (iMax - iMin) + iLevelUp;
			// At or past the maximum level the fraction is dropped and one is added (1.25 becomes
			// 2), and isMaxLevel blocks more ingredients.
			if (TargetCrestInfo.EnchantLv + iLevelUp >= CrestReinforce_MaxLevel)
			{
				fValue = (int)fValue + 1;
				isMaxLevel = true;
			}
			ExpProgress.value = fValue;

			// Displayed level is clamped to the maximum, even if the points would go further.
			lblReinforceLv.text = string.Format("{0}/{1}", Mathf.Min(TargetCrestInfo.EnchantLv + iLevelUp, CrestReinforce_MaxLevel), CrestReinforce_MaxLevel);

			int iUpStat = 0;
			// Looks up the row for the predicted level EnchantLv+iLevelUp; with no gain this is
			// the current level, so the after value equals the before value.
			data2 = ArchetypeDataMgr.GetCrestEnchantInfo(
				TargetCrestInfo.StatType
				, TargetCrestInfo.ItemGrade
				, TargetCrestInfo.EnchantLv+iLevelUp
			);
			if (data2 != null) {
				switch (data2.StatType)
				{
				case (int)MainStatType.STR:		iUpStat = data2.STR;		break;
				case (int)MainStatType.DEX:		iUpStat = data2.DEX;		break;
				case (int)MainStatType.WIS:		iUpStat = data2.WIS;		break;
				}
			}

			lblAfterStat.text = (DefaultMainStat + iUpStat).ToString("#,##0");
			// Highlighted in UpColor whenever the table stat is nonzero, not only when it differs
			// from the before value.
			if (iUpStat != 0)
				lblAfterStat.color = UpColor;
			else
				lblAfterStat.color = lblBeforeStat.color;

			sprCurrency.gameObject.SetActive(true);
			lblPrice.text = EnchantPrice.ToString("#,##0");
			// Passes the icon and price label together so they are placed after the price text
			// changes.
			HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] {
				sprCurrency
				, lblPrice
			});
		}

		private void SetIngredientObjects()
		{
			// Slot i shows ingredient i; slots beyond the ingredient count are hidden.
			for (int i=0; i<IngredientObjs.Length; i++) {
				if (IngredientCrestInfos.Count <= i) {
					IngredientObjs[i].Icon.enabled = false;
					IngredientObjs[i].Frame.enabled = false;
				} else {
					IngredientObjs[i].Icon.enabled = true;
					NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon(IngredientCrestInfos[i], ref IngredientObjs[i].Icon);
					IngredientObjs[i].Frame.enabled = true;
					IngredientObjs[i].Frame.spriteName = string.Format("CrestFrame{0:00}", IngredientCrestInfos[i].ItemGrade);
				}
			}
		}

		/// <summary>
		/// return true only when can insert
		/// </summary>
		public bool InsertCrest(HHCrestItemInfo CrestInfo)
		{
			// Checks run in order: re-clicking the target resets everything, re-clicking an
			// ingredient removes it, an empty target slot takes the crest, and otherwise the crest
			// is appended if a slot is free and the maximum is not reached. False means the crest
			// was not taken.
			if (TargetCrestInfo == CrestInfo) {
				ResetInfo();
				return true;
			}

			if (IngredientCrestInfos.Contains(CrestInfo)) {
				IngredientCrestInfos.Remove(CrestInfo);
				SetReinforceInfo();
				SetIngredientObjects();
				return true;
			}

			if (TargetCrestInfo == null) {
				// A crest already at the maximum level cannot become a target and shows a warning.
				if (CrestInfo.EnchantLv == CrestReinforce_MaxLevel) {
					HHPopupMessage pop = HudCtrl.NewMessageBox();
					if (pop != null)
					{
						pop.InitLocalizedText("CREST_REINFORCE_WARNING_MAX_LEVEL_TARGET", (int)HHPopupMessage.eButtonSet.OK);
					}
					return false;
				}

				TargetCrestInfo = CrestInfo;
				// Example: STR crest with STR 120 whose current-level row gives STR 20 yields
				// DefaultMainStat 100; a predicted row with STR 35 then shows 135.
				cgt_CrestEnchantInfo data = ArchetypeDataMgr.GetCrestEnchantInfo(TargetCrestInfo.StatType, TargetCrestInfo.ItemGrade, TargetCrestInfo.EnchantLv);
				switch (TargetCrestInfo.StatType)
				{
				case (int)MainStatType.STR:		DefaultMainStat = TargetCrestInfo.STR - (data == null ? 0 : data.STR);	break;
				case (int)MainStatType.DEX:		DefaultMainStat = TargetCrestInfo.DEX - (data == null ? 0 : data.DEX);	break;
				case (int)MainStatType.WIS:		DefaultMainStat = TargetCrestInfo.WIS - (data == null ? 0 : data.WIS);	break;
				}

				SetTargetObject();
				SetReinforceInfo();
				// Smoothing is enabled only after the first draw, so the initial value appears at
				// once.
				ExpProgress.SmoothChangeValue = true;
				return true;
			}

			if (IngredientCrestInfos.Count < IngredientObjs.Length && isMaxLevel == false) {
				IngredientCrestInfos.Add(CrestInfo);
				SetReinforceInfo();
				SetIngredientObjects();
				return true;
			}
			return false;
		}

		#region BUTTON_CALLBACK
		public void OnClicked_Reinforce()
		{
			// Needs a target and at least one ingredient; otherwise a warning popup is shown.
			if (TargetCrestInfo == null || IngredientCrestInfos.Count <= 0) {
				HHPopupMessage pop = HudCtrl.NewMessageBox();
				if (pop != null)
				{
					pop.InitLocalizedText("CREST_REINFORCE_WARNING", (int)HHPopupMessage.eButtonSet.OK);
				}
				return;
			}

			HHLocalizedTextArchetype text = ArchetypeDataMgr.GetLocalizedText("CREST_REINFORCE");
			if (text == null) return;

			// Fills {0} with the price and replaces %VALUE% with the target's name, storing the
			// result back into the text object.
			text.TextValue = string.Format(text.TextValue, EnchantPrice);
			text.TextValue = text.TextValue.Replace("%VALUE%", HHGameHUDHelper.GetCrestFormName(TargetCrestInfo));

			HHPopupMessage pop2 = HudCtrl.NewMessageBox();
			if (pop2 != null)
			{
				pop2.Init(text, (int)HHPopupMessage.eButtonSet.OKCancel);
				// Cancel only closes; OK sends the request and then closes.
				pop2.AddDelegate(HHPopupMessage.eButtonType.Cancel, pop2.onClickedPopupClose);
				pop2.AddDelegate(HHPopupMessage.eButtonType.OK, OnClicked_RequestReinforce);
				pop2.AddDelegate(HHPopupMessage.eButtonType.OK, pop2.onClickedPopupClose);
			}
		}

		public void OnClicked_RequestReinforce()
		{
			List<long> IngredientsList = new List<long>();
			for (int i=0; i<IngredientCrestInfos.Count; i++)
				IngredientsList.Add(IngredientCrestInfos[i].OwnedCrestItemInfoIdx);

			// The response handler is assigned before the request is sent, so the reply reaches
			// EnchantOwnedCrestItemDelegate.
			HttpClient.ResponseDelegate = EnchantOwnedCrestItemDelegate;
			HttpClient.ReqEnchantOwnedCrestItem(TargetCrestInfo.OwnedCrestItemInfoIdx, TargetCrestInfo.ItemCode, IngredientsList);
		}
		#endregion

		#region HTTP_CALLBACKS
		private void EnchantOwnedCrestItemDelegate(System.Text.StringBuilder IncomingData)
		{
			EnchantOwnedCrestItemResponse response = JsonConvert.DeserializeObject<EnchantOwnedCrestItemResponse>(IncomingData.ToString());
			// When the error check fails, the panel state stays unchanged.
			if (HudCtrl.HttpResponseErrorCheck(response) == false) return;

			SuccessedReinforceCrest(response);
		}

		private void SuccessedReinforceCrest(EnchantOwnedCrestItemResponse response)
		{
			NetworkPlayer.PlayerInfo = response.PlayerInfo;
			if (HHWealthInfo.instance != null)
				HHWealthInfo.instance.SetWealthInfo();

			// Each consumed ingredient is reported to the scene while the list still holds it.
			for (int i=0, max=IngredientCrestInfos.Count; i<max; i++) {
				if (DestReinforceCrestInfo != null) 
					DestReinforceCrestInfo(IngredientCrestInfos[i]);
			}

			HHCrestItemInfo RespCrestItemInfo = HHCrestItemInfo.GetHHOwnedCrestItemInfo(response.EnchantOwnedCrestItemInfo);
			
			if (ReinforceCrestInfo != null)
				ReinforceCrestInfo(RespCrestItemInfo);
			
			// Receives both the new crest and the old target, so it must run before
			// TargetCrestInfo is overwritten.
			HHRefineryScene.instance.OpenCrestPopup(RespCrestItemInfo, TargetCrestInfo, HHCrestPopup.eCrestPopupType.Reinforce);
			
			TargetCrestInfo = RespCrestItemInfo;
			IngredientCrestInfos.Clear();
			
			// Smoothing is off during the redraw so the bar jumps to the new crest's values; with
			// no ingredients, SetReinforceInfo shows only its current progress.
			ExpProgress.SmoothChangeValue = false;
			
			SetTargetObject();
			SetReinforceInfo();
			SetIngredientObjects();

			ExpProgress.SmoothChangeValue = true;


			HHGameAnalyticsHelper.LogEvent("SuccessedReinforceCrest", RespCrestItemInfo.ItemCode
				, string.Format("ItemGrade: {0}, StatType: {1}, CrestItemType: {2}, CrestFormType: {3}"
					, RespCrestItemInfo.ItemGrade
					, (MainStatType)RespCrestItemInfo.StatType
					, (CrestItemType)RespCrestItemInfo.CrestItemType
					, (CrestFormType)RespCrestItemInfo.CrestFormType
					), 0L);
		}
		#endregion
	}
}
