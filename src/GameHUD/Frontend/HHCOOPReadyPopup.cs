/*
 * Runs the cooperative-mode ready popup: it shows the stage's name, description, boss portrait and
 * try count, lets the player pick up to two friends from a pooled, virtualised scroll list, and
 * sends the enter-game request with that selection. Friend data lives in static state on
 * HHCOOPListScene, which this popup reads through its private properties and refreshes through a
 * callback registered in Init. Scroll rows are built once in InitScrollList, then moved between an
 * active and a free list as Update tracks the scroll position. Selection changes always go through
 * InsertFriend or ClearFriend, which keep the row buttons and the selected-friend panels in step.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Networks;
using CYRATIA.Unity.Client;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHCOOPReadyPopup : HHReadyPopup
    {
        /// <summary>
        /// One panel showing a selected friend: up to three character portraits with grade icons,
        /// plus name, level and battle power labels.
        /// </summary>
        [System.Serializable]
        public class SelectFirendsObject
        {
            public UITexture[] Portraits;
            public Transform[] GradeRoots;
            public UILabel lblName;
            public UILabel lblLevel;
            public UILabel lblBattlePower;
        }

        /// <summary>
        /// Toggle group whose active tab decides which section of the popup is shown; both the
        /// close handler and the tab handler look it up.
        /// </summary>
        public int TapGroupIndex;
        public UILabel StageName;
        public HHUILabel lblStageDescription;
        public GameObject[] ClearGrade;
        public UITexture BossTexture;
        /// <summary>
        /// One panel per selected-friend slot; SetSelectFriend fills them in order from
        /// SelectFriendInfos and blanks the rest.
        /// </summary>
        public SelectFirendsObject[] SelectFirendsObjs;
        public HHUILabel lblTryCount;

        /// <summary>
        /// Friends chosen for the run, oldest first; InsertFriend caps it at two by dropping entry
        /// 0, and RequestEnterGame sends it as is.
        /// </summary>
        private List<ExpeditionUser> SelectFriendInfos = new List<ExpeditionUser>();

        #region ScrollCtrl

        /// <summary>
        /// One pooled row of the friend scroll list; index is the FriendInfos position it currently
        /// shows and is only meaningful while the row is in FriendEnableObject.
        /// </summary>
        class FriendObject
        {
            public GameObject root;
            public UITexture[] Portraits;
            public Transform[] GradeRoots;
            public UILabel[] CharLevels;
            public UILabel lblName;
            public UILabel lblLevel;
            public UILabel lblBattlePower;
            public UIButton btnSelect;
            public UIButton btnClear;
            public int index;

            /// <summary>
            /// The button callbacks read the row object's name, so renaming the GameObject here is
            /// what links a click to a FriendInfos index.
            /// </summary>
            public string name { get { return root.name; } set { root.name = value; } }

            public Vector3 Location
            {
                get { return root.transform.localPosition; }
                set { root.transform.localPosition = value; }
            }
        }

        /// <summary>
        /// Vertical pitch of one row, taken from the row container's widget height in
        /// InitFriendItem; row n sits at y = -n * gap.
        /// </summary>
        private float FriendScrollItemGap;
        private float FriendScrollSizeHeight;
        public Transform FriendScrollRoot;

        /// <summary>
        /// Last top edge seen by UpdateFriendScroll, used to skip work on frames where the list has
        /// not moved.
        /// </summary>
        private float OldFriendScrollRectTop = 0f;
        private Vector3 FriendScrollRootLocation
        {
            get { return FriendScrollRoot.localPosition; }
            set { FriendScrollRoot.localPosition = value; }
        }

        /// <summary>
        /// Top and bottom edges of the visible band in row coordinates, widened by half a row each
        /// way so rows partly on screen still count. With a gap of 100, a view of 400 and the root
        /// at y 0, top is -50 and bottom 400, so rows 0 to 4 are visible.
        /// </summary>
        private float FriendScrollRectTop { get { return FriendScrollRootLocation.y - (FriendScrollItemGap * 0.5f); } }
        
        private float FriendScrollRectBottom { get { return FriendScrollRectTop + FriendScrollSizeHeight + (FriendScrollItemGap * 0.5f); } }
        
        /// <summary>
        /// Row pool: rows showing data sit in FriendEnableObject, idle and hidden rows in
        /// FriendDisableObject; a row is in exactly one of them.
        /// </summary>
        List<FriendObject> FriendEnableObject = new List<FriendObject>();
        List<FriendObject> FriendDisableObject = new List<FriendObject>();


        /// <summary>
        /// Builds the pool from every child of root, finding each row's parts by child name. The
        /// gap is read here once, before ResetFriendScrollItem resizes this same widget, so it
        /// keeps the row height rather than the full list height.
        /// </summary>
        protected void InitFriendItem(Transform root)
        {
            FriendScrollItemGap = root.GetComponent<UIWidget>().height;

            int cnt = root.childCount;
            for (int i = 0; i < cnt; ++i)
            {
                Transform tr = root.GetChild(i);
                FriendObject obj = new FriendObject();

                obj.root = tr.gameObject;
                obj.Portraits = new UITexture[3];
                obj.GradeRoots = new Transform[3];
                obj.CharLevels = new UILabel[3];

                for (int j = 0; j < tr.childCount; ++j)
                {
                    Transform subtrans = tr.GetChild(j);
                    // Name checks run in this order, so a child whose name contains "Pawn" is
                    // treated as a portrait slot even if it also contains one of the later words.
                    if (subtrans.name.Contains("Pawn"))
                    {
                        // The number ToIntegerEx reads from the slot's name picks which of the
                        // three portrait, level and grade entries it fills.
                        int index = subtrans.name.ToIntegerEx();
                        obj.Portraits[index] = subtrans.GetComponentInChildren<UITexture>();
                        obj.CharLevels[index] = subtrans.GetComponentInChildren<UILabel>();
                        obj.GradeRoots[index] = NxActorBase.FindObjectByNameBFS(subtrans, "GradeRoot");
                    }
                    else if (subtrans.name.Contains("Name"))
                    {
                        obj.lblName = subtrans.GetComponent<UILabel>();
                    }
                    else if (subtrans.name.Contains("Level"))
                    {
                        obj.lblLevel = subtrans.GetComponent<UILabel>();
                    }
                    else if (subtrans.name.Contains("BattlePower"))
                    {
                        obj.lblBattlePower = subtrans.GetComponent<UILabel>();
                    }
                }

                UIButton[] btns = tr.GetComponentsInChildren<UIButton>();
                for (int j = 0; j < btns.Length; ++j)
                {
                    if (btns[j].name.Equals("btnSelect"))
                    {
                        obj.btnSelect = btns[j];
                        // Each handler is registered with the row's GameObject and its "name"
                        // property, so the click hands over the current "Friend_{index}" name
                        // rather than a fixed value.
                        btns[j].onClick.AddDelegateExt(OnClicked_FriendSelect, obj.root, typeof(string), "name");
                    }
                    else if (btns[j].name.Equals("btnClear"))
                    {
                        obj.btnClear = btns[j];
                        btns[j].onClick.AddDelegateExt(OnClicked_FriendClear, obj.root, typeof(string), "name");
                        obj.btnClear.gameObject.SetActive(false);
                    }
                }

                // Every row starts hidden and free; rows are shown only when SetFriendScrollObject
                // assigns them an index.
                obj.root.SetActive(false);
                FriendDisableObject.Add(obj);
            }
        }

        /// <summary>
        /// Shows FriendInfos[index] in a free row. It returns without change when the index is past
        /// the loaded data, already on screen, or when no free row is left, so callers may ask for
        /// any range and repeat indices.
        /// </summary>
        protected void SetFriendScrollObject(int index)
        {
            if (FriendInfos.Count <= index) return;
            for (int i = 0; i < FriendEnableObject.Count; ++i)
            {
                if (FriendEnableObject[i].index == index) return;
            }

            if (FriendDisableObject.Count == 0) return;

            FriendObject obj = FriendDisableObject[0];
            obj.index = index;

            obj.root.SetActive(true);

            FriendDisableObject.Remove(obj);
            FriendEnableObject.Add(obj);
            // Rows are laid out downward from the root, so index 3 with a gap of 100 lands at y
            // -300.
            obj.Location = Vector3.down * (index * FriendScrollItemGap);

            obj.lblName.text = FriendInfos[index].NickName;
            obj.lblLevel.text = string.Format("Lv.{0}", 0);

            // Slots beyond the friend's character count are blanked so a reused row does not keep
            // the previous friend's characters.
            for (int i = 0; i < obj.Portraits.Length; ++i)
            {
                if (FriendInfos[index].ExpeditionChars.Count <= i)
                {
                    obj.Portraits[i].enabled = false;
                    HHGameHUDHelper.SetGradeIcon(obj.GradeRoots[i], 0, 0);
                    obj.CharLevels[i].text = string.Empty;
                }
                else
                {
                    obj.Portraits[i].enabled = true;
                    HHGameHUDHelper.instance.SetPortrait(FriendInfos[index].ExpeditionChars[i].CID, ref obj.Portraits[i]);
                    // The grade icon is drawn one depth above its portrait so it renders on top of
                    // it.
                    HHGameHUDHelper.SetGradeIcon(obj.GradeRoots[i], FriendInfos[index].ExpeditionChars[i].Grade, obj.Portraits[i].depth + 1);
                    obj.CharLevels[i].text = string.Format("Lv.{0}", FriendInfos[index].ExpeditionChars[i].Level);
                }
            }

            // Button state comes from the selection list, so a row scrolled back into view shows
            // Clear for a friend who is already chosen.
            if (SelectFriendInfos.Contains(FriendInfos[index]))
            {
                obj.btnSelect.gameObject.SetActive(false);
                obj.btnClear.gameObject.SetActive(true);
            }
            else
            {
                obj.btnSelect.gameObject.SetActive(true);
                obj.btnClear.gameObject.SetActive(false);
            }

            // The "#,###" format groups thousands, so 12345 prints as "12,345", while 0 prints as
            // an empty string.
            obj.lblBattlePower.text = FriendInfos[index].BattlePower.ToString("#,###");

            // Renaming the row to "Friend_{index}" is what the select and clear handlers parse
            // back into the data index.
            obj.name = string.Format("Friend_{0}", index);
        }

        /// <summary>
        /// Fills a name label, portrait and grade icon for one character; each target is optional
        /// and skipped when null. When no character archetype is found for the CID, the portrait
        /// and grade fall back to 0.
        /// </summary>
        protected void SetFriendCharInfo(UILabel lblName, UITexture texPortrait, Transform trGradeRoot, ExpeditionChar exCharInfo)
        {
            if (lblName != null)
            {
                lblName.text = HHLocalizedTextDataManager.instance.GetGameDataLocalizedTextCharacterName(exCharInfo.CID);
            }

            HHCharacterInfoArchetype characterInfo = ArchetypeDataMgr.GetCharacterInfoArchetype(exCharInfo == null ? 0 : exCharInfo.CID);
            if (characterInfo == null)
            {
                if (texPortrait != null) HHGameHUDHelper.instance.SetPortrait(0, ref texPortrait);
                if (trGradeRoot != null) HHGameHUDHelper.SetGradeIcon(trGradeRoot, 0, 0);
            }
            else
            {
                if (texPortrait != null) HHGameHUDHelper.instance.SetPortrait(characterInfo.CID, ref texPortrait);
                if (trGradeRoot != null) HHGameHUDHelper.SetGradeIcon(trGradeRoot, characterInfo.Grade, texPortrait != null ? texPortrait.depth : 0);
            }
        }

        /// <summary>
        /// Recycles rows as the list scrolls. Rows whose index has left the visible band go back to
        /// the free list, and when the remaining rows do not cover both ends of the band, every
        /// visible index is requested, with existing ones skipped by SetFriendScrollObject.
        /// </summary>
        protected void UpdateFriendScroll()
        {
            float newTop = FriendScrollRectTop;
            // The float is compared exactly; any change in the root position, however small,
            // triggers a pass.
            if (OldFriendScrollRectTop == newTop) return;
            OldFriendScrollRectTop = newTop;

            int i;
            // Example: gap 100, view 400, root scrolled to y 250 gives top 200 and bottom 650, so
            // visible indices are 2 to 6.
            int wisibleIndexMin = Mathf.Max(0, (int)(newTop / FriendScrollItemGap));
            int wisibleIndexMax = (int)(FriendScrollRectBottom / FriendScrollItemGap);

            int wholeIndexMin = int.MaxValue;
            int wholeIndexMax = int.MinValue;

            if (FriendEnableObject.Count == 0)
            {
                for (int index = wisibleIndexMin; index <= wisibleIndexMax; ++index)
                {
                    SetFriendScrollObject(index);
                }
            }
            else
            {
                for (i = 0; i < FriendEnableObject.Count; ++i)
                {
                    int objIndex = FriendEnableObject[i].index;
                    if (wisibleIndexMin > objIndex || objIndex > wisibleIndexMax)
                    {
                        DisableFriendScrollObject(i);
                        // DisableFriendScrollObject removes the entry at i, so i is stepped back
                        // to look at the item that shifted into that slot.
                        --i;
                    }
                    else
                    {
                        if (wholeIndexMin > objIndex) wholeIndexMin = objIndex;
                        if (wholeIndexMax < objIndex) wholeIndexMax = objIndex;
                    }
                }

                // When every row was released, wholeIndexMin stays at int.MaxValue, so this test
                // also catches the case of no rows left on screen.
                if (wisibleIndexMin != wholeIndexMin || wholeIndexMax != wisibleIndexMax)
                {
                    for (int index = wisibleIndexMin; index <= wisibleIndexMax; ++index)
                    {
                        SetFriendScrollObject(index);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch after the friend data changes: all rows are freed, the
        /// scroll is moved to the start, and the content height is set from the total count before
        /// the visible rows are filled.
        /// </summary>
        protected void ResetFriendScrollItem()
        {
            ClearFriendScrollObject();
            ResetFriendScrollPosition();

            UIWidget widget = FriendScrollRoot.GetChild(0).GetComponent<UIWidget>();
            if (widget != null)
            {
                // The content widget spans all entries, not only the loaded ones, so the scroll
                // view can be dragged over the full list; 12 entries at a gap of 100 give 1200.
                widget.height = (int)(FriendScrollItemGap * FriendInfoTotalCount);
            }
            // Short lists are stretched to at least the view height, so 2 entries at 100 in a 400
            // view become 400.
            if (widget.height < FriendScrollSizeHeight) widget.height = (int)FriendScrollSizeHeight;

            int indexMin = Mathf.Max(0, (int)(FriendScrollRectTop / FriendScrollItemGap));
            int indexMax = (int)(FriendScrollRectBottom / FriendScrollItemGap);
            for (int index = indexMin; index <= indexMax; ++index)
            {
                SetFriendScrollObject(index);
            }
        }

        /// <summary>
        /// Takes a position in FriendEnableObject, not a data index; the row is hidden and moved to
        /// the free list.
        /// </summary>
        protected void DisableFriendScrollObject(int index)
        {
            FriendEnableObject[index].root.SetActive(false);
            FriendDisableObject.Add(FriendEnableObject[index]);
            FriendEnableObject.RemoveAt(index);
        }

        /// <summary>
        /// Moves the scroll view back to its start, then folds the panel's vertical clip offset
        /// into the root's local position. Afterwards clipOffset.y is 0, x is unchanged, and
        /// FriendScrollRectTop, which reads only the root position, matches the scroll state.
        /// </summary>
        protected void ResetFriendScrollPosition()
        {
            UIScrollView scroll = GetComponentInChildren<UIScrollView>();
            if (scroll != null) scroll.SetDragAmount(0.0f, 0.0f, false);

            UIPanel panel = FriendScrollRoot.GetComponent<UIPanel>();

            Vector3 pos = FriendScrollRootLocation;
            float add = panel.clipOffset.y;
            pos.y += add;
            panel.clipOffset -= Vector2.up * add;

            FriendScrollRootLocation = pos;
        }

        /// <summary>
        /// Frees every active row but leaves each row's content and index as they were;
        /// SetFriendScrollObject overwrites them on reuse.
        /// </summary>
        protected void ClearFriendScrollObject()
        {
            for (int i = 0; i < FriendEnableObject.Count; ++i)
            {
                FriendEnableObject[i].root.SetActive(false);
                FriendDisableObject.Add(FriendEnableObject[i]);
            }
            FriendEnableObject.Clear();
        }
        #endregion

        /// <summary>
        /// The argument is the row name set in SetFriendScrollObject, so the parsed number is a
        /// FriendInfos index.
        /// </summary>
        public void OnClicked_FriendSelect(object arg)
        {
            string str = (string)arg;
            int index = str.ToIntegerEx();
            InsertFriend(index);
        }

        public void OnClicked_FriendClear(object arg)
        {
            string str = (string)arg;
            int index = str.ToIntegerEx();
            ClearFriend(index);
        }

        /// <summary>
        /// Deselects FriendInfos[index]: the row's buttons are flipped back when the row is on
        /// screen, and only the first matching selection entry is removed, compared by reference.
        /// </summary>
        protected void ClearFriend(int index)
        {
            FriendObject obj = FindByIndex(ref FriendEnableObject, index);
            if (obj != null)
            {
                obj.btnClear.gameObject.SetActive(false);
                obj.btnSelect.gameObject.SetActive(true);
            }

            for(int i=0;i<SelectFriendInfos.Count;++i)
            {
                if (SelectFriendInfos[i] == FriendInfos[index])
                {
                    SelectFriendInfos.RemoveAt(i);
                    break;
                }
            }

            SetSelectFriend();
        }

        /// <summary>
        /// Adds FriendInfos[index] to the selection as a queue of at most two. With A and B
        /// selected, picking C drops A, restores A's Select button if A's row is visible, and
        /// leaves B then C. Picking a friend already selected does nothing.
        /// </summary>
        protected void InsertFriend(int index)
        {
            if (SelectFriendInfos.Contains(FriendInfos[index]))
            {
                return;
            }

            FriendObject obj = FindByIndex(ref FriendEnableObject, index);
            if (obj != null)
            {
                obj.btnClear.gameObject.SetActive(true);
                obj.btnSelect.gameObject.SetActive(false);
            }

            if (SelectFriendInfos.Count >= 2)
            {
                for (int i = 0; i < FriendInfos.Count; ++i)
                {
                    // Rows of the friend being dropped are found by nickname, and every matching
                    // visible row has its Select button restored.
                    if (string.Equals(FriendInfos[i].NickName, SelectFriendInfos[0].NickName))
                    {
                        obj = FindByIndex(ref FriendEnableObject, i);
                        if (obj != null)
                        {
                            obj.btnClear.gameObject.SetActive(false);
                            obj.btnSelect.gameObject.SetActive(true);
                        }
                    }
                }

                SelectFriendInfos.RemoveAt(0);
            }

            SelectFriendInfos.Add(FriendInfos[index]);
            SetSelectFriend();
        }

        /// <summary>
        /// The base list is set up first, then the view height is read before the rows are built,
        /// since every visible-range calculation depends on it.
        /// </summary>
        protected override void InitScrollList()
        {
            base.InitScrollList();

            UIPanel panel = FriendScrollRoot.GetComponent<UIPanel>();

            FriendScrollSizeHeight = panel.GetViewSize().y;
            
            Transform trObjects = FriendScrollRoot.GetChild(0);
            InitFriendItem(trObjects);
        }

        /// <summary>
        /// Redraws every selected-friend panel from SelectFriendInfos: panel i shows entry i when
        /// it exists and is blanked otherwise. Battle power here is the sum of CalculateBattlePower
        /// over the characters shown, not the server value the list rows show, and a sum of 0
        /// prints empty.
        /// </summary>
        void SetSelectFriend()
        {
            for (int i = 0, cntI = SelectFirendsObjs.Length; i < cntI; ++i)
            {
                if (SelectFriendInfos.Count > i)
                {
                    int battlePower = 0;

                    for (int j = 0, cntJ = SelectFirendsObjs[i].Portraits.Length; j < cntJ; ++j)
                    {
                        if (SelectFriendInfos[i].ExpeditionChars.Count > j)
                        {
                            SelectFirendsObjs[i].Portraits[j].enabled = true;
                            HHGameHUDHelper.instance.SetPortrait(SelectFriendInfos[i].ExpeditionChars[j].CID, ref SelectFirendsObjs[i].Portraits[j]);
                            HHGameHUDHelper.SetGradeIcon(SelectFirendsObjs[i].GradeRoots[j], SelectFriendInfos[i].ExpeditionChars[j].Grade
                                , SelectFirendsObjs[i].Portraits[j].depth + 1);

                            battlePower += HHGameHUDHelper.CalculateBattlePower(SelectFriendInfos[i].ExpeditionChars[j]);
                        }
                        else
                        {
                            SelectFirendsObjs[i].Portraits[j].enabled = false;
                            HHGameHUDHelper.SetGradeIcon(SelectFirendsObjs[i].GradeRoots[j], 0, 0);
                        }
                    }

                    SelectFirendsObjs[i].lblName.text = SelectFriendInfos[i].NickName;
                    SelectFirendsObjs[i].lblLevel.text = string.Format("Lv.{0}", 0);
                    SelectFirendsObjs[i].lblBattlePower.text = battlePower.ToString("#,###");
                }
                else
                {
                    for (int j = 0, cntJ = SelectFirendsObjs[i].Portraits.Length; j < cntJ; ++j)
                    {
                        SelectFirendsObjs[i].Portraits[j].enabled = false;
                        HHGameHUDHelper.SetGradeIcon(SelectFirendsObjs[i].GradeRoots[j], 0, 0);
                    }

                    SelectFirendsObjs[i].lblName.text = string.Empty;
                    SelectFirendsObjs[i].lblLevel.text = string.Empty;
                    SelectFirendsObjs[i].lblBattlePower.text = string.Empty;
                }
            }
        }

        #region EventMethod
        /// <summary>
        /// The match type is set before base.Init so the code it runs, as well as
        /// InitDefaultReadyPawn, sees the cooperative type. Friends are requested from the server
        /// when none are cached; otherwise the first two are picked right away.
        /// </summary>
        protected override void Init()
        {
            CurrentMatchType = MatchType.Cooperate;
            base.Init();

            InitTryCount();
            StageName.text = HHLocalizedTextDataManager.instance.GetGameDataLocalizedText(StageInfo.StageName);
            // StageSeq is padded to two digits, so stage 3 looks up "COOP_STAGE_DESCRIPTION_03".
            lblStageDescription.SetLocalizedText(string.Format("COOP_STAGE_DESCRIPTION_{0:00}", StageInfo.StageSeq));
            HHGameHUDHelper.instance.SetPortrait(StageInfo.BossCID, ref BossTexture);

            // Registers the callback that HHCOOPListScene invokes when friend data arrives, so it
            // must be set before the request on the next lines goes out.
            HHCOOPListScene.ResMatchExpeditionDelegate = new HHCOOPListScene.ResMatchExpedition(ResMatchExpeditionDelegate);
            if (HHCOOPListScene.FriendInfos == null || HHCOOPListScene.FriendInfos.Count == 0)
            {
                HHCOOPListScene.RequestMatchExpedition();
            }
            else
            {
                AutoSelectFriends();
            }

            // Run in every case so the panels are drawn, blank when nothing was selected.
            SetSelectFriend();
        }

        /// <summary>
        /// Rebuilds the ready list from the player's cooperative expedition entries, mapping each
        /// entry's owned-character index to the owned character, in the same order.
        /// </summary>
        protected override void InitDefaultReadyPawn()
        {
            List<ClientExpeditionInfo> expeditionChars = NetworkPlayer.GetExpeditions(CurrentMatchType);
            ReadyPawnsList.Clear();

            for (int i = 0; i < expeditionChars.Count; ++i)
            {
                ReadyPawnsList.Add(NetworkPlayer.GetOwnedCharacter(expeditionChars[i].OwnedCharInfoIdx));
            }
        }

        /// <summary>
        /// When RequestOrganizePunitiveExpedition returns true the call stops there; otherwise the
        /// active tab in the group is switched off.
        /// </summary>
        public override void OnClicked_CloseList()
        {
            if (RequestOrganizePunitiveExpedition()) return;
            UIToggle toggle = UIToggle.GetActiveToggle(TapGroupIndex);
            if (toggle != null) toggle.value = false;
        }

        /// <summary>
        /// With no active tab the popup falls back to stage info; otherwise the active toggle's
        /// name picks the pawn list or the friend list.
        /// </summary>
        public void OnChanged_Tap()
        {
            UIToggle toggle = UIToggle.GetActiveToggle(TapGroupIndex);
            if (toggle == null)
            {
                if (StageInfoRoot != null) StageInfoRoot.SetActive(true);
                if (MyPawnListRoot != null) MyPawnListRoot.SetActive(false);
                if (FriendsListRoot != null) FriendsListRoot.SetActive(false);
                PopupState = ePopupState.StageInfo;
                
                return;
            }

            if (toggle.name.Contains("PawnList") == true)
            {
                OnClicked_MyPawnList();
            }
            else if (toggle.name.Contains("FriendsList") == true)
            {
                OnClicked_FriendsList();
            }
        }
        #endregion

        void SetClearGrade()
        {
        }

        public override void ResetFriendsList()
        {
            ResetFriendScrollItem();
        }

        /// <summary>
        /// Scroll recycling runs only while the friend list is the visible section.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (PopupState == ePopupState.FriendsList)
            {
                UpdateFriendScroll();
            }
        }

        /// <summary>
        /// Finds the visible row showing a given data index by linear search; returns null when
        /// that index is not on screen.
        /// </summary>
        FriendObject FindByIndex(ref List<FriendObject> thisList, int index)
        {
            for (int i = 0, cnt = thisList.Count; i < cnt; ++i)
            {
                if (thisList[i].index == index)
                {
                    return thisList[i];
                }
            }

            return null;
        }

        #region Variables
        /// <summary>
        /// These read HHCOOPListScene's static fields directly, so the popup always sees whatever
        /// the list scene last loaded.
        /// </summary>
        private List<HHClientExpeditionUser> FriendInfos { get { return HHCOOPListScene.FriendInfos; } }
        private int FriendInfoTotalCount { get { return HHCOOPListScene.FriendInfoTotalCount; } }
        private bool bRequestMathExpedition { get { return HHCOOPListScene.bRequestMathExpedition; } }
        #endregion

        #region ResFuctionDelegate
        /// <summary>
        /// HHCOOPListScene.cs 
        /// </summary>
        public void ResMatchExpeditionDelegate()
        {
            // Auto-selection runs here only when the total friend count reported is 0.
            if (FriendInfoTotalCount == 0)
            {
                AutoSelectFriends();
            }
        }

        /// <summary>
        /// Selects the first two friends in list order through InsertFriend, so buttons and panels
        /// update as with a click.
        /// </summary>
        public void AutoSelectFriends()
        {
            if (FriendInfos.Count > 0)
            {
                InsertFriend(0);
            }

            if (FriendInfos.Count > 1)
            {
                InsertFriend(1);
            }
        }

        #endregion


        /// <summary>
        /// A PlayLimit of 0 shows the unlimited text; otherwise the label reads "text : limit /
        /// limit", e.g. "text : 5 / 5". When the localized entry is missing, the label is left as
        /// it was.
        /// </summary>
        void InitTryCount()
        {
            if (StageInfo.PlayLimit == 0)
            {
                lblTryCount.SetLocalizedText("UNLIMIT_TRY_COUNT");
            }
            else
            {
                HHLocalizedTextArchetype str = ArchetypeDataMgr.GetLocalizedText("TRY_COUNT");
                if (str != null)
                {
                    lblTryCount.text = string.Format("{0} : {1} / {2}", str.TextValue, StageInfo.PlayLimit, StageInfo.PlayLimit);
                }
            }
        }

        protected override void RequestEnterGame()
        {
            // The response handler is set before the request is sent so the reply is routed to
            // EnterGameDelegate.
            HttpClient.ResponseDelegate = this.EnterGameDelegate;
            HttpClient.ReqEnterCOOPSkirmishGame(StageInfo, SelectFriendInfos);
        }
        /// <summary>
        /// Handles the enter-game reply. On an error the loading indicator is hidden and the fault
        /// message is shown in a message box that is created once and reused. On success the popup
        /// closes, tickets are spent, and the token, map, squads and boss info are stored on shared
        /// state before LoadScene, which must run last.
        /// </summary>
        protected override void EnterGameDelegate(StringBuilder IncomingData)
        {
            JSON response = new JSON(IncomingData.ToString());
            JSON fault = response["Fault"] as JSON;
            if (HudCtrl.HttpResponseErrorCheck(fault, false) == false)
            {
                DisabledLoadingObject();
                if (EnterPopup == null)
                {
                    EnterPopup = HudCtrl.NewMessageBox();
                }

                if (EnterPopup != null)
                {
                    EnterPopup.Init(fault.ToString("Message"), 1);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClickedClosePopup);
                }
            }
            else
            {
                OnClickedClosePopup();

                // 입장권 소모
                HHPlayerInfoMgr.instance.UsedPlayTicket((PlayTicketType)StageInfo.PlayTicketType, StageInfo.TicketCount);

                EnterCOOPSkirmishGameResponse responseInfo = response.DeserializeEnterCOOPSkirmishGameResponse();
                HHHttpClient.EnterGameToken = responseInfo.EnterGameToken;

                JSON serializedGridMap = response["GridMapData"] as JSON;
                // A missing GridMapData field is stored as an empty string, and the next URL is
                // set only when map data is present.
                NetworkPlayer.CurrentStage.GridMapData = (serializedGridMap == null) ? string.Empty : serializedGridMap.serialized;
                if (!string.IsNullOrEmpty(NetworkPlayer.CurrentStage.GridMapData))
                {
                    NxSingleton<NxWorldInfo>.instance.NextURL = responseInfo.OpenendedVariable;
                }

                SetMainSquad(responseInfo.ExpeditionCharData);
                SetTakeSquad(responseInfo.FriendExpeditionUserData);
                NetworkPlayer.stageBossInfo = responseInfo.stageBossInfo;
                LoadScene();
            }
        }

        /// <summary>
        /// Converts the friends' expedition data into squad entries on NetworkPlayer. The old value
        /// is cleared first, so a null list leaves no friend squads rather than stale ones.
        /// </summary>
        protected override void SetTakeSquad(List<ExpeditionUser> FriendExpeditionUserData)
        {
            NetworkPlayer.gameSuqadInfos = null;
            if (FriendExpeditionUserData == null) return;

            List<HHNetworkPlayer.GameSquadInfos> gameSquadInfos = new List<HHNetworkPlayer.GameSquadInfos>();
            for (int i = 0, cnt = FriendExpeditionUserData.Count; i < cnt; ++i)
            {
                ExpeditionUser exInfo = FriendExpeditionUserData[i];

                HHNetworkPlayer.GameSquadInfos gameSquadInfo = new HHNetworkPlayer.GameSquadInfos();

                gameSquadInfo.UserUID = exInfo.UserInfoIdx;
                gameSquadInfo.PlayerName = exInfo.NickName;

                // All bonus rates for friend squads start at 0.
                gameSquadInfo.AbsorbHealthRate = 0;
                gameSquadInfo.SpeedUpRate = 0;
                gameSquadInfo.ImmuneStunRate = 0;
                gameSquadInfo.ImmuneKnockdownRate = 0;
                gameSquadInfo.ImmuneKnockbackRate = 0;
                gameSquadInfo.ImmuneCurious = 0;

                List<SquadMemberInfo> squadMemberInfo = new List<SquadMemberInfo>();
                for (int j = 0, totalExChar = exInfo.ExpeditionChars.Count; j < totalExChar; ++j)
                {
                    ExpeditionChar exChar = exInfo.ExpeditionChars[j];
                    // Slots with no character (CID 0) or no owned-character index are skipped, so
                    // a friend's MainSquad may hold fewer than their slot count, even none.
                    if (exChar.CID == 0) continue;
                    if (exChar.OwnedCharInfoIdx <= 0) continue;

                    SquadMemberInfo info = new SquadMemberInfo();

                    info.UserUID = exInfo.UserInfoIdx;
                    info.PlayerID = exChar.OwnedCharInfoIdx;
                    info.CID = exChar.CID;
                    // The equip slot index is narrowed to a byte, so values above 255 wrap.
                    info.SlotIndex = (byte)exChar.EquipSlotIdx;
                    info.PlayerLevel = exChar.Level;
                    info.Grade = exChar.Grade;
                    info.HealthPoint = exChar.HP;
                    info.Strength = exChar.STR;
                    info.Dexterity = exChar.DEX;
                    info.Wisdom = exChar.WIS;
                    info.AttackPower = exChar.ATK;
                    info.PhysicsDefensePower = exChar.PDEF;
                    info.MagicDefensePower = exChar.MDEF;
                    info.CriticalChanceRate = exChar.CRI;
                    info.CriticalDamageMultiplier = exChar.CDMG;
                    // Evasion is filled from the AGI stat.
                    info.EvasionRate = exChar.AGI;

                    squadMemberInfo.Add(info);
                }

                gameSquadInfo.MainSquad = squadMemberInfo.ToArray();

                gameSquadInfos.Add(gameSquadInfo);
            }

            NetworkPlayer.gameSuqadInfos = gameSquadInfos.ToArray();
        }
    }
}
