/*
 * Runs a pre-match popup where the player checks a stage's rewards and ticket cost, builds a squad
 * from a recycled scrolling list of owned characters, and starts the match. The static StageInfo
 * must be set before Start, because Init reads its reward list and ticket count. Squad edits live
 * in ReadyPawnsList and are mirrored into OwnedCharInfos through EquipSlotIdx; closing the list
 * sends them to the server only when they differ from the stored expeditions. Entering a game
 * chains callbacks through HttpClient.ResponseDelegate: an optional session refresh, server
 * notices shown one by one, then RequestEnterGame. Update recycles list rows while the pawn list
 * is open and counts down a short delay before the scene change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Telnolor.Core;
using Telnolor.UnityCommon;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHReadyPopup : HHPopupBase
    {
        /// <summary>
        /// Shared by every popup of this type: set from outside before the popup starts, and set
        /// back to null in OnDestroy.
        /// </summary>
        private static cgt_StageInfo _StageInfo = null;
        public static cgt_StageInfo StageInfo { get { return _StageInfo; } set { _StageInfo = value; } }
        /// <summary>
        /// Which of the three panels is shown; Update reads it to choose between list scrolling and
        /// the scene-change countdown.
        /// </summary>
        public enum ePopupState
        {
            StageInfo = 0,
            PawnList,
            FriendsList
        }
        protected MatchType CurrentMatchType;
        protected ePopupState PopupState = ePopupState.StageInfo;

        /// <summary>
        /// One squad slot in the ready row; the length of ReadyPawnObjs sets how many characters
        /// the squad can hold.
        /// </summary>
        [Serializable]
        public class ReadyPawnObject
        {
            public UITexture Portrait;
            public Transform GradeRoot;

            /// <summary>
            /// The slot's name is kept on the parent of the portrait, and holds the
            /// OwnedCharInfoIdx of the character in that slot, or "0" when the slot is empty, so
            /// click handlers can read back which character was tapped.
            /// </summary>
            public string name { get { return Portrait.transform.parent.name; } set { Portrait.transform.parent.name = value; } }
        }

        /// <summary>
        /// While true, OnClicked_Exit will not close the popup.
        /// </summary>
        protected bool isResponse = false;
        private HHReadyPopup instance;
        public GameObject StageInfoRoot;
        public GameObject MyPawnListRoot;
        public GameObject FriendsListRoot;

        public ReadyPawnObject[] ReadyPawnObjs;
        /// <summary>
        /// The current squad in slot order; position i is shown in ReadyPawnObjs[i] and is sent as
        /// EquipSlotIdx i + 1.
        /// </summary>
        protected List<HHProtocol.OwnedCharInfo> ReadyPawnsList = new List<HHProtocol.OwnedCharInfo>();
        public TweenAlpha ReadyPawnInfo_Tween;
        public GameObject[] ReadyPawnInfo_Indicators;
        public UILabel ReadyPawnInfo_Name;
        public UILabel ReadyPawnInfo_Level;
        public UILabel ReadyPawnInfo_HP;
        public UILabel ReadyPawnInfo_ATK;
        public UILabel ReadyPawnInfo_PDEF;
        public UILabel ReadyPawnInfo_MDEF;
        public UILabel lblBattlePower;

        public UIScrollView RewardScrollView;
        private Transform trRewardScroll;

        /// <summary>
        /// Width of one reward icon, read from the first reward child the first time InitReward
        /// runs; 0 means it has not been read yet.
        /// </summary>
        private int RewardItemGap;
        public TweenAlpha taRewardItemInfo;
        public Transform trRewardItemIndicator;
        public HHUILabel RewardItemName;
        public HHUILabel RewardItemDesc;
        /// <summary>
        /// Horizontal clamp range for the reward indicator, worked out on first use in
        /// SetRewardItemInfo; a MinPos of 0 means not yet computed.
        /// </summary>
        private float RewardItemIndicatorMinPos;
        private float RewardItemIndicatorMaxPos;

        public UILabel lblUsePlayTicketCount;

        public class MyPawnObject : HHGameHUDHelper.CharacterObject
        {
            public GameObject Squad;
            public GameObject Select;
        };
        /// <summary>
        /// One row of the pawn list: a row GameObject, its cells, and the data line it is showing
        /// at the moment.
        /// </summary>
        public class MyPawnObjectGroup
        {
            public GameObject root;
            public MyPawnObject[] CharObjects;
            /// <summary>
            /// Zero-based data row shown by this group; cell j shows OwnedCharInfos[line *
            /// CharChildCount + j].
            /// </summary>
            public int line;

            public Vector3 Location
            {
                get
                {
                    if(root == null) return Vector3.zero;
                    return root.transform.localPosition;
                }
                set
                {
                    if(root == null) return;
                    root.transform.localPosition = value;
                }
            }
        }

        /// <summary>
        /// Client copy of every owned character, sorted for the list, with EquipSlotIdx set to a
        /// nonzero value for squad members.
        /// </summary>
        private List<ClientExpeditionInfo> OwnedCharInfos = new List<ClientExpeditionInfo>();

        /// <summary>
        /// Rows on screen, each bound to a line; rows move between this list and CharDisableObject
        /// and are never destroyed.
        /// </summary>
        private List<MyPawnObjectGroup> CharEnableObject = new List<MyPawnObjectGroup>();
        /// <summary>
        /// Pool of hidden rows, all cells inactive; SetCharScrollObject always takes index 0.
        /// </summary>
        private List<MyPawnObjectGroup> CharDisableObject = new List<MyPawnObjectGroup>();

        protected HHPopupMessage EnterPopup;
        /// <summary>
        /// Set when entering a game starts and cleared only by OnClickedClosePopup, so repeat taps
        /// on the enter button do nothing until a message box is dismissed.
        /// </summary>
        private bool isEnterGameProcess = false;

        /// <summary>
        /// Queue of server notices to show before entering; NotifyEnterGamePopup removes the front
        /// entry each time it shows one.
        /// </summary>
        private List<HHProtocol.NotifyEnterGameInfoData> NotifyEnterGameInfoData;

        /// <summary>
        /// Height of one list row, read from the first child of CharScrollRoot; rows are stacked at
        /// multiples of it.
        /// </summary>
        private float CharScrollItemGap;
        private float CharScrollSizeHeight = 0f;
        /// <summary>
        /// Number of cells per row, taken from the last row InitCharItem walks, so all rows are
        /// expected to have the same number of cells.
        /// </summary>
        private int CharChildCount = 0;
        private Texture texEmpty;

        public Transform CharScrollRoot;
        /// <summary>
        /// Scroll-window top seen on the last UpdateCharScroll; rows are only rebuilt when it
        /// changes.
        /// </summary>
        private float OldCharScrollRectTop = 0f;
        private UIWidget widgetCharScrollRoot;

        private int LineCount;
        private UIScrollView scrollCharView;
        private UIPanel scrollCharPanel;

        /// <summary>
        /// OwnedCharInfoIdx of the highlighted character in the pawn list; 0 clears the detail
        /// panel unless a character has that index.
        /// </summary>
        private long SelectPawnIdx = 0;
        public UITexture SelectPawn_Protrait;
        public Transform SelectPawn_GradeRoot;
        public UILabel SelectPawn_Name;
        public UILabel SelectPawn_Class;
        public UILabel SelectPawn_Level;
        public UILabel SelectPawn_HP;
        public UILabel SelectPawn_ATK;
        public UILabel SelectPawn_PDEF;
        public UILabel SelectPawn_MDEF;

        public GameObject SceneLoadBlind;
        /// <summary>
        /// Update calls left before SceneChange; 0 means no load is waiting.
        /// </summary>
        private int InGameLoadCount = 0;

        /// <summary>
        /// Registers the popup in the frontend controller's open-popup list and logs the screen; if
        /// instance is already set, the object destroys itself instead.
        /// </summary>
        protected virtual void Awake()
        {
            if (instance == null)
            {
                instance = this;
                if (HudCtrl as HHFrontendController != null) {
                    ((HHFrontendController)HudCtrl).OpenedPopupList.Add(gameObject, true);
                }
                Telnolor.Helper.GameAnalytics.HHGameAnalyticsHelper.LogScreen(GetType().Name);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Init must run first, because the panel toggles and SetCurrentStage below rely on the
        /// lists and stage data it sets up.
        /// </summary>
        protected virtual void Start()
        {
            Init();
            if (StageInfoRoot != null)
            {
                StageInfoRoot.SetActive(true);
            }

            if (MyPawnListRoot != null)
            {
                MyPawnListRoot.SetActive(false);
            }

            if (FriendsListRoot != null)
            {
                FriendsListRoot.SetActive(false);
            }

            PopupState = ePopupState.StageInfo;
            NetworkPlayer.SetCurrentStage(HHReadyPopup.StageInfo);
            Telnolor.Helper.GameAnalytics.HHGameAnalyticsHelper.LogScreen(this.GetType().Name);
        }

        /// <summary>
        /// The order matters: the default squad must exist before the slots and battle power are
        /// drawn, and OwnedCharInfos must be filled before InitScrollList counts its lines and
        /// before the selection panel is drawn.
        /// </summary>
        protected virtual void Init()
        {
            // The popup's Init has set its match type, whose recording setting this reads.
            Telnolor.Helper.Singleton<HHPlayerSetting>.instance.UpdateRecordEveryplay(CurrentMatchType);
            InitDefaultReadyPawn();
            SetReadyPawnObject();
            SetBattlePower();

            InitOwnedCharInfos();
            InitReward();
            InitScrollList();

            SelectPawnIdx = 0;
            SetSelectPawnInfo();

            // StageInfo is read here without a null check, so it must already be set when the
            // popup starts.
            if(lblUsePlayTicketCount != null)
                lblUsePlayTicketCount.text = string.Format("x {0}", StageInfo.TicketCount);

            // Only toggles whose parent is named RecordEveryplay are synced with the saved
            // recording setting.
            UIToggle[] toggles = StageInfoRoot.GetComponentsInChildren<UIToggle>();
            for (int i = 0, nMax = toggles.Length; i < nMax; i++) {
                if (toggles[i].transform.parent.name.Equals("RecordEveryplay")) {
                    toggles[i].value = Telnolor.Helper.Singleton<HHPlayerSetting>.instance.bRecordEveryplay;
                }
            }
        }

        /// <summary>
        /// Unregisters from the controller and resets the shared StageInfo, so the next popup needs
        /// a fresh stage before it starts.
        /// </summary>
        protected void OnDestroy()
        {
            if (HudCtrl as HHFrontendController != null) {
                ((HHFrontendController)HudCtrl).OpenedPopupList.Closed(gameObject);
            }
            StageInfo = null;
            instance = null;
        }

        /// <summary>
        /// The row recycling check runs only with the pawn list open, and the scene-change
        /// countdown only on the stage info panel.
        /// </summary>
        protected virtual void Update()
        {
            if(PopupState == ePopupState.PawnList)
            {
                UpdateCharScroll();
            }
            else if(PopupState == ePopupState.StageInfo)
            {
                UpdateSceneChangeDelay();
            }
        }

        /// <summary>
        /// The base popup starts with an empty squad; subclasses override this to fill
        /// ReadyPawnsList, and OrganizePunitiveExpeditionDelegate calls it again to reload the
        /// squad after a failed save.
        /// </summary>
        protected virtual void InitDefaultReadyPawn()
        {
        }

        /// <summary>
        /// Clears the selection and rebuilds the visible rows from the top of the list.
        /// </summary>
        public virtual void ResetMyPawnList()
        {
            SelectPawnIdx = 0;
            ResetCharScrollItem();
            SetSelectPawnInfo();
        }

        public virtual void ResetFriendsList()
        {
        }

        public void OnClicked_Exit()
        {
            if (isResponse) return;
            Destroy(gameObject);
        }

        /// <summary>
        /// PopupState is set before the list is reset so that Update starts recycling rows on the
        /// next frame.
        /// </summary>
        public void OnClicked_MyPawnList()
        {
            if (StageInfoRoot != null)
            {
                StageInfoRoot.SetActive(false);
            }

            if (MyPawnListRoot != null)
            {
                MyPawnListRoot.SetActive(true);
            }

            if (FriendsListRoot != null)
            {
                FriendsListRoot.SetActive(false);
            }

            PopupState = ePopupState.PawnList;

            ResetMyPawnList();
        }

        public virtual void OnClicked_WatchHelpVideo()
        {
        }

        protected virtual void PlayVideoFinished(VoxelBusters.NativePlugins.ePlayVideoFinishReason _reason)
        {
        }


        public void OnClicked_FriendsList()
        {
            if (StageInfoRoot != null)
            {
                StageInfoRoot.SetActive(false);
            }

            if (MyPawnListRoot != null)
            {
                MyPawnListRoot.SetActive(false);
            }

            if (FriendsListRoot != null)
            {
                FriendsListRoot.SetActive(true);
            }

            PopupState = ePopupState.FriendsList;

            ResetFriendsList();
        }

        /// <summary>
        /// When RequestOrganizePunitiveExpedition has sent a request, the list stays open until
        /// OrganizePunitiveExpeditionDelegate closes it; if there is nothing to save, the list
        /// closes at once.
        /// </summary>
        public virtual void OnClicked_CloseList()
        {
            if (!RequestOrganizePunitiveExpedition())
            {
                ClosePawnList();
            }
        }

        /// <summary>
        /// The argument is a slot name, that is, an OwnedCharInfoIdx as text. With the pawn list
        /// open, a tap removes that character from the squad; on the stage panel it shows the
        /// character's stats instead.
        /// </summary>
        public void OnClciekd_ReadyPawn(string name)
        {
            if (PopupState == ePopupState.PawnList)
            {
                ClearReadyPawn(name.ToInt64Ex());
            }
            else
            {
                ReadyPawnInfo(name.ToInt64Ex());
            }
        }

        /// <summary>
        /// The argument is the tapped cell's name, which SetCharScrollObject sets from the
        /// character's OwnedCharInfoIdx.
        /// </summary>
        public void OnClciekd_PawnList(object arg)
        {
            InsertMyPawn(((string)arg).ToInt64Ex());
        }

        public void OnClicked_EnterGame()
        {
            if (isEnterGameProcess)
            {
                return;
            }

            EnterGame();
        }

        /// <summary>
        /// Finds the squad member by OwnedCharInfoIdx and passes its list position so the matching
        /// slot indicator is lit; an empty slot ("0") usually matches nothing and shows nothing.
        /// </summary>
        protected void ReadyPawnInfo(long OwnedCharInfoIdx)
        {
            for (int i = 0; i < ReadyPawnsList.Count; i++)
            {
                if (ReadyPawnsList[i].OwnedCharInfoIdx == OwnedCharInfoIdx)
                {
                    ShowReadyPawnInfo(ReadyPawnsList[i], i);
                    break;
                }
            }
        }

        /// <summary>
        /// Removing a member keeps the others in their order, so no sort is needed; slot indices
        /// are then recomputed and the whole list rebuilt so the squad markers update.
        /// </summary>
        protected virtual void ClearReadyPawn(long OwnedCharInfoIdx)
        {
            for (int i = 0; i < ReadyPawnsList.Count; i++)
            {
                if (ReadyPawnsList[i].OwnedCharInfoIdx == OwnedCharInfoIdx)
                {
                    ReadyPawnsList.RemoveAt(i);
                    break;
                }
            }

            RefreshSlotIndex();
            SetReadyPawnObject();
            SetBattlePower();
            RefreshCharScroll();
        }

        /// <summary>
        /// Orders the squad by a descending integer key: category weight (Tanker 400,000,000,
        /// Warrior 300,000,000, Assaulter 200,000,000, Arbiter 100,000,000, any other 0) + Grade ×
        /// 10,000,000 + HP × 100 + CID. For example, a grade 3 Tanker with 1,500 HP and CID 12 gets
        /// 430,150,012. Each term outranks the next only while the lower terms stay under the next
        /// step, for example HP × 100 under 10,000,000.
        /// </summary>
        protected virtual void SortReadyPawn()
        {
            int nMax = ReadyPawnsList.Count;
            int[] arraySort = new int[ReadyPawnsList.Count];
            for (int nIndex = 0; nIndex < nMax; nIndex++)
            {
                HHCharacterInfoArchetype cgtCharacterInfo = ArchetypeDataMgr.GetCharacterInfoArchetype(ReadyPawnsList[nIndex].CID);
                // A character without archetype data keeps key 0 and sorts to the end.
                if (cgtCharacterInfo == null)
                    continue;

                if(cgtCharacterInfo.Category == (byte)CharacterCategory.Tanker)
                {
                    arraySort[nIndex] =  400000000;
                }
                else if(cgtCharacterInfo.Category == (byte)CharacterCategory.Warrior)
                {
                    arraySort[nIndex] =  300000000;
                }
                else if(cgtCharacterInfo.Category == (byte)CharacterCategory.Assaulter)
                {
                    arraySort[nIndex] =  200000000;
                }
                else if(cgtCharacterInfo.Category == (byte)CharacterCategory.Arbiter)
                {
                    arraySort[nIndex] =  100000000;
                }
                arraySort[nIndex] += ((int)ReadyPawnsList[nIndex].Grade *  10000000);
                arraySort[nIndex] += ((int)ReadyPawnsList[nIndex].HP *  100);
                arraySort[nIndex] += (int)ReadyPawnsList[nIndex].CID;
            }
            // Selection-style sort that swaps the keys and the list entries together, so
            // arraySort[i] always belongs to ReadyPawnsList[i].
            for (int nTarget = 0; nTarget < nMax; nTarget++)
            {
                for (int nCompare = nTarget + 1; nCompare < nMax; nCompare++)
                {
                    if(arraySort[nTarget] < arraySort[nCompare])
                    {
                        // XOR swap of the two keys; the indices always differ, so the values are
                        // not wiped out.
                        arraySort[nTarget] = arraySort[nTarget] ^ arraySort[nCompare];
                        arraySort[nCompare] = arraySort[nTarget] ^ arraySort[nCompare];
                        arraySort[nTarget] = arraySort[nTarget] ^ arraySort[nCompare];

                        HHProtocol.OwnedCharInfo tempHero = ReadyPawnsList[nTarget];
                        ReadyPawnsList[nTarget] =  ReadyPawnsList[nCompare];
                        ReadyPawnsList[nCompare] = tempHero;
                    }
                }
            }
        }

        /// <summary>
        /// Uses two taps: the first tap on a cell only selects it, and a second tap on the already
        /// selected cell adds it to the squad or removes it.
        /// </summary>
        protected virtual void InsertMyPawn(long OwnedCharInfoIdx)
        {
            if (PopupState  != ePopupState.PawnList) return;

            // cgtExpeditionInfo is the same object held in OwnedCharInfos, so adding it to
            // ReadyPawnsList lets RefreshSlotIndex change the instance the list cells read.
            ClientExpeditionInfo cgtExpeditionInfo = OwnedCharInfos.GetExpeditionByOwnedCharInfoIdx(OwnedCharInfoIdx);
            HHProtocol.OwnedCharInfo ownedCharInfo = ReadyPawnsList.GetOwnedCharByCID(cgtExpeditionInfo.CID);  // 투입대기중인지 체크
            // Adding needs four things: no squad member with the same CID, the character not
            // already in the squad, a free slot, and the cell already selected.
            if (ownedCharInfo == null && cgtExpeditionInfo.EquipSlotIdx == 0 && ReadyPawnsList.Count < ReadyPawnObjs.Length && SelectPawnIdx == OwnedCharInfoIdx)     // 투입대기중이 아니라면 추가
            {
                ReadyPawnsList.Add(cgtExpeditionInfo);
                // Slot indices are set before the sort, so here EquipSlotIdx works only as an
                // in-squad flag; the slot numbers sent to the server come from list order in
                // RequestOrganizePunitiveExpedition.
                RefreshSlotIndex();
                SortReadyPawn();
                SetReadyPawnObject();
                SetBattlePower();
            }
            else
            {
                ownedCharInfo = ReadyPawnsList.GetOwnedCharByOwnedCharInfoIdx(OwnedCharInfoIdx);    // OwnedCharInfoIdx 리스트를 찾음
                if (ownedCharInfo != null && cgtExpeditionInfo.EquipSlotIdx != 0 && SelectPawnIdx == OwnedCharInfoIdx) // 투입대기중이면 빼기
                {
                    ReadyPawnsList.Remove(ownedCharInfo);
                    RefreshSlotIndex();
                    SortReadyPawn();
                    SetReadyPawnObject();
                    SetBattlePower();
                }
            }

            // The tapped character becomes the selection in every case, and only the visible
            // cells' Squad and Select markers are repainted.
            SelectPawnIdx = OwnedCharInfoIdx;
            SetSelectPawnInfo();
            SetCharScrollObject();
        }

        /// <summary>
        /// Fills slot i from ReadyPawnsList[i], and clears slots past the end of the list to
        /// portrait 0, no grade and the name "0".
        /// </summary>
        protected void SetReadyPawnObject()
        {
            for (int i = 0; i < ReadyPawnObjs.Length; i++)
            {
                if (ReadyPawnsList.Count > i)
                {
                    ReadyPawnObjs[i].name = ReadyPawnsList[i].OwnedCharInfoIdx.ToString();
                    HHGameHUDHelper.instance.SetPortrait(ReadyPawnsList[i].CID, ref ReadyPawnObjs[i].Portrait);
                    // The grade icon is drawn one depth above the portrait so it stays on top.
                    HHGameHUDHelper.SetGradeIcon(ReadyPawnObjs[i].GradeRoot, ReadyPawnsList[i].Grade, ReadyPawnObjs[i].Portrait.depth + 1);
                }
                else
                {
                    ReadyPawnObjs[i].name = "0";
                    HHGameHUDHelper.instance.SetPortrait(0, ref ReadyPawnObjs[i].Portrait);
                    HHGameHUDHelper.SetGradeIcon(ReadyPawnObjs[i].GradeRoot, 0);
                }
            }
        }

        /// <summary>
        /// Turns on the indicator at the same position as the slot, and turns off all the others.
        /// </summary>
        private void ShowReadyPawnInfo(HHProtocol.OwnedCharInfo OwnedCharInfo, int index)
        {
            for (int i = ReadyPawnInfo_Indicators.Length - 1; i >= 0; --i)
            {
                if (i == index)
                {
                    ReadyPawnInfo_Indicators[i].SetActive(true);
                }
                else
                {
                    ReadyPawnInfo_Indicators[i].SetActive(false);
                }
            }

            // The name is shown as "Class, Name", or as the name alone when there is no localized
            // text for the class.
            HHLocalizedTextArchetype charClass = ArchetypeDataMgr.GetLocalizedText(string.Format("CLASS_{0}", ((CharacterClass)OwnedCharInfo.Class).ToString()));
            string strCharName = HHLocalizedTextDataManager.instance.GetGameDataLocalizedTextCharacterName(OwnedCharInfo.CID);
            if (charClass == null)
            {
                ReadyPawnInfo_Name.text = strCharName;
            }
            else
            {
                ReadyPawnInfo_Name.text = string.Format("{0}, {1}", charClass.TextValue, strCharName);
            }
            ReadyPawnInfo_Level.text = string.Format("Lv.{0}", OwnedCharInfo.Level);
            // The "#,###" format prints a value of 0 as an empty string.
            ReadyPawnInfo_HP.text = OwnedCharInfo.HP.ToString("#,###");
            ReadyPawnInfo_ATK.text = OwnedCharInfo.ATK.ToString("#,###");
            ReadyPawnInfo_PDEF.text = OwnedCharInfo.PDEF.ToString("#,###");
            ReadyPawnInfo_MDEF.text = OwnedCharInfo.MDEF.ToString("#,###");

            ReadyPawnInfo_Tween.tweenFactor = 0f;
            ReadyPawnInfo_Tween.PlayForward();
        }

        /// <summary>
        /// The sum of each squad member's battle power; an empty squad shows as blank, not "0",
        /// because of the "#,###" format.
        /// </summary>
        protected void SetBattlePower()
        {
            int BattlePower = 0;
            for (int i = 0; i < ReadyPawnsList.Count; i++)
            {
                BattlePower += HHGameHUDHelper.CalculateBattlePower(ReadyPawnsList[i].OwnedCharInfoIdx);
            }

            lblBattlePower.text = BattlePower.ToString("#,###");
        }

        /// <summary>
        /// The first two reward entries keep their prefab position and name and are only switched
        /// on. Entry i ≥ 2 takes RewardList item i − 2 and is placed i icon widths right of the
        /// first entry. The last existing trigger is the template for any extra entries. For
        /// example, "A,B,C" needs 5 entries: with 4 triggers, one clone is added at x offset 4 ×
        /// RewardItemGap.
        /// </summary>
        protected void InitReward()
        {
            if (RewardScrollView == null) return;
            if (trRewardScroll == null) trRewardScroll = RewardScrollView.transform;
            if (RewardItemGap == 0)
            {
                UIWidget widget = RewardScrollView.transform.GetChild(0).GetComponent<UIWidget>();
                RewardItemGap = widget.width;
            }

            UIEventTrigger[] triggers = RewardScrollView.GetComponentsInChildren<UIEventTrigger>();
            GameObject objTemplate = triggers[triggers.Length - 1].gameObject;
            Vector3 firstLocation = triggers[0].transform.localPosition;

            string[] listReward = StageInfo.RewardList.Split(',');
            for (int i = 0, nMax = listReward.Length + 2; i < nMax; i++)
            {
                GameObject objChild = null;
                if (triggers.Length > i)
                {
                    objChild = triggers[i].gameObject;
                    objChild.SetActive(true);
                    // A handler is added only if the trigger has none, so calling InitReward again
                    // does not attach it twice.
                    if(triggers[i].onClick.Count == 0)
                        triggers[i].onClick.AddDelegateExt(OnClicked_Reward, triggers[i]);
                }
                else
                {
                    objChild = NGUITools.AddChild(objTemplate.transform.parent.gameObject, objTemplate);
                    UIEventTrigger dummyTrigger = objChild.GetComponent<UIEventTrigger>();
                    // A clone copies the template's click list, so it is cleared before the
                    // clone's own trigger is bound.
                    dummyTrigger.onClick.Clear();
                    dummyTrigger.onClick.AddDelegateExt(OnClicked_Reward, dummyTrigger);
                }

                if (i >= 2)
                {
                    objChild.transform.localPosition = firstLocation + Vector3.right * (RewardItemGap * i);
                    objChild.name = listReward[i - 2];
                    UITexture texItem = objChild.GetComponent<UITexture>();
                    //1.3.3 아이템 썸네일 처리
                    HHGameHUDHelper.instance.SetItemIcon(ThumbnailImgName(listReward[i - 2]), ref texItem);
                }
            }

            // Leftover entries from a longer earlier list are hidden and moved back to the first
            // position.
            if (listReward.Length + 2 < triggers.Length)
            {
                for (int i = listReward.Length + 2, nMax = triggers.Length; i < nMax; ++i)
                {
                    triggers[i].gameObject.SetActive(false);
                    triggers[i].transform.localPosition = firstLocation;
                }
            }

            RewardScrollView.ResetPosition();
        }

        /// <summary>
        /// Looks the code up as a shop item, then as a consumable, then as a persistent item; the
        /// first match decides, and its ThumbImg is used when set, otherwise the code itself.
        /// </summary>
        private string ThumbnailImgName(string ItemCode)
        {
            cgt_ShopItemInfo shopItem = ArchetypeDataMgr.GetShopItemInfo(ItemCode);
            if (shopItem != null)
            {
                return string.IsNullOrEmpty(shopItem.ThumbImg) ? ItemCode : shopItem.ThumbImg;
            }
            else
            {
                cgt_PlayConsumableItemInfo consumeItem = ArchetypeDataMgr.GetPlayConsumableItemInfo(ItemCode);
                if (consumeItem != null)
                {
                    return string.IsNullOrEmpty(consumeItem.ThumbImg) ? ItemCode : consumeItem.ThumbImg;
                }
                else
                {
                    cgt_PlayPersistentItemInfo persistanceItem = ArchetypeDataMgr.GetPlayPersistentItemInfo(ItemCode);
                    if (persistanceItem != null)
                    {
                        return string.IsNullOrEmpty(persistanceItem.ThumbImg) ? ItemCode : persistanceItem.ThumbImg;
                    }
                }
            }
            return ItemCode;
        }
        
        public void OnClicked_Reward(object arg)
        {
            UIEventTrigger trigger = (UIEventTrigger)arg;
            // Adding the scroll view's local position gives the icon's x in the parent's space,
            // where the indicator is clamped.
            SetRewardItemInfo(trigger.name, trigger.transform.localPosition + trRewardScroll.localPosition);
        }

        private void SetRewardItemInfo(string ItemCode, Vector3 location)
        {
            if (taRewardItemInfo == null) return;

            // "Exp" and "Gold" use fixed localized keys; any other name is treated as an item code
            // in the game-data text tables.
            if (string.Equals(ItemCode, "Exp"))
            {
                RewardItemName.SetLocalizedText("EXP");
                RewardItemDesc.SetLocalizedText("REWARD_EXP");
            }
            else if (string.Equals(ItemCode, "Gold"))
            {
                RewardItemName.SetLocalizedText("GOLD");
                RewardItemDesc.SetLocalizedText("REWARD_GOLD");
            }
            else
            {
                RewardItemName.text = HHLocalizedTextDataManager.instance.GetGameDataLocalizedText(ItemCode).Replace("\n", " ");
                RewardItemDesc.text = HHLocalizedTextDataManager.instance.GetGameDataLocalizedTextDesctiprion(ItemCode);
            }

            // Allows the indicator from 0.75 indicator widths inside the description's left edge
            // to 1.25 widths inside its right. For example, description x −200 and width 400 with
            // a 40-wide indicator gives min −170 and max 180.
            if(RewardItemIndicatorMinPos == 0)
            {
                UIWidget widget = RewardItemIndicatorMinPos == 0 ? trRewardItemIndicator.GetComponent<UIWidget>() : null;
                RewardItemIndicatorMinPos = RewardItemDesc.transform.localPosition.x + widget.width * 0.75f;
                RewardItemIndicatorMaxPos = RewardItemIndicatorMinPos + RewardItemDesc.width - widget.width * 1.25f;
            }

            Vector3 pos = trRewardItemIndicator.localPosition;
            pos.x = Mathf.Max(RewardItemIndicatorMinPos, Mathf.Min(location.x, RewardItemIndicatorMaxPos));
            trRewardItemIndicator.localPosition = pos;
            taRewardItemInfo.tweenFactor = 0f;
            taRewardItemInfo.PlayForward();
        }

        /// <summary>
        /// An empty squad gets an OK-only error, a partial squad needs the player to confirm, and a
        /// full squad starts at once; isEnterGameProcess stays set until a message box is closed.
        /// </summary>
        protected virtual void EnterGame()
        {
            isEnterGameProcess = true;

            if (ReadyPawnsList.Count == 0)
            {
                EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.InitLocalizedText("SELECT_SQUADMEMBER", HHPopupMessage.eButtonType.OK);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClickedClosePopup);
                }
            }
            else if (ReadyPawnObjs.Length > ReadyPawnsList.Count)
            {
                EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.InitLocalizedText("LACK_NUM_OF_SQUADMEMBER", HHPopupMessage.eButtonType.OK|HHPopupMessage.eButtonType.Cancel);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, EnterGameProcessStart);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Cancel, OnClickedClosePopup);
                }
            }
            else
            {
                EnterGameProcessStart();
            }
        }

        public virtual void EnterGameProcessStart()
        {
            RequestNotifyEnterGame();
        }

        /// <summary>
        /// Closing any message box also re-enables the enter button.
        /// </summary>
        protected void OnClickedClosePopup()
        {
            if (EnterPopup != null)
            {
                Destroy(EnterPopup.gameObject);
            }
            EnterPopup = null;
            isEnterGameProcess = false;
        }

        /// <summary>
        /// When the current game info is an HHGame, the session is refreshed first and the
        /// enter-game notice request is sent from the refresh callback; otherwise it is sent
        /// directly.
        /// </summary>
        protected virtual void RequestNotifyEnterGame()
        {
            HHGame HiddenHeartGame = Telnolor.Core.NxSingleton<NxWorldInfo>.instance.GameInfo as HHGame;
            if (HiddenHeartGame != null)
            {
                HiddenHeartGame.ForceUpdateSession(ForceUpdateSession);
                return;
            }
            else
            {
                // ResponseDelegate is a single shared slot, so it is set right before each request
                // to route that response to this popup.
                HttpClient.ResponseDelegate = this.NotifyEnterGameDelegate;
                HttpClient.ReqNotifyEnterGame((int)CurrentMatchType);
                return;
            }
        }

        private void ForceUpdateSession(bool bSuccess)
        {
            // If the refresh fails, no request is sent and isEnterGameProcess stays set.
            if (bSuccess == true)
            {
                HttpClient.ResponseDelegate = this.NotifyEnterGameDelegate;
                HttpClient.ReqNotifyEnterGame((int)CurrentMatchType);
            }
        }

        protected virtual void NotifyEnterGameDelegate(System.Text.StringBuilder IncomingData)
        {
            JSON jsonResult = new JSON(IncomingData.ToString());
            JSON jsonFault = jsonResult["Fault"] as JSON;
            // On a reported error the handler stops; otherwise a missing response becomes an empty
            // queue, and NotifyEnterGamePopup goes straight on to RequestEnterGame.
            if (!HudCtrl.HttpResponseErrorCheck(jsonFault))
            {
                return;
            }

            HHProtocol.NotifyEnterGameResponse NotifyEnterGameResponse = HHProtocolExtensions.DeserializeNotifyEnterGameResponse(jsonResult);
            NotifyEnterGameInfoData = (NotifyEnterGameResponse != null) ? NotifyEnterGameResponse.NotifyEnterGameData : null;
            NotifyEnterGamePopup();
        }

        /// <summary>
        /// Returns true when a save was sent, meaning the squad differs from the stored expeditions
        /// in count or in the OwnedCharInfoIdx at any position. For example, stored [A,B,C] and
        /// squad [A,C,B] differ at position 1, so the squad is sent with slots 1 to 3 in squad
        /// order.
        /// </summary>
        protected virtual bool RequestOrganizePunitiveExpedition()
        {
            bool bReady = false;
            List<ClientExpeditionInfo> ExpeditionInfo = NetworkPlayer.GetExpeditions(CurrentMatchType);
            if (ReadyPawnsList.Count != ExpeditionInfo.Count)
            {
                bReady = true;
            }

            // The loop runs only when the counts match, so ReadyPawnsList[i] is always in range
            // here.
            for (int i = 0; i < ExpeditionInfo.Count && !bReady; i++)
            {
                if (ExpeditionInfo[i].OwnedCharInfoIdx != ReadyPawnsList[i].OwnedCharInfoIdx)
                {
                    bReady = true;
                }
            }

            if (bReady)
            {
                List<HHProtocol.OrganizePunitiveExpeditionInfoData> OrganizePunitiveExpeditionInfoData = new List<OrganizePunitiveExpeditionInfoData>();
                for (int i = 0; i < ReadyPawnsList.Count; i++)
                {
                    HHProtocol.OrganizePunitiveExpeditionInfoData expeditionInfoData = new OrganizePunitiveExpeditionInfoData();
                    expeditionInfoData.CID = ReadyPawnsList[i].CID;
                    expeditionInfoData.EquipSlotIdx = i + 1;
                    expeditionInfoData.OwnedCharInfoIdx = ReadyPawnsList[i].OwnedCharInfoIdx;
                    OrganizePunitiveExpeditionInfoData.Add(expeditionInfoData);
                }

                HttpClient.ResponseDelegate = this.OrganizePunitiveExpeditionDelegate;
                HttpClient.ReqOrganizePunitiveExpedition(CurrentMatchType, OrganizePunitiveExpeditionInfoData);
                return true;
            }

            return false;
        }

        /// <summary>
        /// On success the new squad is stored locally with slots 1..n in list order, and the list
        /// closes. On a server error or a refusal a message is shown, and the method then falls
        /// through to reload the squad and list from the stored data, dropping the unsaved edits.
        /// </summary>
        protected virtual void OrganizePunitiveExpeditionDelegate(System.Text.StringBuilder IncomingData)
        {
            JSON jsonResult = new JSON(IncomingData.ToString());
            JSON jsonFault = jsonResult["Fault"] as JSON;
            if (!HudCtrl.HttpResponseErrorCheck(jsonFault, false))
            {
                if (EnterPopup == null) EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.Init(jsonFault.ToString("Message"));
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClickedClosePopup);
                }
            }
            else
            {
                HHProtocol.OrganizePunitiveExpeditionResponse OrganizePunitiveExpeditionResponse = HHProtocolExtensions.DeserializeOrganizePunitiveExpeditionResponse(jsonResult);
                if (OrganizePunitiveExpeditionResponse != null && OrganizePunitiveExpeditionResponse.IsEquiped)
                {
                    List<ClientExpeditionInfo> expeditionInfos = new List<ClientExpeditionInfo>();
                    for (int i = 0, nMax = ReadyPawnsList.Count; i < nMax; ++i)
                    {
                        ClientExpeditionInfo info = new ClientExpeditionInfo();
                        info = info.Set(ReadyPawnsList[i]);
                        info.EquipSlotIdx = i + 1;
                        expeditionInfos.Add(info);
                    }
                    NetworkPlayer.MyExpeditions(CurrentMatchType, expeditionInfos);
                    ClosePawnList();
                    return;
                }

                if(EnterPopup == null) EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.InitLocalizedText("FAILED_OrganizePunitiveExpeditionRequest");
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClickedClosePopup);
                }
            }

            // Refills the squad and rebuilds the client list from the stored expeditions, then
            // repaints the slots, the battle power and the visible cells, and clears the
            // selection.
            InitDefaultReadyPawn();
            InitOwnedCharInfos();
            SetCharScrollObject();
            SetReadyPawnObject();
            SetBattlePower();
            SelectPawnIdx = 0;
            SetSelectPawnInfo();
        }

        protected virtual void RequestEnterGame()
        {
        }

        /// <summary>
        /// On error it stops the loading indicators and shows the server message; on success it
        /// only closes any message box and clears the entering flag.
        /// </summary>
        protected virtual void EnterGameDelegate(System.Text.StringBuilder IncomingData)
        {
            JSON jsonResult = new JSON(IncomingData.ToString());
            JSON jsonFault = jsonResult["Fault"] as JSON;
            if (!HHGameHUDControllerBase.ResponseErrorCheck(jsonFault))
            {
                DisabledLoadingObject();
                if (EnterPopup == null) EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.Init(jsonFault.ToString("Message"));
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClickedClosePopup);
                }
            }
            else
            {
                OnClickedClosePopup();
            }
        }

        /// <summary>
        /// Copies expedition characters into the main squad array for this match type. EquipSlotIdx
        /// is 1-based, so slot n fills element n − 1, and slots past the array length are skipped.
        /// </summary>
        protected virtual void SetMainSquad(List<ExpeditionChar> ExpeditionCharData)
        {
            if (ExpeditionCharData == null) return;

            SquadMemberInfo[] arraySquadMember = Telnolor.Core.NxSingleton<HHNetworkPlayer>.instance.GetMainSquads(CurrentMatchType);
            arraySquadMember.Clear();
            int nLength = (arraySquadMember != null) ? arraySquadMember.Length : 0;
            foreach (var member in ExpeditionCharData)
            {
                if (member.EquipSlotIdx > nLength) continue;

                SquadMemberInfo info = arraySquadMember[member.EquipSlotIdx - 1];
                info.UserUID = NetworkPlayer.UserUID;
                info.PlayerID = member.OwnedCharInfoIdx;
                info.CID = member.CID;
                info.SlotIndex = (byte)member.EquipSlotIdx;
                info.PlayerLevel = member.Level;
                info.Grade = member.Grade;
                info.HealthPoint = member.HP;
                info.Health = member.HP;
                info.Strength = member.STR;
                info.Dexterity = member.DEX;
                info.Wisdom = member.WIS;
                info.AttackPower = member.ATK;
                info.PhysicsDefensePower = member.PDEF;
                info.MagicDefensePower = member.MDEF;
                info.CriticalChanceRate = member.CRI;
                info.CriticalDamageMultiplier = (long)member.CDMG;
                info.EvasionRate = member.AGI;
                info.PlayerExp = member.EXP;
                // The absorb and regen rates arrive as integers scaled by 100,000; for example,
                // HPA 5,000 becomes 0.05.
                info.AbsorbHealthRate = (float)member.HPA * 0.00001f;
                info.HealthRecoveryRatePerSec = (float)member.HPR * 0.00001f;
            }
        }

        protected virtual void SetTakeSquad(List<ExpeditionUser> FriendExpeditionUserData)
        {
        }

        /// <summary>
        /// Shows one queued notice at a time: OK calls this method again for the next one, and
        /// Cancel stops. With two notices, the player presses OK twice before the loading indicator
        /// starts and RequestEnterGame runs.
        /// </summary>
        protected void NotifyEnterGamePopup()
        {
            if (NotifyEnterGameInfoData == null || NotifyEnterGameInfoData.Count == 0)
            {
                FBLoadingIndicator.instance.Play();
                RequestEnterGame();
            }
            else
            {
                if (EnterPopup == null)
                {
                    EnterPopup = HudCtrl.NewMessageBox();
                }
                if (EnterPopup != null)
                {
                    EnterPopup.Init(NotifyEnterGameInfoData[0].NotifyEnterGameMessage, HHPopupMessage.eButtonType.OK|HHPopupMessage.eButtonType.Cancel);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Cancel, OnClickedClosePopup);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, NotifyEnterGamePopup);
                    // The notice is taken off the front of the queue once shown, so the queue
                    // empties and the next OK goes on to enter the game.
                    NotifyEnterGameInfoData.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Marks which owned characters are in the stored expedition: the first three expedition
        /// entries give slots 1 to 3, and every other character keeps EquipSlotIdx 0. Unused
        /// entries in the array stay 0.
        /// </summary>
        private void InitOwnedCharInfos()
        {
            List<ClientExpeditionInfo> ExpeditionInfo = NetworkPlayer.GetExpeditions(CurrentMatchType);
            long[] OwnedCharInfoIdx = new long[3];
            for (int i = 0; i < ExpeditionInfo.Count; i++)
            {
                OwnedCharInfoIdx[i] = ExpeditionInfo[i].OwnedCharInfoIdx;
            }

            OwnedCharInfos.Clear();
            List<HHProtocol.OwnedCharInfo> OwnedCharacter = NetworkPlayer.OwnedCharacter;
            for (int i = 0; i < OwnedCharacter.Count; i++)
            {
                ClientExpeditionInfo cgtExpeditionInfo = new ClientExpeditionInfo();
                cgtExpeditionInfo = cgtExpeditionInfo.Set(OwnedCharacter[i]);
                if (OwnedCharInfoIdx[0] == cgtExpeditionInfo.OwnedCharInfoIdx)
                {
                    cgtExpeditionInfo.EquipSlotIdx = 1;
                }
                else if (OwnedCharInfoIdx[1] == cgtExpeditionInfo.OwnedCharInfoIdx)
                {
                    cgtExpeditionInfo.EquipSlotIdx = 2;
                }
                else if (OwnedCharInfoIdx[2] == cgtExpeditionInfo.OwnedCharInfoIdx)
                {
                    cgtExpeditionInfo.EquipSlotIdx = 3;
                }

                OwnedCharInfos.Add(cgtExpeditionInfo);
            }

            // Sorted with ExpeditionInfoLevelDescendingComparer; the order fixes which cell each
            // character fills in the scroll list.
            OwnedCharInfos.Sort(new ExpeditionInfoLevelDescendingComparer());
        }

        /// <summary>
        /// Sets every owned character's EquipSlotIdx to 0, then to position + 1 for each squad
        /// member, so the list markers follow the current squad order.
        /// </summary>
        private void RefreshSlotIndex()
        {
            for (int i = 0; i < OwnedCharInfos.Count; i++)
            {
                OwnedCharInfos[i].EquipSlotIdx = 0;
            }

            for (int i = 0; i < ReadyPawnsList.Count; i++)
            {
                for (int j = 0; j < OwnedCharInfos.Count; j++)
                {
                    if (OwnedCharInfos[j].OwnedCharInfoIdx == ReadyPawnsList[i].OwnedCharInfoIdx)
                    {
                        OwnedCharInfos[j].EquipSlotIdx = i + 1;
                    }
                }
            }
        }

        /// <summary>
        /// LineCount is the number of owned characters divided by cells per row, rounded up; for
        /// example, 14 characters at 4 per row gives 3 + 1 = 4 lines.
        /// </summary>
        protected virtual void InitScrollList()
        {
            if (scrollCharPanel == null )
            {
                scrollCharPanel = CharScrollRoot.GetComponent<UIPanel>();
            }
            if (widgetCharScrollRoot == null)
            {
                widgetCharScrollRoot = CharScrollRoot.GetChild(0).GetComponent<UIWidget>();
            }

            CharScrollSizeHeight = scrollCharPanel.GetViewSize().y;
            CharScrollItemGap = widgetCharScrollRoot.height;
            InitCharItem(CharScrollRoot.GetChild(0));
            LineCount = OwnedCharInfos.Count / CharChildCount + (OwnedCharInfos.Count % CharChildCount == 0 ? 0 : 1);
        }

        private Vector3 CharScrollRootLocation { get { return CharScrollRoot.localPosition; } set { CharScrollRoot.localPosition = value; } }
        /// <summary>
        /// The window's top edge in content space, half a row above the root's y. Scrolling down
        /// raises the root's y and so the top as well; bottom = top + view height + half a row.
        /// </summary>
        private float CharScrollRectTop { get { return CharScrollRootLocation.y - CharScrollItemGap * 0.5f; } }
        private float CharScrollRectBottom { get { return CharScrollRectTop + CharScrollSizeHeight + CharScrollItemGap * 0.5f; } }

        /// <summary>
        /// Each child of root is a row and each grandchild a cell. All are wrapped into pooled
        /// groups, wired up and hidden, and CharDisableObject holds them until a line needs
        /// showing.
        /// </summary>
        protected void InitCharItem(Transform root)
        {
            for (int nLine = root.childCount, i = 0; i < nLine; i++)
            {
                Transform tfmLine = root.GetChild(i);
                MyPawnObjectGroup myGroup = new MyPawnObjectGroup();
                myGroup.root = tfmLine.gameObject;
                CharChildCount = tfmLine.childCount;
                myGroup.CharObjects = new MyPawnObject[CharChildCount];
                for (int j = 0; j < CharChildCount; j++)
                {
                    MyPawnObject myObj = new MyPawnObject();
                    myObj.root = tfmLine.GetChild(j).gameObject;
                    HHGameHUDHelper.CharacterObject _charObject = HHGameHUDHelper.GetCharacterObject(myObj.root);
                    myObj.root = _charObject.root;
                    myObj.Portrait = _charObject.Portrait;
                    myObj.Level = _charObject.Level;
                    myObj.RankRoot = _charObject.RankRoot;

                    UIButton btn = myObj.root.GetComponentInChildren<UIButton>();
                    // The click handler is bound to the cell root's name, which
                    // SetCharScrollObject sets from the character's OwnedCharInfoIdx.
                    if (btn != null) btn.onClick.AddDelegateExt(OnClciekd_PawnList, myObj.root, typeof(string), "name");

                    Transform tfmData = NxActorBase.FindObjectByNameBFS(myObj.root.transform, "Squad");
                    if (tfmData != null) { myObj.Squad = tfmData.gameObject; }

                    tfmData = NxActorBase.FindObjectByNameBFS(myObj.root.transform, "Select");
                    if (tfmData != null) { myObj.Select = tfmData.gameObject; }

                    myGroup.CharObjects[j] = myObj;
                    myObj.root.SetActive(false);
                }
                CharDisableObject.Add(myGroup);
            }
        }

        protected void SetCharScrollObject(int line)
        {
            if (CharDisableObject.Count == 0) { return; }
            int idx = line * CharChildCount;
            if (OwnedCharInfos.Count <= idx) return;

            for (int i = 0; i < CharEnableObject.Count; ++i) { if (CharEnableObject[i].line == line) { return; } }

            MyPawnObjectGroup myGroup = CharDisableObject[0];
            if (myGroup == null) { return; }

            myGroup.line = line;
            myGroup.root.SetActive(true);
            CharDisableObject.RemoveAt(0);
            CharEnableObject.Add(myGroup);

            myGroup.Location = Vector3.down * (line * CharScrollItemGap);
            for (int i = 0; i < myGroup.CharObjects.Length ; i++)
            {
                if (OwnedCharInfos.Count <= idx + i ) continue;

                MyPawnObject myObj = myGroup.CharObjects[i];
                myObj.root.SetActive(true);
                ClientExpeditionInfo info = OwnedCharInfos[idx + i];
                HHGameHUDHelper.CharacterObject _charObject = myObj;

                HHGameHUDHelper.SetCharacterInfo(info.OwnedCharInfoIdx, ref _charObject);
                myObj.root.name = string.Format("CharInfo_{0}", info.OwnedCharInfoIdx);
                myObj.Squad.SetActive(info.EquipSlotIdx != 0);
                myObj.Select.SetActive(info.OwnedCharInfoIdx == SelectPawnIdx);
            }
        }

        /// <summary>
        /// Repaints only the Squad and Select markers of visible rows; inactive cells are skipped,
        /// so idx + j never goes past the data.
        /// </summary>
        protected void SetCharScrollObject()
        {
            for (int i = 0; i < CharEnableObject.Count; ++i)
            {
                MyPawnObjectGroup myGroup = CharEnableObject[i];
                int idx = myGroup.line * CharChildCount;
                for (int j = 0; j < myGroup.CharObjects.Length; j++)
                {
                    MyPawnObject myObj = myGroup.CharObjects[j];
                    if (!myObj.root.activeSelf) continue;
                    ClientExpeditionInfo info = OwnedCharInfos[idx + j];
                    myObj.Squad.SetActive(info.EquipSlotIdx != 0);
                    myObj.Select.SetActive(info.OwnedCharInfoIdx == SelectPawnIdx);
                }
            }
        }

        protected void UpdateCharScroll()
        {
            float fCharScrollRectTop = CharScrollRectTop;
            if (OldCharScrollRectTop == fCharScrollRectTop) return;

            OldCharScrollRectTop = fCharScrollRectTop;
            int nBegin = Mathf.Max(0, (int)(fCharScrollRectTop / CharScrollItemGap));
            int nEnd = (int)(CharScrollRectBottom / CharScrollItemGap);
            int nEnableMinLine = int.MaxValue;
            int nEnableMaxLine = int.MinValue;
            for (int i = 0; i < CharEnableObject.Count; i++)
            {
                int line = CharEnableObject[i].line;
                if (nBegin > line || line > nEnd)
                {
                    DisableCharScrollObject(i);
                    // DisableCharScrollObject removes entry i, so i is stepped back to visit the
                    // row that moved into its place.
                    --i;
                }
                else
                {
                    if (nEnableMinLine > line) { nEnableMinLine = line; }
                    if (nEnableMaxLine < line) { nEnableMaxLine = line; }
                }
            }

            // Lines that are already shown or past the data are ignored by SetCharScrollObject, so
            // asking for the whole range is enough.
            if (nBegin != nEnableMinLine || nEnableMaxLine != nEnd)
            {
                for (int i = nBegin; i <= nEnd; i++)
                {
                    SetCharScrollObject(i);
                }
            }
        }

        /// <summary>
        /// Rebuilds all rows at the current scroll position. The content height is the larger of
        /// the view height and LineCount rows, for example max(450, 4 × 100) = 450, so the scroll
        /// view covers every line.
        /// </summary>
        protected void RefreshCharScroll()
        {
            ClearCharScrollObject();

            widgetCharScrollRoot.height = (int)Mathf.Max(CharScrollSizeHeight, CharScrollItemGap * LineCount);
            OldCharScrollRectTop =  CharScrollRectTop;
            int nBegin = Mathf.Max(0, (int)(OldCharScrollRectTop / CharScrollItemGap));
            int nEnd = (int)(CharScrollRectBottom / CharScrollItemGap);

            for (int i = nBegin; i <= nEnd; i++)
            {
                SetCharScrollObject(i);
            }
        }

        protected void ResetCharScrollItem()
        {
            ClearCharScrollObject();
            ResetCharScrollPosition();

            widgetCharScrollRoot.height = (int)Mathf.Max(CharScrollSizeHeight, CharScrollItemGap * LineCount);
            int nBegin = Mathf.Max(0, (int)(CharScrollRectTop / CharScrollItemGap));
            int nEnd = (int)(CharScrollRectBottom / CharScrollItemGap);
            for (int i = nBegin; i <= nEnd; i++)
            {
                SetCharScrollObject(i);
            }
        }

        protected void DisableCharScrollObject(int index)
        {
            CharEnableObject[index].root.SetActive(false);
            for (int i = 0; i < CharEnableObject[index].CharObjects.Length; ++i)
            {
                CharEnableObject[index].CharObjects[i].root.SetActive(false);
            }
            CharDisableObject.Add(CharEnableObject[index]);
            CharEnableObject.RemoveAt(index);
        }

        /// <summary>
        /// Scrolls to the top, then moves the panel's clip offset into the root's position so the
        /// visible content stays put. For example, position y 120 with clip offset y −120 becomes
        /// position 0 and clip offset 0.
        /// </summary>
        protected void ResetCharScrollPosition()
        {
            if (scrollCharView == null) scrollCharView = GetComponentInChildren<UIScrollView>();
            if (scrollCharView != null) scrollCharView.SetDragAmount(0f, 0f, false);

            if (scrollCharPanel == null) scrollCharPanel = CharScrollRoot.GetComponent<UIPanel>();
            Vector3 v = CharScrollRootLocation;
            float offsetY = scrollCharPanel.clipOffset.y;
            v.y += offsetY;
            scrollCharPanel.clipOffset -= Vector2.up * offsetY;
            CharScrollRootLocation = v;
        }

        /// <summary>
        /// Hides every visible row and its cells and returns them all to the pool.
        /// </summary>
        protected void ClearCharScrollObject()
        {
            for (int i = 0; i < CharEnableObject.Count; ++i)
            {
                CharEnableObject[i].root.SetActive(false);
                for (int j = 0; j < CharEnableObject[i].CharObjects.Length; j++)
                {
                    CharEnableObject[i].CharObjects[j].root.SetActive(false);
                }
                CharDisableObject.Add(CharEnableObject[i]);
            }
            CharEnableObject.Clear();
        }

        private void ClosePawnList()
        {
            if (StageInfoRoot != null)
            {
                StageInfoRoot.SetActive(true);
            }

            if (MyPawnListRoot != null)
            {
                MyPawnListRoot.SetActive(false);
            }

            if (FriendsListRoot != null)
            {
                FriendsListRoot.SetActive(false);
            }

            PopupState = ePopupState.StageInfo;
        }

        /// <summary>
        /// Fills the detail panel for SelectPawnIdx, or blanks it when no owned character has that
        /// index.
        /// </summary>
        private void SetSelectPawnInfo()
        {
            ClientExpeditionInfo info = null;
            for (int i = 0, nMax = OwnedCharInfos.Count; i < nMax; ++i)
            {
                if (OwnedCharInfos[i].OwnedCharInfoIdx == SelectPawnIdx)
                {
                    info = OwnedCharInfos[i];
                    break;
                }
            }

            if (info == null)
            {
                HHGameHUDHelper.instance.SetPortrait(0, ref SelectPawn_Protrait);
                HHGameHUDHelper.SetGradeIcon(SelectPawn_GradeRoot, 0);
                SelectPawn_Name.text = string.Empty;
                SelectPawn_Class.text = string.Empty;
                SelectPawn_Level.text = string.Empty;
                SelectPawn_HP.text = string.Empty;
                SelectPawn_ATK.text = string.Empty;
                SelectPawn_PDEF.text = string.Empty;
                SelectPawn_MDEF.text = string.Empty;
            }
            else
            {
                HHGameHUDHelper.instance.SetPortrait(info.CID, ref SelectPawn_Protrait);
                HHGameHUDHelper.SetGradeIcon(SelectPawn_GradeRoot, info.Grade, SelectPawn_Protrait.depth + 1);
                SelectPawn_Name.text = HHLocalizedTextDataManager.instance.GetGameDataLocalizedTextCharacterName(info.CID);
                SelectPawn_Class.text = ArchetypeDataMgr.GetLocalizedText(string.Format("CLASS_{0}", ((CharacterClass)info.Class).ToString())).TextValue;
                SelectPawn_Level.text = string.Format("Lv.{0}", info.Level);
                SelectPawn_HP.text = info.HP.ToString("#,###");
                SelectPawn_ATK.text = info.ATK.ToString("#,###");
                SelectPawn_PDEF.text = info.PDEF.ToString("#,###");
                SelectPawn_MDEF.text = info.MDEF.ToString("#,###");
            }
        }

        /// <summary>
        /// Without a blind, the scene changes at once; with one, the blind is shown and SceneChange
        /// waits three Update calls, which only happen while PopupState is StageInfo.
        /// </summary>
        protected void LoadScene()
        {
            if (SceneLoadBlind == null)
            {
                SceneChange();
            }
            else
            {
                SceneLoadBlind.SetActive(true);
                InGameLoadCount = 3;
            }
        }

        /// <summary>
        /// Counts 3 → 2 → 1 → 0 over three frames, and the change happens on the third.
        /// </summary>
        protected void UpdateSceneChangeDelay()
        {
            if (InGameLoadCount <= 0) return;

            --InGameLoadCount;

            if (InGameLoadCount <= 0)
            {
                SceneChange();
            }
        }

        /// <summary>
        /// The entry game's own mapping is used when it is available; otherwise a fixed level index
        /// per match type, with index 0 for any other type. The loading indicators are stopped once
        /// the load has been called.
        /// </summary>
        protected void SceneChange()
        {
            int nLoadIndex = 0;
            if (Telnolor.Core.NxSingleton<NxWorldInfo>.instance.GameInfo as HHEntryGame != null)
            {
                nLoadIndex = (Telnolor.Core.NxSingleton<NxWorldInfo>.instance.GameInfo as HHEntryGame).GetLoadLevelIndex(CurrentMatchType);
            }
            else
            {
                switch (CurrentMatchType)
                {
                    case MatchType.Ranking: { nLoadIndex = 7; break; }
                    case MatchType.Practice: { nLoadIndex = 4; break; }
                    case MatchType.Normal: { nLoadIndex = 5; break; }
                    case MatchType.FriendshipBattle: { nLoadIndex = 8; break; }
                    case MatchType.PunitivePractice: { nLoadIndex = 6; break; }
                    case MatchType.EliteMode: { nLoadIndex = 9; break; }
                }
            }
            Telnolor.Core.NxSingleton<NxWorldInfo>.instance.LoadLevel(nLoadIndex);

            DisabledLoadingObject();
        }

        protected void DisabledLoadingObject()
        {
            if (FBLoadingIndicator.instance != null) FBLoadingIndicator.instance.Stop();
            if (HHLoadingScene.instance != null) HHLoadingScene.instance.LoadingValue = 1f;
        }

        /// <summary>
        /// The performance warning appears only when recording is switched from off to on; the new
        /// value is saved in every case.
        /// </summary>
        public void onChangedRecordEveryplay(UIToggle toggle) {
            if (toggle.value && Telnolor.Helper.Singleton<HHPlayerSetting>.instance.bRecordEveryplay != toggle.value) {
                HHUITooltip.Show(toggle.gameObject, HHLocalizedTextDataManager.instance.GetLocalizedTextValue("EVERYPLAY_WARN_PERFORMANCE"), UICamera.lastEventPosition);
            }
            Telnolor.Helper.Singleton<HHPlayerSetting>.instance.bRecordEveryplay = toggle.value;
        }
    }
}
