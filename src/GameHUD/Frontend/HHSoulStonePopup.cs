/*
 * Shows a popup for one soul-stone item, from which the player can acquire or promote the
 * character it belongs to. The item fields are set from outside before Start runs. Start fills the
 * icon, name, stone count, price and button text from archetype data, and builds a list of
 * navigation rows that point to places where the item can be found. The promotion button checks
 * stones and gold, then sends one upgrade request. The response handler updates the local
 * inventory and gold, then runs a success coroutine. After an upgrade the coroutine refreshes this
 * popup; after an acquisition it opens the character info popup in its place. A static instance
 * lets only one popup live at a time, and a static delegate tells the squad scene when the popup
 * closes or a promotion succeeds.
 */
using UnityEngine;
using Telnolor;
using Telnolor.Core;
using Telnolor.HiddenHeart;
using System.Collections.Generic;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.AssetBundleHelper;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.Helper.GameAnalytics;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHSoulStonePopup : HHPopupBase
    {
        /// <summary>
        /// Sound asset key that both success coroutines play, loading it first when it is not yet
        /// cached.
        /// </summary>
        private const string CharacterUpgradeSuccessSFXPath		= "Sounds.Sounds.SFX_UI_Class_Up";

        /// <summary>
        /// Zero means the character is not owned yet, so the popup takes the acquire path. Any
        /// other value is looked up to find the next grade.
        /// </summary>
        [System.NonSerialized] public long OwnedCharIdx = 0;
        [System.NonSerialized] public string ItemCode = null;
        [System.NonSerialized] public int OwnedItemCount = 0;

        // UI
        public UITexture ItemIcon = null;
        public UILabel lblName = null;
        public UILabel lblCount = null;
        public UIButton btnPromotion = null;
        public HHUILabel lblPromotion = null;
        public UILabel lblPrice = null;
        public UIWidget[] PriceWidgets = null;

        // Navigation
        public GameObject NaviObject = null;
        /// <summary>
        /// Maps a navigation row index to the scene its move button opens. Rows without a button
        /// take an index but have no key here.
        /// </summary>
        Dictionary<int, GAMEHUD_SCENE> MovePoints = new Dictionary<int, GAMEHUD_SCENE>();
        /// <summary>
        /// Holds a stage only for rows that lead to a specific scenario or coop stage, using the
        /// same row index as MovePoints.
        /// </summary>
        Dictionary<int, cgt_StageInfo> MoveStageInfos = new Dictionary<int, cgt_StageInfo>();

        // Info
        private cgt_CharacterPromotionInfo PromotionInfo = null;
        private cgt_ItemNavigationInfo ItemNavigationInfo = null;

        // Delegate
        public static HHSquadManagementScene.VoidDelegate ClosedSoulStonePopupDelegate = null;

        // Button
        private float ButtonDelay = 0.15f;

        #region singleton
        private static HHSoulStonePopup _instance = null;
        public static HHSoulStonePopup instance { get { return _instance; } }
        /// <summary>
        /// The first popup registers itself as the instance and in the frontend's open-popup list.
        /// Any later copy destroys itself at once, so only one soul-stone popup exists at a time.
        /// </summary>
        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                if (HudCtrl as HHFrontendController != null)
                {
                    (HudCtrl as HHFrontendController).OpenedPopupList.Add(gameObject, true);
                }
                HHGameAnalyticsHelper.LogScreen(GetType().Name);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        /// <summary>
        /// Clearing the selected CID and closing the popup-list entry happen before the instance
        /// check, so they also run when a duplicate destroys itself.
        /// </summary>
        protected void OnDestroy()
        {
            HHSquadManagementScene.SoulStonePopup_SelectCID = 0;

            if (HudCtrl as HHFrontendController != null)
            {
                (HudCtrl as HHFrontendController).OpenedPopupList.Closed(gameObject);
            }

            // A second copy that destroyed itself in Awake leaves the open popup's instance and
            // listener alone.
            if (_instance != this)
                return;
            _instance = null;

            if (ClosedSoulStonePopupDelegate != null)
                ClosedSoulStonePopupDelegate();
        }
        #endregion

        #region Init
        /// <summary>
        /// The popup gives up only when both the item code is empty and the owned count is zero.
        /// Either one being set is enough to build the view.
        /// </summary>
        void Start()
        {
            if (string.IsNullOrEmpty(ItemCode) && (OwnedItemCount == 0))
            {
                Destroy(gameObject);
                return;
            }

            SetItemInfo();
        }
        /// <summary>
        /// Counts ButtonDelay down by each frame's time until it reaches zero or below.
        /// </summary>
        void Update()
        {
            if (ButtonDelay > 0.0f) ButtonDelay -= Time.deltaTime;
        }
        /// <summary>
        /// Also called again after a successful upgrade, so it rereads the owned grade and the
        /// promotion row each time. The thumbnail falls back to the item code when the item has no
        /// thumbnail.
        /// </summary>
        void SetItemInfo()
        {
			// Archetype
            int Grade = 1;
            var itemInfo = ArchetypeDataMgr.GetPlayPersistentItemInfo(ItemCode);

			// Icon
            HHGameHUDHelper.instance.SetItemIcon(itemInfo != null && !string.IsNullOrEmpty(itemInfo.ThumbImg) ? itemInfo.ThumbImg : ItemCode, ref ItemIcon);

			// Name
			lblName.text = HHLocalizedTextDataManager.instance.GetGameDataLocalizedText(ItemCode);

            // 승급할 성급은 ?
            if (OwnedCharIdx != 0)
            {
                // For example, an owned character at grade 3 gives Grade 4, and the promotion row
                // for grade 4 is loaded. A missing character leaves Grade at 1.
                OwnedCharInfo ownedCharInfo = NetworkPlayer.GetOwnedCharacter(OwnedCharIdx);
                if (ownedCharInfo != null)
                {
                    Grade = ownedCharInfo.Grade + 1;
                }
            }

            // 승급 정보.
            PromotionInfo = ArchetypeDataMgr.GetCharacterPromotionInfoEID(ItemCode, Grade);
            if (PromotionInfo != null)
            {
                // Formats with group separators, so a charge of 12500 shows as "12,500". The price
                // widgets are then re-laid out to fit the new text.
                lblPrice.text = PromotionInfo.Soul_Charge.ToString("#,###");
                HHGameHUDHelper.SortingWidgetsLocation(PriceWidgets);
            }
            else
            {
                lblPrice.gameObject.transform.parent.gameObject.SetActive(false);
                btnPromotion.isEnabled = false;
            }

            // Stone Count
            Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype countText = ArchetypeDataMgr.GetLocalizedText("SOUL_STONE_COUNT");
            if (countText != null)
            {
                // The localized text takes the owned count as {0} and the required count as {1}.
                // The required count is 0 when there is no promotion row.
                lblCount.text = string.Format(countText.TextValue, OwnedItemCount, PromotionInfo == null ? 0 : PromotionInfo.Soul_Count);
            }

            // Button Text
            if (Grade == 1)
            {
                lblPromotion.SetLocalizedText("ACQUIRE_CHARACTER");
            }
            else
            {
                lblPromotion.SetLocalizedText("UPGRADE_CHARACTER");
            }

            // Navigation.
            if (MovePoints.Count == 0)
            {
                SetNavigation();
            }
            InitDev();
        }
        /// <summary>
        /// Each enabled source in the navigation row adds one UI row, in a fixed order. `index` is
        /// both the row position and the MovePoints key. A move target is stored under the current
        /// index just before SetNaviObject uses that index and then increments it.
        /// </summary>
        void SetNavigation()
        {
            ItemNavigationInfo = ArchetypeDataMgr.GetItemNavigationInfo(ItemCode);
            if (ItemNavigationInfo == null)
            {
                return;
            }

            // isFirst stays true until the first row is made, so that row reuses the template
            // object and later rows are clones.
            bool isFirst = true;
            int index = 0;

            // Gacha Shop
            if (ItemNavigationInfo.GachaShop != 0)
            {
                MovePoints.Add(index, GAMEHUD_SCENE.GACHA_SHOP);
                Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype textData = ArchetypeDataMgr.GetLocalizedText("GACHA_SHOP");
                if (textData != null)
                {
                    SetNaviObject(ref index, ref isFirst, textData.TextValue);
                }
            }

            // Item Shop
            if (ItemNavigationInfo.ItemShop != 0)
            {
                MovePoints.Add(index, GAMEHUD_SCENE.SHOP);
                Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype textData = ArchetypeDataMgr.GetLocalizedText("ITEM_SHOP");
                if (textData != null)
                {
                    SetNaviObject(ref index, ref isFirst, textData.TextValue);
                }
            }

            // Arena Shop
            if (ItemNavigationInfo.ArenaShop != 0)
            {
                MovePoints.Add(index, GAMEHUD_SCENE.ARENA_SHOP);
                Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype textData = ArchetypeDataMgr.GetLocalizedText("ARENA_SHOP");
                if (textData != null)
                {
                    SetNaviObject(ref index, ref isFirst, textData.TextValue);
                }
            }

            // Scenario (ex. 1000205)
            if (string.IsNullOrEmpty(ItemNavigationInfo.Scenario) == false)
            {
                string[] scenarios = ItemNavigationInfo.Scenario.Split(',');
                for (int i = 0; i < scenarios.Length; ++i)
                {
                    // Splits a stage id into its parts: 1000205 gives stageType 100, chapter (205
                    // / 100) = 2 and stage 5.
                    int itemStageId     = scenarios[i].ToIntegerEx();
                    int stageType       = itemStageId / 10000;
                    int chapter         = (itemStageId % 10000) / 100;
                    int stage           = (itemStageId % 100);
                    cgt_StageInfo stageInfo = ArchetypeDataMgr.GetStageInfo(MatchType.SCENARIO, (StageType)stageType, chapter, stage);
                    // Closed stages still get a row, but with no move target and no button. Only
                    // opened stages can be jumped to.
                    bool isOpened = HHGameHUDHelper.IsOpenedScenarioStage(stageInfo);
                    if (isOpened)
                    {
                        MovePoints.Add(index, GAMEHUD_SCENE.WORLD_MAP);
                        MoveStageInfos.Add(index, stageInfo);
                    }

                    Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype textData   = ArchetypeDataMgr.GetLocalizedText("ITEM_NAVIGATION_SCENARIO");
                    // The stage part chooses the difficulty label: 1 is easy, 2 is normal and any
                    // other value is hard, so stage 5 shows hard.
                    Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype textDiff   = ArchetypeDataMgr.GetLocalizedText(stage == 1 ? "SCENARIO_DIFFICULTY_EASY" : stage == 2 ? "SCENARIO_DIFFICULTY_NORMAL" : "SCENARIO_DIFFICULTY_HARD");
                    SetNaviObject(ref index, ref isFirst, string.Format("{0} {1}-{2} ({3})", textData.TextValue, stageType, chapter, textDiff.TextValue), !isOpened);
                }
            }
            
            // Ruin
            if (ItemNavigationInfo.Ruin != 0)
            {
                // Ruin and wave defense rows are text only. They pass true for isNotMoveBtn, so
                // they take an index without a MovePoints entry.
                Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype textData = ArchetypeDataMgr.GetLocalizedText("ITEM_NAVIGATION_RUIN");
                if (textData != null)
                {
                    SetNaviObject(ref index, ref isFirst, textData.TextValue, true);
                }
            }

            // Wave defense
            if (ItemNavigationInfo.WaveDefense != 0)
            {
                Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype textData = ArchetypeDataMgr.GetLocalizedText("ITEM_NAVIGATION_WAVE_DEFENSE");
                if (textData != null)
                {
                    SetNaviObject(ref index, ref isFirst, textData.TextValue, true);
                }
            }

            // Arena Match
            if (ItemNavigationInfo.Arena != 0)
            {
                MovePoints.Add(index, GAMEHUD_SCENE.ARENA_READY);
                Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype textData = ArchetypeDataMgr.GetLocalizedText("ITEM_NAVIGATION_ARENA");
                if (textData != null)
                {
                    SetNaviObject(ref index, ref isFirst, textData.TextValue);
                }
            }

            // Coop
            if (string.IsNullOrEmpty(ItemNavigationInfo.COOP) == false)
            {
                string[] scenarios = ItemNavigationInfo.COOP.Split(',');
                for (int i = 0; i < scenarios.Length; ++i)
                {
                    int itemStageId     = scenarios[i].ToIntegerEx();
                    int stageType       = itemStageId / 10000;
                    int chapter         = (itemStageId % 10000) / 100;
                    int stage           = (itemStageId % 100);
                    // Coop stages are looked up first as COOP and then as INDIVIDUAL. An id found
                    // under neither type adds no row and does not use an index.
                    cgt_StageInfo stageInfo = ArchetypeDataMgr.GetStageInfo(MatchType.COOP, (StageType)stageType, chapter, stage);
                    if (stageInfo == null)
                    {
                        // Item.xml에 Individual항목이 불명확 하느데, COOP, Individual 모두 갈 수 있는 곳.
                        stageInfo = ArchetypeDataMgr.GetStageInfo(MatchType.INDIVIDUAL, (StageType)stageType, chapter, stage);
                    }

                    if (stageInfo != null)
                    {
                        MovePoints.Add(index, GAMEHUD_SCENE.COOP_LIST);
                        MoveStageInfos.Add(index, stageInfo);
                        Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype textData = ArchetypeDataMgr.GetLocalizedText("ITEM_NAVIGATION_COOP");
                        SetNaviObject(ref index, ref isFirst, string.Format("{0} - {1}", textData.TextValue, HHLocalizedTextDataManager.instance.GetGameDataLocalizedText(stageInfo.StageName)));
                    }
                }
            }

            // Desc
            if (string.IsNullOrEmpty(ItemNavigationInfo.Descriptions) == false)
            {
                // Any description is always the last row and never has a move button.
                SetNaviObject(ref index, ref isFirst, HHLocalizedTextDataManager.instance.GetGameDataLocalizedText(ItemNavigationInfo.Descriptions), true);
            }
        }
        /// <summary>
        /// Row spacing comes from the template parent's UIWidget height when there is one, and from
        /// 75 otherwise. Later rows are placed at height times index below the template, so with a
        /// height of 75, row 2 sits 150 units down.
        /// </summary>
        GameObject GetNaviObject(int index, bool isFirst)
        {
            int NaviObjectSize = 75;
            GameObject NaviParentObject = NaviObject.transform.parent.gameObject;
            UIWidget WorldNaviWidget = NaviObject.transform.parent.GetComponent<UIWidget>();
            if (WorldNaviWidget != null) NaviObjectSize = WorldNaviWidget.height;

            if (isFirst) return NaviObject;
            GameObject newNaviObj = NGUITools.AddChild(NaviParentObject, NaviObject);
            newNaviObj.transform.localPosition = Vector3.down * (NaviObjectSize * index);
            return newNaviObj;
        }
        void SetNaviObject(ref int index, ref bool isFirst, string desc)
        {
            SetNaviObject(ref index, ref isFirst, desc, false);
        }
        /// <summary>
        /// Fills one row. Text-only rows widen the "Desc" label to 502 and the frame to 528, taking
        /// the space the hidden button would use. Rows with a button use 400 and 472.
        /// </summary>
        void SetNaviObject(ref int index, ref bool isFirst, string desc, bool isNotMoveBtn)
        {
            GameObject newNaviObj = GetNaviObject(index, isFirst);
            UILabel[] DescLabels = newNaviObj.GetComponentsInChildren<UILabel>();
            for (int i = 0; i < DescLabels.Length; i++)
            {
                if (string.Equals(DescLabels[i].name, "Desc"))
                {
                    DescLabels[i].text = desc;
                    if (isNotMoveBtn) DescLabels[i].width = 502;
                    else DescLabels[i].width = 400;
                    
                }
            }
            UIButton MoveButton = newNaviObj.GetComponentInChildren<UIButton>();
            if (MoveButton != null)
            {
                if (isNotMoveBtn)
                {
					MoveButton.gameObject.SetActive(false);
                }
                else
                {
                    MoveButton.gameObject.SetActive(true);
                    // The button is named after its index and its click passes that index back.
                    // Clearing first leaves only this row's handler, because a cloned row starts
                    // from the template's button.
                    MoveButton.name = index.ToString();
                    MoveButton.onClick.Clear();
                    MoveButton.onClick.AddDelegateExt(OnClicked_Move, index);
                }
            }
            Transform frameTransform = NxActorBase.FindObjectByNameBFS(newNaviObj.transform, "Frame");
            if (frameTransform != null)
            {
                UISprite frameSprite = frameTransform.GetComponent<UISprite>();
                if (frameSprite != null)
                {
                    if (isNotMoveBtn) frameSprite.width = 528;
                    else frameSprite.width = 472;
                }
            }
            // These ref updates are how SetNavigation moves on to the next row. Every row, with or
            // without a button, takes one index.
            isFirst = false;
            index++;
        }
        #endregion

        #region Click
        public void OnClicked_Close()
        {
            Destroy(gameObject);
        }
        /// <summary>
        /// The index from the clicked row picks the scene. A stage is made current first when the
        /// row leads to a specific stage. The promotion character's code is then stored so the
        /// squad scene can select it.
        /// </summary>
        public void OnClicked_Move(object arg)
        {
            int key = (int)arg;
            // Keys can have gaps because rows without a move button still take an index.
            if (MovePoints.ContainsKey(key) == false)
            {
                return;
            }

            if (MovePoints.ContainsKey(key))
            {
                if (MoveStageInfos.ContainsKey(key))
                {
                    NetworkPlayer.SetCurrentStage(MoveStageInfos[key]);
                }
                (HudCtrl as HHFrontendController).sceneChangeSideMenu(MovePoints[key]);
                if (PromotionInfo != null)
                    HHSquadManagementScene.SoulStonePopup_SelectCID = PromotionInfo.CharCode.ToIntegerEx();
            }
        }
        /// <summary>
        /// The stone count is checked before gold. With 8 stones owned and 10 needed, the
        /// lack-of-stones message shows even when there is enough gold. The gold message names
        /// acquire or upgrade depending on whether a character is owned.
        /// </summary>
        public void OnClicked_Promotion()
        {
            if (PromotionInfo == null)
                return;
            
            if (OwnedItemCount < PromotionInfo.Soul_Count)
            {
                HHPopupMessage popup = HudCtrl.NewMessageBox();
                if (popup != null)
                {
                    popup.InitLocalizedText("LACK_OF_SOUL_STONE", 8);
                }
            }
            else if (PromotionInfo.Soul_Charge > NetworkPlayer.PlayerInfo.GameMoney)
            {
                HHPopupMessage popup = HudCtrl.NewMessageBox();
                if (popup != null)
                {
                    popup.InitLocalizedText(OwnedCharIdx == 0 ? "ACQUIRE_CHARACTER_FAIL_GOLD" : "UPGRADE_CHARACTER_FAIL_GOLD", 8);
                }
            }
            else
            {
                ReqUpgradeOwnedCharacter();
            }
        }
        #endregion

        #region HTTP Call
        private void ReqUpgradeOwnedCharacter()
        {
            // isReqUpgrade blocks repeated taps while a request is pending. It is cleared when a
            // response arrives.
            if (true == isReqUpgrade)
            {
                return;
            }

            isReqUpgrade = true;
            // The handler is added once for each request sent. The promotion row's CID is the
            // request argument.
            HttpClient.ResponseDelegate += ResUpgradeOwnedCharacter;
            HttpClient.ReqUpgradeOwnedCharacter(PromotionInfo.CID);
        }

        /// <summary>
        /// The flag is reset before the error check, so a failed response still allows another try.
        /// </summary>
        private void ResUpgradeOwnedCharacter(System.Text.StringBuilder IncomingData)
        {
            isReqUpgrade = false;

            UpgradeOwnedCharacterResponse APIResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<UpgradeOwnedCharacterResponse>(IncomingData.ToString());
            if (HudCtrl.HttpResponseErrorCheck(APIResponse) == false)
            {
                return;
            }

            if (APIResponse.RetUpgrade)
            {
                // The cost is applied on the client to match the server. With 25 stones and a cost
                // of 10, OwnedItemCount becomes 15, and the gold shown is refreshed through
                // HHWealthInfo.
                NetworkPlayer.UsedOwnedInventoryItem(PromotionInfo.Soul_EID, PromotionInfo.Soul_Count);
                OwnedItemCount -= PromotionInfo.Soul_Count;
                NetworkPlayer.PlayerInfo.GameMoney -= PromotionInfo.Soul_Charge;
                if (HHWealthInfo.instance != null) HHWealthInfo.instance.SetWealthInfo();
                
                if (OwnedCharIdx == 0)
                {
                    StartCoroutine(AcquireCharacterSuccess(APIResponse.UpgradeCharInfo));
                }
                else
                {
                    StartCoroutine(UpgradeCharacterSuccess(APIResponse.UpgradeCharInfo));
                }

                // The listener is told about the success right away, while the success coroutine
                // is still running.
                if (ClosedSoulStonePopupDelegate != null)
                {
                    ClosedSoulStonePopupDelegate();
                }
            }
            else
            {
                HHPopupMessage popup = HudCtrl.NewMessageBox();
                if (popup != null)
                {
                    popup.InitLocalizedText(OwnedCharIdx == 0 ? "ACQUIRE_CHARACTER_FAIL" : "UPGRADE_CHARACTER_FAIL", 8);
                }
            }
        }
        /// <summary>
        /// If the success sound is not cached, it starts loading and waits one frame at a time
        /// until loading completes, then plays it at the player's SFX volume. It then stores the
        /// new character info, shows the success message and calls SetItemInfo. Because the grade
        /// went up, that call loads the next promotion row.
        /// </summary>
        private System.Collections.IEnumerator UpgradeCharacterSuccess(OwnedCharInfo OwnedCharInfo)
        {
            AudioClip audioClip = null;
            NxSoundAssetManager SoundAssetManager = NxSingleton<NxSoundAssetManager>.instance;
            if (SoundAssetManager != null)
            {
                audioClip = SoundAssetManager.asset(CharacterUpgradeSuccessSFXPath);
                if (audioClip == null)
                {
                    SoundAssetManager.LoadSoundAsset(CharacterUpgradeSuccessSFXPath);
                    while (SoundAssetManager.IsLoadSoundCompleted == false)
                    {
                        yield return null;
                    }
                    audioClip = SoundAssetManager.asset(CharacterUpgradeSuccessSFXPath);
                }
            }
            if (audioClip != null)
            {
                NGUITools.PlaySound(audioClip, Singleton<Networks.HHPlayerSetting>.instance.VolumeSFX);
            }
            
            // PersonalInfo
            NetworkPlayer.UpdateOwnedCharInfo(OwnedCharInfo);

            Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype LocalData = ArchetypeDataMgr.GetLocalizedText("UPGRADE_CHARACTER_SUCCESS");
            if (LocalData != null)
            {
                HHPopupMessage popup = HudCtrl.NewMessageBox();
                if (popup != null)
                {
					popup.Init(string.Format(LocalData.TextValue, HHLocalizedTextDataManager.instance.GetGameDataLocalizedTextCharacterName(OwnedCharInfo.CID)), 8);
                }
            }

            SetItemInfo();
        }

        /// <summary>
        /// Plays the same sound as the upgrade path. The server's returned index is stored in
        /// OwnedCharIdx before the character is added, so any later refresh treats the character as
        /// owned.
        /// </summary>
        private System.Collections.IEnumerator AcquireCharacterSuccess(OwnedCharInfo OwnedCharInfo)
        {
            AudioClip audioClip = null;
            NxSoundAssetManager SoundAssetManager = NxSingleton<NxSoundAssetManager>.instance;
            if (SoundAssetManager != null)
            {
                audioClip = SoundAssetManager.asset(CharacterUpgradeSuccessSFXPath);
                if (audioClip == null)
                {
                    SoundAssetManager.LoadSoundAsset(CharacterUpgradeSuccessSFXPath);
                    while (SoundAssetManager.IsLoadSoundCompleted == false)
                    {
                        yield return null;
                    }
                    audioClip = SoundAssetManager.asset(CharacterUpgradeSuccessSFXPath);
                }
            }
            if (audioClip != null)
            {
                NGUITools.PlaySound(audioClip, Singleton<Networks.HHPlayerSetting>.instance.VolumeSFX);
            }

            // PersonalInfo
            OwnedCharIdx = OwnedCharInfo.OwnedCharInfoIdx;
            NetworkPlayer.AddOwnedCharacter(OwnedCharInfo);

            Telnolor.HiddenHeart.Archetype.HHLocalizedTextArchetype LocalData = ArchetypeDataMgr.GetLocalizedText("ACQUIRE_CHARACTER_SUCCESS");
            if (LocalData != null)
            {
                HHPopupMessage popup = HudCtrl.NewMessageBox();
                if (popup != null)
                {
					popup.Init(string.Format(LocalData.TextValue, HHLocalizedTextDataManager.instance.GetGameDataLocalizedTextCharacterName(OwnedCharInfo.CID)), 8);
                }
            }

            // With a prefab assigned, the character info popup opens under the same parent and
            // receives this popup's close delegate. This popup is then destroyed. Without a
            // prefab, this popup stays open.
            if (CharacterInfoPopupPrefab != null)
            {
                NGUITools.AddChild(transform.parent.gameObject, CharacterInfoPopupPrefab);
                HHCharacterInfoPopup.ClosedCharacterInfoPopupDelegate = ClosedSoulStonePopupDelegate;
                HHCharacterInfoPopup.instance.Init(OwnedCharIdx);
                Destroy(gameObject);
            }
        }
        /// <summary>
        /// Hides every child button named "btnBuyCharacter", including inactive rows found by the
        /// search.
        /// </summary>
        protected void InitDev()
        {
            UIButton[] btns = GetComponentsInChildren<UIButton>();

            foreach (UIButton btn in btns)
            {
                if (btn.name.Equals("btnBuyCharacter"))
                    btn.gameObject.SetActive(false);
            }
        }
        #endregion

        /// <summary>
        /// Character info prefab opened after a successful acquisition. When it is null, the popup
        /// stays open instead.
        /// </summary>
        public GameObject CharacterInfoPopupPrefab = null;

        /// <summary>
        /// True from the moment a request is sent until its response arrives.
        /// </summary>
        private bool isReqUpgrade;
    }
}
