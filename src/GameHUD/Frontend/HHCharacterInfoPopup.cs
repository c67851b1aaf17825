/*
 * Shows one owned character in a popup: name, grade, class, category, level and experience, core
 * stats, a Spine model preview, a crest frame with its equipped crest forms, soul stone promotion
 * progress, and a sliding panel of detailed stats and skills. Assigning OwnedIndex clears the
 * cached lookups and runs Init, which fills each section in turn. CharInfo and CharInfoArchetype
 * are resolved lazily from the network player's owned characters and the archetype data. The Spine
 * model and the crest frame and forms load asynchronously, each setting a completion flag, and
 * Update stops the loading indicator once both flags are set. The crest-equip and soul stone child
 * popups call back here to redraw rank, stats, soul stone and detail info.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine;
using CYRATIA;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor;
using Telnolor.AssetBundleHelper;
using Telnolor.Core;
using Telnolor.UnityCommon;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Pool;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.CustomUI;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHCharacterInfoPopup : HHPopupBase
	{
		protected long _OwnedIndex = 0;
		/// <summary>
		/// The setter clears both cached lookups so the lazy getters resolve again for the new
		/// index, then reruns Init. Assigning the same value still reruns Init.
		/// </summary>
		public long OwnedIndex
		{
			get { return _OwnedIndex; }
			set
			{
				_OwnedIndex = value;
				_CharInfo = null;
				_CharInfoArchetype = null;

				Init();
			}
		}

		protected OwnedCharInfo _CharInfo = null;
		/// <summary>
		/// The getter does a linear search of NetworkPlayer.OwnedCharacter for the first entry
		/// whose OwnedCharInfoIdx matches. It stays null if there is no match, and then searches
		/// again on every access. The setter lets ClosedSoulStonePopup put a fresh record in place.
		/// </summary>
		protected OwnedCharInfo CharInfo
		{
			get
			{
				if (_CharInfo == null)
				{
					foreach (OwnedCharInfo info in NetworkPlayer.OwnedCharacter)
					{
						if (info.OwnedCharInfoIdx == OwnedIndex)
						{
							_CharInfo = info;
							break;
						}
					}
				}

				return _CharInfo;
			}
			set
			{
				_CharInfo = value;
			}
		}

		protected HHCharacterInfoArchetype _CharInfoArchetype = null;
		/// <summary>
		/// Resolved from CharInfo.CID on first use, so CharInfo must already be non-null here or
		/// the access throws. A null result is looked up again on each access.
		/// </summary>
		protected HHCharacterInfoArchetype CharInfoArchetype
		{
			get
			{
				if (_CharInfoArchetype == null)
					_CharInfoArchetype = ArchetypeDataMgr.GetCharacterInfoArchetype(CharInfo.CID);

				return _CharInfoArchetype;
			}
			set
			{
				_CharInfoArchetype = value;
			}
		}

		/// <summary>
		/// Set by the first Awake and cleared in OnDestroy. A later popup that finds it already set
		/// destroys itself.
		/// </summary>
		private static HHCharacterInfoPopup _instance = null;
		public static HHCharacterInfoPopup instance
		{
			get
			{
				return _instance;
			}
		}

		public UILabel _nameLabel;
		public GameObject _gradeRoot;
		public HHUILabel lblClass;
		public HHUILabel _lblAttribute;

		public GameObject CharacterRoot;
		public UICamera _viewCamera;
		public GameObject _viewRoot;

		protected HHSkeletonAnimation _spineAnimation;
		protected HHCharacterAsset _spineCharacterAsset;

		/// <summary>
		/// Set by LoadAssetDelegate. Update waits for this flag and isLoadCrestObjectComplete
		/// together before it stops the loading indicator.
		/// </summary>
		private bool isLoadCharacterComplete = false;

		public UILabel _level;
		public UIProgressBar _exp;

		public UILabel _healthPower;
		public UILabel _attackPower;
		public UILabel _PDEF;
		public UILabel _MDEF;

		private Transform CrestRoot;
		private HHCrestFrameObject CrestFrameObj;
		/// <summary>
		/// Set when the crest frame is skipped, when the frame has no HHCrestFrameObject component,
		/// or after LoadCrestForm has walked all four slots.
		/// </summary>
		private bool isLoadCrestObjectComplete = false;

		public GameObject PopupRoot;
		public GameObject CrestPopupPrefab;

		public GameObject PromotionRoot;

		public UILabel lblSoulStoneCurrent;
		public UILabel lblSoulStonePurpose;
		public UIProgressBar SoulStoneProgress;

		public GameObject SoulStonePopupPrefab;

		/// <summary>
		/// Owned count of the promotion soul stone, cached by InitSoulStone and handed to the soul
		/// stone popup.
		/// </summary>
		private int SoulStoneItemCount;
		private cgt_CharacterPromotionInfo PromotionInfo;

		/// <summary>
		/// OnDestroy invokes this only for the live instance, then clears it.
		/// </summary>
		public static HHSquadManagementScene.VoidDelegate ClosedCharacterInfoPopupDelegate;

		public TweenPosition tpDetailInfo;
		public UIButton btnDetailInfoOpen;
		public UIButton btnDetailInfoClose;
		public GameObject DetailInfoBackground;
		public Transform DetailInfo_Stat;
		public Transform DetailInfo_Skill;

		/// <summary>
		/// Crest items whose stat bonuses InitDetailInfo_Stat adds up. It is filled one form at a
		/// time by CrestFormLoadCompleted, or rebuilt all at once by CallToDestroyEquipCrestPopup.
		/// </summary>
		private List<HHCrestItemInfo> CrestItemInfos = new List<HHCrestItemInfo>();

		/// <summary>
		/// Only the first instance registers itself in the frontend controller's opened-popup list
		/// and logs the screen. Any later instance destroys its own gameObject. Destroy is
		/// deferred, so code that runs before the end of the frame still sees that object.
		/// </summary>
		void Awake()
		{
			if (_instance == null)
			{
				_instance = this;

				if (HudCtrl as HHFrontendController != null)
					OpenedPopupObjectInfoExtension.Add((HudCtrl as HHFrontendController).OpenedPopupList, gameObject, true);

				Telnolor.Helper.GameAnalytics.HHGameAnalyticsHelper.LogScreen(GetType().Name);
			}
			else
			{
				Destroy(gameObject);
			}
		}

		void Update()
		{
			// Both flags must be true. Resetting them afterwards means Stop is called once per
			// load cycle. If either load never reports, the indicator keeps playing.
			if (isLoadCharacterComplete && isLoadCrestObjectComplete)
			{
				isLoadCharacterComplete = false;
				isLoadCrestObjectComplete = false;

				FBLoadingIndicator.instance.Stop();
			}
		}

		/// <summary>
		/// Public entry point. It is the same as assigning OwnedIndex.
		/// </summary>
		public void Init(long ownedIndex)
		{
			OwnedIndex = ownedIndex;
		}

		/// <summary>
		/// The indicator starts first. An index of zero, or one with no owned character, stops it
		/// and closes the popup. InitSoulStone runs before the pending soul stone check because
		/// OpenSoulStonePopup needs the PromotionInfo it sets. Resetting SoulStonePopup_SelectCID
		/// to 0 makes that request open the popup only once.
		/// </summary>
		protected void Init()
		{
			FBLoadingIndicator.instance.Play();

			if (OwnedIndex == 0)
			{
				FBLoadingIndicator.instance.Stop();
				Destroy(gameObject);
				return;
			}

			if (CharInfo == null)
			{
				FBLoadingIndicator.instance.Stop();
				Destroy(gameObject);
				return;
			}

			InitBaseInfo();
			InitView();
			InitStat();
			InitUIHandler();
			InitCrest();
			InitSoulStone();
			InitDev();

			if (HHSquadManagementScene.SoulStonePopup_SelectCID != 0)
			{
				OpenSoulStonePopup();
				HHSquadManagementScene.SoulStonePopup_SelectCID = 0;
			}

			Telnolor.Helper.GameAnalytics.HHGameAnalyticsHelper.LogScreen(GetType().Name);
		}

		/// <summary>
		/// When the archetype is missing, name, rank, class and category are all left untouched,
		/// even though InitRank only reads CharInfo.
		/// </summary>
		protected void InitBaseInfo()
		{
			if (CharInfoArchetype == null)
				return;

			InitName();
			InitRank();
			InitClass();
			InitAttribute();
		}

		/// <summary>
		/// The class key is "CLASS_" followed by the CharacterClass enum name. If that key has
		/// localized text, the label reads "class, name". Otherwise it shows the name alone.
		/// </summary>
		protected virtual void InitName()
		{
			if (_nameLabel == null)
				return;

			string mt_temp = HHLocalizedTextDataManager.instance.GetGameDataLocalizedTextCharacterName(CharInfoArchetype.CID);
			HHLocalizedTextArchetype mt_Class = ArchetypeDataMgr.GetLocalizedText(string.Format("CLASS_{0}", (CharacterClass)CharInfoArchetype.Class));

			if (mt_Class == null)
				_nameLabel.text = mt_temp;
			else
				_nameLabel.text = string.Format("{0}, {1}", mt_Class.TextValue, mt_temp);
		}

		protected virtual void InitRank()
		{
			HHGameHUDHelper.SetGradeIcon(_gradeRoot.transform, CharInfo.Grade, 0);
		}

		protected virtual void InitClass()
		{
			if (lblClass != null)
				lblClass.SetLocalizedText(string.Format("CLASS_{0}", (CharacterClass)CharInfoArchetype.Class));
		}

		protected virtual void InitAttribute()
		{
			// The key is "CAT_" followed by the upper-cased CharacterCategory enum name.
			if (_lblAttribute != null)
				_lblAttribute.SetLocalizedText(string.Format("CAT_{0}", ((CharacterCategory)CharInfoArchetype.Category).ToString().ToUpper()));
		}

		/// <summary>
		/// Any previous model is unhooked and returned to the pool first, so re-initialising
		/// through OwnedIndex neither leaks pooled characters nor subscribes twice. Only the first
		/// camera tagged "UICamera" is used. It becomes the viewport's source camera, and the model
		/// load starts asynchronously, finishing in LoadAssetDelegate. The loop stops at that
		/// camera even when the viewport component is missing.
		/// </summary>
		protected void InitView()
		{
			if (_viewCamera == null || _viewRoot == null)
				return;

			if (_spineAnimation != null)
				_spineAnimation.UpdateLocal -= UpdateRootBonesDelegate;

			if (_spineCharacterAsset != null)
				NxSingleton<HHSpineCharacterPool>.instance.ReleaseSpineCharacter(_spineCharacterAsset);

			foreach (Camera tempCam in Camera.allCameras)
			{
				if (tempCam.tag.Equals("UICamera"))
				{
					UIViewport tempVP = _viewCamera.GetComponent<UIViewport>();
					if (tempVP != null)
					{
						tempVP.sourceCamera = tempCam;

						if (CharInfoArchetype != null && CharInfoArchetype.FamilyInfo != null)
							NxSingleton<NxAssetLoader>.instance.LoadAsset(CharInfoArchetype.FamilyInfo.SpineModelName, LoadAssetDelegate);
					}

					break;
				}
			}
		}

		/// <summary>
		/// The close delegate fires only for the live instance, so destroyed duplicates do not
		/// trigger it. The pool is checked for null before the model is released to it. The static
		/// instance and delegate are cleared last.
		/// </summary>
		protected void OnDestroy()
		{
			if (_instance == this && ClosedCharacterInfoPopupDelegate != null)
				ClosedCharacterInfoPopupDelegate();

			if (HudCtrl as HHFrontendController != null)
				OpenedPopupObjectInfoExtension.Closed((HudCtrl as HHFrontendController).OpenedPopupList, gameObject);

			if (_spineAnimation != null)
				_spineAnimation.UpdateLocal -= UpdateRootBonesDelegate;

			if (_spineCharacterAsset != null && NxSingleton<HHSpineCharacterPool>.instance != null)
				NxSingleton<HHSpineCharacterPool>.instance.ReleaseSpineCharacter(_spineCharacterAsset);

			if (_instance == this)
			{
				ClosedCharacterInfoPopupDelegate = null;
				_instance = null;
			}
		}

		/// <summary>
		/// The load flag is set before anything that can bail out, so the indicator can still stop
		/// when the pool returns no character. The loaded object itself is ignored, and the pool is
		/// generated and queried by model name. Copying the view root's layer puts the model in
		/// front of the view camera. Root-motion translation is turned off and the root bone is
		/// pinned by UpdateRootBonesDelegate, which keeps the model centred while "Stand" loops.
		/// </summary>
		private void LoadAssetDelegate(UnityEngine.Object loadedObject, string assetName)
		{
			isLoadCharacterComplete = true;

			NxSingleton<HHSpineCharacterPool>.instance.GenerateSpineCharacterPool(CharInfoArchetype.FamilyInfo.SpineModelName);
			_spineCharacterAsset = NxSingleton<HHSpineCharacterPool>.instance.GetSpineCharacter(CharInfoArchetype.FamilyInfo.SpineModelName);

			if (_spineCharacterAsset == null)
				return;

			_spineAnimation = _spineCharacterAsset.CharacterAnimation;

			if (_spineAnimation == null)
				return;

			_spineCharacterAsset.transform.parent = _viewRoot.transform;
			_spineCharacterAsset.gameObject.layer = _viewRoot.layer;
			_spineCharacterAsset.transform.localScale = Vector3.one;
			_spineCharacterAsset.transform.localPosition = Vector3.zero;

			_spineAnimation.UpdateLocal += UpdateRootBonesDelegate;
			_spineAnimation.bEnableRootMotionTranslation = false;
			_spineAnimation.PlayAnimation(1f, 0, "Stand", true, true);
		}

		/// <summary>
		/// Zeroes the root bone's X on every local update, so animations cannot shift the model
		/// sideways.
		/// </summary>
		protected void UpdateRootBonesDelegate(SkeletonRenderer skeleton)
		{
			skeleton.skeleton.RootBone.X = 0;
		}

		/// <summary>
		/// Runs only when idle, meaning no animation or "Stand", so taps during an action are
		/// ignored. UnityEngine.Random.Range with int arguments excludes the maximum, so rnd is 0,
		/// 1 or 2 and picks Move, Skill or Attack. If the model has no animation with that exact
		/// name, one of the names starting with it is chosen at random. If there is none, nothing
		/// plays. The action plays once, and SpineAniFinished returns the model to idle.
		/// </summary>
		public void ChangeSpineAni()
		{
			if (_spineAnimation == null)
				return;

			if (_spineAnimation.AnimationName != null && _spineAnimation.AnimationName != "Stand")
				return;

			string aniName = string.Empty;
			int rnd = UnityEngine.Random.Range(0, 3);
			switch (rnd)
			{
				case 0:
					aniName = "Move";
					break;
				case 1:
					aniName = "Skill";
					break;
				case 2:
					aniName = "Attack";
					break;
			}

			if (_spineAnimation.GetAnimation(aniName) == null)
			{
				string[] List = _spineAnimation.GetAnimationNameByPrefix(aniName);
				if (List == null)
					return;

				if (List.Length == 0)
					return;

				aniName = List[UnityEngine.Random.Range(0, List.Length)];
			}

			_spineAnimation.PlayAnimation(1f, 0, aniName, false, true);
			_spineAnimation.OnSystemFinished += SpineAniFinished;
		}

		/// <summary>
		/// Goes back to the looping "Stand" and unsubscribes, so the handler runs once per action.
		/// </summary>
		public void SpineAniFinished(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
		{
			_spineAnimation.PlayAnimation(1f, 0, "Stand", true, true);
			_spineAnimation.OnSystemFinished -= SpineAniFinished;
		}

		/// <summary>
		/// Values use thousands separators, for example 12345 becomes "12,345". Each label is
		/// optional.
		/// </summary>
		protected void InitStat()
		{
			if (_level != null)
				_level.text = string.Format("Lv.{0}", CharInfo.Level);

			if (_healthPower != null)
				_healthPower.text = CharInfo.HP.ToString("#,##0");

			if (_attackPower != null)
				_attackPower.text = CharInfo.ATK.ToString("#,##0");

			if (_PDEF != null)
				_PDEF.text = CharInfo.PDEF.ToString("#,##0");

			if (_MDEF != null)
				_MDEF.text = CharInfo.MDEF.ToString("#,##0");

			InitExp();
		}

		/// <summary>
		/// At max level the bar is hidden, but its value is still computed. A required experience
		/// of -1 counts as full. Otherwise the fill is the ratio: EXP 250 of 1000 gives 0.25 and
		/// the label "25%". Ratios at or above 1 show as 100%.
		/// </summary>
		protected void InitExp()
		{
			if (_exp == null)
				return;

			if (CharInfo.Level == HHArchetypeDataManager.MaxLevel)
				_exp.gameObject.SetActive(false);

			float MaxExp = ArchetypeDataMgr.GetCharacterLevelExp(CharInfo.Level);
			float CurExp = MaxExp == -1 ? 1.0f : CharInfo.EXP / MaxExp;

			_exp.value = CurExp;

			UILabel label = _exp.GetComponentInChildren<UILabel>();
			if (label != null)
				label.text = string.Format("{0:#,##0}%", (int)(CurExp >= 1.0f ? 100 : CurExp * 100));
		}

		/// <summary>
		/// The list is cleared so forms from a previous character are not counted. With no "Crest"
		/// child, or a frame type outside 1 to 5, crest loading is marked complete at once.
		/// Otherwise the frame is requested asynchronously.
		/// </summary>
		private void InitCrest()
		{
			CrestItemInfos.Clear();
			CrestRoot = NxActorBase.FindObjectByNameBFS(transform, "Crest");
			if (CrestRoot == null || CharInfo.CrestFrameType <= 0 || CharInfo.CrestFrameType > 5)
			{
				isLoadCrestObjectComplete = true;
			}
			else
			{
				NxSingleton<HHGameHUDHelper>.instance.GetCrestFrame(CrestRoot, (CrestFrameType)CharInfo.CrestFrameType, CrestFrameLoadCompleted);
			}
		}

		/// <summary>
		/// Each trigger's click list is cleared before OnClickedCrest is added, so reloading never
		/// stacks handlers. Forms are then loaded one after another by the coroutine.
		/// </summary>
		private void CrestFrameLoadCompleted(UnityEngine.Object obj)
		{
			CrestFrameObj = (obj as GameObject).GetComponent<HHCrestFrameObject>();
			if (CrestFrameObj == null)
			{
				isLoadCrestObjectComplete = true;
				return;
			}

			UIEventTrigger[] trigers = CrestFrameObj.GetComponentsInChildren<UIEventTrigger>();
			for (int i = 0; i < trigers.Length; i++)
			{
				trigers[i].onClick.Clear();
				trigers[i].onClick.Add(new EventDelegate(OnClickedCrest));
			}

			StartCoroutine(LoadCrestForm());
		}

		/// <summary>
		/// Callback given to HHEquipCrestPopup. It puts the frame back at the origin under
		/// CrestRoot, refreshes its sprites, rebinds the triggers, and shows the roots that
		/// OnClickedCrest hid. It then rebuilds the crest list and redraws the dependent sections.
		/// </summary>
		private void CallToDestroyEquipCrestPopup()
		{
			if (NetworkPlayer == null)
				return;

			CrestFrameObj.transform.parent = CrestRoot;
			CrestFrameObj.transform.localPosition = Vector3.zero;

			CrestFrameObj.RefreshFormSprite();

			UIEventTrigger[] trigers = CrestFrameObj.GetComponentsInChildren<UIEventTrigger>();
			for (int i = 0; i < trigers.Length; i++)
			{
				trigers[i].onClick.Clear();
				trigers[i].onClick.Add(new EventDelegate(OnClickedCrest));
			}

			if (CharacterRoot != null) CharacterRoot.SetActive(true);
			if (PromotionRoot != null) PromotionRoot.SetActive(true);

			CrestItemInfos.Clear();
			// Slots are read in order 1 to 4. Items that cannot be found are skipped, so the list
			// holds zero to four entries.
			for (int idx = 0; idx < 4; idx++)
			{
				HHCrestItemInfo CrestItemInfo = null;
				if (idx == 0)
					CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem1);
				else if (idx == 1)
					CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem2);
				else if (idx == 2)
					CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem3);
				else if (idx == 3)
					CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem4);

				if (CrestItemInfo == null)
					continue;

				CrestItemInfos.Add(CrestItemInfo);
			}

			InitRank();
			InitStat();
			InitSoulStone();
			InitDetailInfo();
		}

		/// <summary>
		/// False while a form request is pending. CrestFormLoadCompleted sets it back to true.
		/// LoadCrestFormIdx tells that callback which slot (0 to 3) the arriving form belongs to.
		/// </summary>
		private bool isLoadForm = true;
		private int LoadCrestFormIdx = 0;
		/// <summary>
		/// Handles one slot at a time: it requests a form only when the slot's item id is nonzero
		/// and the item is found, then waits until the callback sets isLoadForm, then advances the
		/// index. Doing this in sequence keeps LoadCrestFormIdx matched to the form being
		/// delivered. Empty slots pass without waiting. After the fourth slot the index is reset,
		/// crest loading is marked complete, and the detail panel is filled with the collected
		/// bonuses.
		/// </summary>
		private IEnumerator LoadCrestForm()
		{
			if (CharInfo.CrestItem1 != 0)
			{
				HHCrestItemInfo CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem1);
				if (CrestItemInfo != null)
				{
					isLoadForm = false;
					NxSingleton<HHGameHUDHelper>.instance.GetCrestForm(CrestFrameObj.transform, CharInfo.CrestItem1SlotIdx, CrestItemInfo.ItemGrade, CrestItemInfo.StatType, (CrestFormType)CrestItemInfo.CrestFormType, CrestFormLoadCompleted);
				}
			}

			while (!isLoadForm)
				yield return null;

			LoadCrestFormIdx++;
			if (CharInfo.CrestItem2 != 0)
			{
				HHCrestItemInfo CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem2);
				if (CrestItemInfo != null)
				{
					isLoadForm = false;
					NxSingleton<HHGameHUDHelper>.instance.GetCrestForm(CrestFrameObj.transform, CharInfo.CrestItem2SlotIdx, CrestItemInfo.ItemGrade, CrestItemInfo.StatType, (CrestFormType)CrestItemInfo.CrestFormType, CrestFormLoadCompleted);
				}
			}

			while (!isLoadForm)
				yield return null;

			LoadCrestFormIdx++;
			if (CharInfo.CrestItem3 != 0)
			{
				HHCrestItemInfo CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem3);
				if (CrestItemInfo != null)
				{
					isLoadForm = false;
					NxSingleton<HHGameHUDHelper>.instance.GetCrestForm(CrestFrameObj.transform, CharInfo.CrestItem3SlotIdx, CrestItemInfo.ItemGrade, CrestItemInfo.StatType, (CrestFormType)CrestItemInfo.CrestFormType, CrestFormLoadCompleted);
				}
			}

			while (!isLoadForm)
				yield return null;

			LoadCrestFormIdx++;
			if (CharInfo.CrestItem4 != 0)
			{
				HHCrestItemInfo CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem4);
				if (CrestItemInfo != null)
				{
					isLoadForm = false;
					NxSingleton<HHGameHUDHelper>.instance.GetCrestForm(CrestFrameObj.transform, CharInfo.CrestItem4SlotIdx, CrestItemInfo.ItemGrade, CrestItemInfo.StatType, (CrestFormType)CrestItemInfo.CrestFormType, CrestFormLoadCompleted);
				}
			}

			while (!isLoadForm)
				yield return null;

			LoadCrestFormIdx = 0;
			isLoadCrestObjectComplete = true;

			InitDetailInfo();
		}

		/// <summary>
		/// isLoadForm is set first, so the coroutine moves on even when the object has no form
		/// component. The current index picks the slot. A found item is initialised, fixed into
		/// that slot of the frame, positioned at the slot's location and recorded for the stat
		/// totals. Otherwise the spawned form is destroyed.
		/// </summary>
		private void CrestFormLoadCompleted(UnityEngine.Object obj)
		{
			isLoadForm = true;

			HHCrestFormObject item = (obj as GameObject).GetComponent<HHCrestFormObject>();
			if (item == null)
				return;

			HHCrestItemInfo CrestItemInfo = null;
			int SlotIdx = -1;

			switch (LoadCrestFormIdx)
			{
				case 0:
					CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem1);
					SlotIdx = CharInfo.CrestItem1SlotIdx;
					break;
				case 1:
					CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem2);
					SlotIdx = CharInfo.CrestItem2SlotIdx;
					break;
				case 2:
					CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem3);
					SlotIdx = CharInfo.CrestItem3SlotIdx;
					break;
				case 3:
					CrestItemInfo = NetworkPlayer.EquippedCrestItem.FindByOwnedCrestItemInfo(CharInfo.CrestItem4);
					SlotIdx = CharInfo.CrestItem4SlotIdx;
					break;
			}

			if (CrestItemInfo != null)
			{
				item.Init(CrestItemInfo.StatType, CrestItemInfo.CrestFormType, CrestItemInfo.ItemGrade, CrestItemInfo);
				CrestFrameObj.FixedEquipCrest(item, SlotIdx);
				item.transform.localPosition = CrestFrameObj.GetSlotLocation(SlotIdx);
				CrestItemInfos.Add(CrestItemInfo);
			}
			else
			{
				Destroy(item.gameObject);
			}
		}

		/// <summary>
		/// Buttons are matched by substring of their GameObject name. The favourite toggle's
		/// onChange is bound through a helper that takes the handler's method name as a string.
		/// </summary>
		protected void InitUIHandler()
		{
			UIButton[] ubs = GetComponentsInChildren<UIButton>();
			foreach (UIButton ub in ubs)
			{
				if (ub.name.Contains("CharacterView"))
				{
					ub.onClick.Add(new EventDelegate(btnClicked_View));
				}
				else if (ub.name.Contains("btnExit"))
				{
					ub.onClick.Add(new EventDelegate(btnClicked_Exit));
				}
			}

			UIToggle ut = GetComponentInChildren<UIToggle>();
			if (ut != null)
				HHExtension.AddDelegate(ut.onChange, this, "onChanged_Favorite", ut);
		}

		public void btnClicked_View()
		{
			ChangeSpineAni();
		}

		public void btnClicked_Exit()
		{
			Destroy(gameObject);
		}

		/// <summary>
		/// Instantiates the crest-equip popup under PopupRoot and passes the index, the shared
		/// frame object and the close callback. The character view and promotion roots stay hidden
		/// until that callback runs. A spawned child without HHEquipCrestPopup is destroyed.
		/// </summary>
		public void OnClickedCrest()
		{
			if (PopupRoot == null || CrestPopupPrefab == null)
				return;

			GameObject child = PopupRoot.AddChild(CrestPopupPrefab);
			if (child != null)
			{
				HHEquipCrestPopup popup = child.GetComponent<HHEquipCrestPopup>();
				if (popup != null)
				{
					popup.Init(OwnedIndex, CrestFrameObj, CallToDestroyEquipCrestPopup);

					if (CharacterRoot != null) CharacterRoot.SetActive(false);
					if (PromotionRoot != null) PromotionRoot.SetActive(false);
				}
				else
				{
					Destroy(child);
				}
			}
		}

		/// <summary>
		/// Looks up promotion data for the next grade, Grade + 1. If there is none, the promotion
		/// section is hidden. The owned count is 0 when the item is not in the inventory.
		/// Mathf.Lerp clamps its fraction to 0 to 1, so the bar spans 0.365 to 0.948: 30 of 60
		/// stones gives 0.5 and a fill of 0.6565. The button's handlers are cleared before one is
		/// added, so repeated calls bind it once.
		/// </summary>
		private void InitSoulStone()
		{
			PromotionInfo = ArchetypeDataMgr.GetCharacterPromotionInfoCID(CharInfo.CID, CharInfo.Grade + 1);
			if (PromotionInfo == null)
			{
				PromotionRoot.SetActive(false);
				return;
			}

			OwnedInventoryItemInfo ownedItem = HHNetworkPlayer.instance.OwnedInventoryItems.FindItem(PromotionInfo.Soul_EID);
			SoulStoneItemCount = (ownedItem != null) ? ownedItem.Count : 0;

			lblSoulStoneCurrent.text = SoulStoneItemCount.ToString();
			lblSoulStonePurpose.text = string.Format("/{0}", PromotionInfo.Soul_Count);
			SoulStoneProgress.value = Mathf.Lerp(0.365f, 0.948f, (float)SoulStoneItemCount / PromotionInfo.Soul_Count);

			UIButton btn = PromotionRoot.GetComponentInChildren<UIButton>();
			if (btn != null)
			{
				btn.onClick.Clear();
				btn.onClick.Add(new EventDelegate(OpenSoulStonePopup));
			}
		}

		/// <summary>
		/// Nothing opens without promotion data or a prefab, or while a soul stone popup already
		/// exists. Its fields are assigned through HHSoulStonePopup.instance right after AddChild,
		/// so that instance must already be set when AddChild returns.
		/// </summary>
		public void OpenSoulStonePopup()
		{
			if (PromotionInfo == null || SoulStonePopupPrefab == null || HHSoulStonePopup.instance != null)
				return;

			GameObject child = PopupRoot.AddChild(SoulStonePopupPrefab);

			HHSoulStonePopup.ClosedSoulStonePopupDelegate = ClosedSoulStonePopup;
			HHSoulStonePopup.instance.ItemCode = PromotionInfo.Soul_EID;
			HHSoulStonePopup.instance.OwnedItemCount = SoulStoneItemCount;
			HHSoulStonePopup.instance.OwnedCharIdx = OwnedIndex;
		}

		/// <summary>
		/// Replaces the cached CharInfo with the network player's current record for this index,
		/// then redraws rank, stats, soul stone progress and detail info. The cached archetype is
		/// kept.
		/// </summary>
		private void ClosedSoulStonePopup()
		{
			if (NetworkPlayer == null)
				return;

			CharInfo = NetworkPlayer.GetOwnedCharacter(OwnedIndex);

			InitRank();
			InitStat();
			InitSoulStone();
			InitDetailInfo();
		}

		/// <summary>
		/// The open button hides at once. Clearing onFinished before adding leaves only the
		/// matching completion handler, which shows the background and close button when the tween
		/// ends.
		/// </summary>
		public void OnClicked_DetailInfoOpen()
		{
			tpDetailInfo.onFinished.Clear();
			tpDetailInfo.onFinished.Add(new EventDelegate(OnFinished_DetailInfoOpened));
			btnDetailInfoOpen.gameObject.SetActive(false);
			tpDetailInfo.PlayForward();
		}

		/// <summary>
		/// The background and close button hide before the reverse tween. The open button reappears
		/// only when the tween finishes.
		/// </summary>
		public void OnClicked_DetailInfoClose()
		{
			tpDetailInfo.onFinished.Clear();
			tpDetailInfo.onFinished.Add(new EventDelegate(OnFinished_DetailInfoClosed));
			DetailInfoBackground.SetActive(false);
			btnDetailInfoClose.gameObject.SetActive(false);
			tpDetailInfo.PlayReverse();
		}

		public void OnFinished_DetailInfoOpened()
		{
			DetailInfoBackground.SetActive(true);
			btnDetailInfoClose.gameObject.SetActive(true);
		}

		public void OnFinished_DetailInfoClosed()
		{
			btnDetailInfoOpen.gameObject.SetActive(true);
		}

		/// <summary>
		/// Called when crest forms finish loading and when either child popup closes, so the
		/// bonuses always reflect the current CrestItemInfos.
		/// </summary>
		private void InitDetailInfo()
		{
			InitDetailInfo_Stat();
			InitDetailInfo_Skill();
		}

		/// <summary>
		/// Crest bonuses are summed, with PDEF and MDEF each combining their D_ and plain parts.
		/// Each row shows CharInfo's value minus the bonus as the base, with the bonus beside it,
		/// so CharInfo's stats are treated as totals that already include crests. HPA and HPR are
		/// scaled by 0.001 before formatting: HPA 1500 shows as "1.5%".
		/// </summary>
		private void InitDetailInfo_Stat()
		{
			int AddStr = 0;
			int AddDex = 0;
			int AddWis = 0;
			float AddCri = 0;
			float AddCriDmg = 0;
			int AddAtk = 0;
			float AddAgi = 0;
			int AddPDef = 0;
			int AddMDef = 0;
			int AddHP = 0;
			float AddHPA = 0;
			float AddHPR = 0;
			for (int i = 0; i < CrestItemInfos.Count; i++)
			{
				AddStr += CrestItemInfos[i].STR;
				AddDex += CrestItemInfos[i].DEX;
				AddWis += CrestItemInfos[i].WIS;
				AddCri += CrestItemInfos[i].CRI;
				AddCriDmg += CrestItemInfos[i].CDMG;
				AddAtk += CrestItemInfos[i].ATK;
				AddAgi += CrestItemInfos[i].AGI;
				AddPDef += (CrestItemInfos[i].D_PDEF + CrestItemInfos[i].PDEF);
				AddMDef += (CrestItemInfos[i].D_MDEF + CrestItemInfos[i].MDEF);
				AddHP += CrestItemInfos[i].HP;
				AddHPA += CrestItemInfos[i].HPA;
				AddHPR += CrestItemInfos[i].HPR;
			}

			Transform temp = null;

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "STR");
			SetDetailInfo_Stat(temp, CharInfo.STR, AddStr);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "DEX");
			SetDetailInfo_Stat(temp, CharInfo.DEX, AddDex);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "WIS");
			SetDetailInfo_Stat(temp, CharInfo.WIS, AddWis);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "HP");
			SetDetailInfo_Stat(temp, CharInfo.HP, AddHP);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "ATK");
			SetDetailInfo_Stat(temp, CharInfo.ATK, AddAtk);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "PDEF");
			SetDetailInfo_Stat(temp, CharInfo.PDEF, AddPDef);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "MDEF");
			SetDetailInfo_Stat(temp, CharInfo.MDEF, AddMDef);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "CRI");
			SetDetailInfo_StatPercent(temp, CharInfo.CRI, AddCri);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "CDMG");
			SetDetailInfo_StatPercent(temp, CharInfo.CDMG, AddCriDmg);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "AGI");
			SetDetailInfo_StatPercent(temp, CharInfo.AGI, AddAgi);

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "HPA");
			SetDetailInfo_StatPercent(temp, CharInfo.HPA * 0.001f, AddHPA * 0.001f, "{0:#,##0.#}%");

			temp = NxActorBase.FindObjectByNameBFS(DetailInfo_Stat, "HPR");
			SetDetailInfo_StatPercent(temp, CharInfo.HPR * 0.001f, AddHPR * 0.001f, "{0:#,##0.###}%");
		}

		/// <summary>
		/// Takes the first HHUILabel and the first UISprite found among the direct children. Both
		/// must exist, or the assignments below throw. With no bonus the label shows the plain
		/// total. Otherwise it uses NGUI colour markup: Stat 120 and AddStat 20 give "100
		/// [00FF00](20)[-]", and a negative bonus is shown in FF0000. The sprite is hidden for a
		/// zero bonus and tinted green or red otherwise.
		/// </summary>
		private void SetDetailInfo_Stat(Transform Root, int Stat, int AddStat)
		{
			if (Root == null)
				return;

			HHUILabel lbl = null;
			UISprite spr = null;

			for (int i = 0, childs = Root.childCount; i < childs; i++)
			{
				if (lbl == null)
					lbl = Root.GetChild(i).GetComponent<HHUILabel>();

				if (spr == null)
					spr = Root.GetChild(i).GetComponent<UISprite>();
			}

			if (AddStat == 0)
			{
				lbl.text = Stat.ToString("#,##0");
			}
			else
			{
				lbl.text = string.Format("{0:#,##0} [{2}]({1:#,##0})[-]", (Stat - AddStat), AddStat, (AddStat > 0 ? "00FF00" : "FF0000"));
			}

			spr.gameObject.SetActive(true);
			if (AddStat == 0)
				spr.gameObject.SetActive(false);
			else
				spr.color = (AddStat > 0 ? Color.green : Color.red);
		}

		/// <summary>
		/// The default format rounds to a whole percent.
		/// </summary>
		private void SetDetailInfo_StatPercent(Transform Root, float Stat, float AddStat)
		{
			SetDetailInfo_StatPercent(Root, Stat, AddStat, "{0:#,##0}%");
		}

		/// <summary>
		/// Same layout as SetDetailInfo_Stat, except the format string is applied separately to the
		/// base and the bonus before they are joined with the colour markup.
		/// </summary>
		private void SetDetailInfo_StatPercent(Transform Root, float Stat, float AddStat, string format)
		{
			if (Root == null)
				return;

			HHUILabel lbl = null;
			UISprite spr = null;

			for (int i = 0, childs = Root.childCount; i < childs; i++)
			{
				if (lbl == null)
					lbl = Root.GetChild(i).GetComponent<HHUILabel>();

				if (spr == null)
					spr = Root.GetChild(i).GetComponent<UISprite>();
			}

			if (AddStat == 0)
			{
				lbl.text = string.Format(format, (Stat - AddStat));
			}
			else
			{
				lbl.text = string.Format("{0} [{2}]({1})[-]", string.Format(format, (Stat - AddStat)), string.Format(format, AddStat), (AddStat > 0 ? "00FF00" : "FF0000"));
			}

			spr.gameObject.SetActive(true);
			if (AddStat == 0)
				spr.gameObject.SetActive(false);
			else
				spr.color = (AddStat > 0 ? Color.green : Color.red);
		}

		/// <summary>
		/// Fills each child of DetailInfo_Skill in order with the next usable skill from nine
		/// slots, A1 through H. Empty ids and skills whose MinOwnerLev is above the character's
		/// level are skipped. idx carries over between children, so each slot is used at most once.
		/// If the slots run out, the remaining children keep their old content. Example: A2 empty
		/// and B needing level 30 at level 20 gives child 0 = A1 and child 1 = C.
		/// </summary>
		private void InitDetailInfo_Skill()
		{
			cgt_CharacterSkillInfo info = ArchetypeDataMgr.GetCharacterSkillInfo(CharInfoArchetype.CID);
			if (info == null)
				return;

			int idx = -1;
			for (int i = 0; i < DetailInfo_Skill.childCount; i++)
			{
				string SID = string.Empty;

				idx++;
				for (; idx <= 8; idx++)
				{
					if (idx == 0)
						SID = info.SkillA1;
					else if (idx == 1)
						SID = info.SkillA2;
					else if (idx == 2)
						SID = info.SkillB;
					else if (idx == 3)
						SID = info.SkillC;
					else if (idx == 4)
						SID = info.SkillD;
					else if (idx == 5)
						SID = info.SkillE;
					else if (idx == 6)
						SID = info.SkillF;
					else if (idx == 7)
						SID = info.SkillG;
					else if (idx == 8)
						SID = info.SkillH;

					if (string.IsNullOrEmpty(SID))
						continue;

					cgt_SkillInfo skillInfo = ArchetypeDataMgr.GetSkillInfo(SID);
					if (skillInfo.MinOwnerLev > CharInfo.Level)
						continue;

					SetDetailInfo_Skill(DetailInfo_Skill.GetChild(i), skillInfo);
					break;
				}
			}
		}

		/// <summary>
		/// The icon texture is set through the HUD helper. A label named exactly "Name" gets the
		/// localized skill name, and every other label gets the description.
		/// </summary>
		private void SetDetailInfo_Skill(Transform Root, cgt_SkillInfo info)
		{
			if (Root == null || info == null)
				return;

			UITexture tex = Root.GetComponentInChildren<UITexture>();
			NxSingleton<HHGameHUDHelper>.instance.SetSkill(info.SID, ref tex);

			HHUILabel[] Label = Root.GetComponentsInChildren<HHUILabel>();
			for (int i = 0, count = Label.Length; i < count; i++)
			{
				if (Label[i].name.Equals("Name"))
				{
					Label[i].text = HHLocalizedTextDataManager.instance.GetGameDataLocalizedText(info.SID);
				}
				else
				{
					Label[i].text = HHLocalizedTextDataManager.instance.GetGameDataLocalizedTextDesctiprion(info.SID);
				}
			}
		}

		/// <summary>
		/// Hides the buy button, matched by exact name, and any button whose name contains
		/// "btnSellCharacter".
		/// </summary>
		protected void InitDev()
		{
			UIButton[] ubs = GetComponentsInChildren<UIButton>();
			foreach (UIButton ub in ubs)
			{
				if (ub.name.Equals("btnBuyCharacter"))
				{
					ub.gameObject.SetActive(false);
				}
				else if (ub.name.Contains("btnSellCharacter"))
				{
					ub.gameObject.SetActive(false);
				}
			}
		}
	}
}
