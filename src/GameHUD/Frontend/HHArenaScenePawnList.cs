/*
 * Shows the player's owned characters in a recycled grid for the arena screen, with a detail panel
 * for one selected character and a marker on those in the arena ready list. The ready list is
 * cloned from the network player's arena expeditions, and each owned entry's EquipSlotIdx mirrors
 * its position there plus one. Rows of cell objects are pooled: each frame UpdateCharScroll works
 * out which lines fall inside the view from the scroll root's position, returns rows that left it
 * to the pool and binds pooled rows to newly visible lines. Clicking a cell first selects it;
 * clicking the selected cell again toggles it in or out of the ready list, and the two public
 * delegates let other code approve an insertion or hear of a removal.
 */
using UnityEngine;
using System.Collections.Generic;

using Telnolor;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Archetype;

using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHArenaScenePawnList : HHFrontendBase
    {
        /// <summary>
        /// Pawns placed for the arena, in slot order: the entry at position i is slot i + 1, which
        /// RefreshSlotIndex copies into OwnedCharInfos.
        /// </summary>
        protected List<ClientExpeditionInfo> ReadyPawnsList = new List<ClientExpeditionInfo>();
        /// <summary>
        /// Every owned character as shown in the grid; the cell at line L and column k reads entry
        /// L * CharChildCount + k, so this list's order is the display order.
        /// </summary>
        private List<ClientExpeditionInfo> OwnedCharInfos = new List<ClientExpeditionInfo>();

        /// <summary>
        /// Row groups currently bound to a grid line; a line appears here at most once because
        /// SetCharScrollObject(int) refuses a line that is already bound.
        /// </summary>
        private List<MyPawnObjectGroup> CharEnableObject = new List<MyPawnObjectGroup>();
        /// <summary>
        /// Pool of unbound row groups; rows are taken from the front and returned to the back.
        /// </summary>
        private List<MyPawnObjectGroup> CharDisableObject = new List<MyPawnObjectGroup>();

        private bool isInitialized = false;
        /// <summary>
        /// Receives an owned character index; InsertReadyPawnDelegate's result decides whether a
        /// clicked pawn is added, while ClearReadyPawnDelegate's result is ignored.
        /// </summary>
        public delegate bool BoolDelegateInt64(System.Int64 OwnedIndex);
        public BoolDelegateInt64 InsertReadyPawnDelegate = null;
        public BoolDelegateInt64 ClearReadyPawnDelegate = null;


        /// <summary>
        /// Height of one grid line, read from the row container's height before ResetCharScrollItem
        /// resizes that container.
        /// </summary>
        private float CharScrollItemGap;
        private float CharScrollSizeHeight;
        /// <summary>
        /// Cells per line, taken from the last row InitCharItem processes, so every row is expected
        /// to have the same number of children.
        /// </summary>
        private int CharChildCount;

        private Texture texEmpty;

        /// <summary>
        /// Reloads the ready list on every enable but builds the owned list and row pool only once;
        /// SelectPawnIdx is then reset to 0 and the grid rebound from the top, so reopening the
        /// screen starts at scroll position zero.
        /// </summary>
        private void OnEnable()
        {
            this.ReadyPawnsList = NetworkPlayer.GetExpeditions(MatchType.ARENA).CloneEx();

            if (!this.isInitialized)
            {
                this.InitOwnedCharInfos();

                this.InitScrollList();
                this.ResetCharScrollItem();

                this.isInitialized = true;
            }

            this.SelectPawnIdx = 0;
            this.ResetCharScrollItem();
            this.SetSelectPawnInfo();
        }

        /// <summary>
        /// Unity calls OnEnable before Start on an active object, so this only does work if
        /// OnEnable has not already initialized.
        /// </summary>
        private void Start()
        {
            if (this.isInitialized == true)
                return;

            this.ReadyPawnsList = NetworkPlayer.GetExpeditions(MatchType.ARENA).CloneEx();
            this.InitOwnedCharInfos();

            this.InitScrollList();
            this.ResetCharScrollItem();

            this.isInitialized = true;
        }

        /// <summary>
        /// Polls the scroll position every frame; UpdateCharScroll returns at once when the view
        /// has not moved.
        /// </summary>
        private void Update()
        {
            this.UpdateCharScroll();
        }


        /// <summary>
        /// Removes one pawn from the ready list without calling ClearReadyPawnDelegate; an index
        /// not in the list changes nothing.
        /// </summary>
        public void ClearReadyPawn(System.Int64 OwnedIdx)
        {
            for (int i = 0, count = this.ReadyPawnsList.Count; i < count; ++i)
            {
                if (this.ReadyPawnsList[i].OwnedCharInfoIdx != OwnedIdx)
                {
                    continue;
                }

                // Leaving the loop right after Remove keeps the cached count from running past the
                // shortened list.
                this.ReadyPawnsList.Remove(this.ReadyPawnsList[i]);
                // Slot numbers after the removed entry shift down by one, e.g. removing the first
                // of [A, B] makes B slot 1.
                this.RefreshSlotIndex();
                this.SetCharScrollObject();

                break;
            }
        }

        /// <summary>
        /// The argument is the clicked cell's text converted to an owned index. A click on another
        /// character only moves the selection; a click on the already selected one toggles its
        /// ready state.
        /// </summary>
        public void OnClciekd_PawnList(object arg)
        {
            System.Int64 OwnedCharInfoIdx = ((string)arg).ToInt64Ex();

            if (this.SelectPawnIdx == OwnedCharInfoIdx)
            {
                for (int i = 0, count = this.ReadyPawnsList.Count; i < count; ++i)
                {
                    if (this.ReadyPawnsList[i].OwnedCharInfoIdx != OwnedCharInfoIdx)
                    {
                        continue;
                    }

                    // Removal of the selected pawn is unconditional; the delegate is only told
                    // afterward.
                    this.ReadyPawnsList.Remove(this.ReadyPawnsList[i]);
                    if (this.ClearReadyPawnDelegate != null)
                    {
                        this.ClearReadyPawnDelegate(OwnedCharInfoIdx);
                    }

                    this.RefreshSlotIndex();
                    this.SetCharScrollObject();

                    return;
                }

                // Adding needs the delegate to exist and return true, so without
                // InsertReadyPawnDelegate no pawn can be added from this list.
                if (this.InsertReadyPawnDelegate != null && this.InsertReadyPawnDelegate(OwnedCharInfoIdx) == true)
                {
                    for (int i = 0, count = this.OwnedCharInfos.Count; i < count; ++i)
                    {
                        if (this.OwnedCharInfos[i].OwnedCharInfoIdx != OwnedCharInfoIdx)
                        {
                            continue;
                        }

                        // The ready list gets the same object that OwnedCharInfos holds, so later
                        // EquipSlotIdx updates are seen through both lists.
                        this.ReadyPawnsList.Add(this.OwnedCharInfos[i]);
                        this.RefreshSlotIndex();
                        this.SetCharScrollObject();

                        break;
                    }
                }
            }
            else
            {
                // Selecting changes only the markers and the detail panel; ready membership is
                // untouched.
                this.SelectPawnIdx = OwnedCharInfoIdx;
                this.SetSelectPawnInfo();
                this.SetCharScrollObject();
            }
        }

        /// <summary>
        /// Builds a display entry for every owned character, marks those already in the ready list
        /// with their one-based slot number, then sorts the list, which fixes the order the grid
        /// shows.
        /// </summary>
        private void InitOwnedCharInfos()
        {
            System.Int64[] indexs = new System.Int64[5]; 
            for (int i = 0; i < this.ReadyPawnsList.Count; ++i)
            {
                indexs[i] = this.ReadyPawnsList[i].OwnedCharInfoIdx;
            }

            this.OwnedCharInfos.Clear();
            List<OwnedCharInfo> characters = NetworkPlayer.OwnedCharacter;

            for (int i = 0; i < characters.Count; ++i)
            {
                ClientExpeditionInfo newInfo = new ClientExpeditionInfo();
                newInfo.Set(characters[i]);

                // Example: if the ready list holds indices 42 and 17, character 17 gets
                // EquipSlotIdx 2; characters matching none keep what Set gave them.
                if (indexs[0] == newInfo.OwnedCharInfoIdx)
                    newInfo.EquipSlotIdx = 1;
                else if (indexs[1] == newInfo.OwnedCharInfoIdx)
                    newInfo.EquipSlotIdx = 2;
                else if (indexs[2] == newInfo.OwnedCharInfoIdx)
                    newInfo.EquipSlotIdx = 3;
                else if (indexs[3] == newInfo.OwnedCharInfoIdx)
                    newInfo.EquipSlotIdx = 4;
                else if (indexs[4] == newInfo.OwnedCharInfoIdx)
                    newInfo.EquipSlotIdx = 5;

                this.OwnedCharInfos.Add(newInfo);
            }

            // Slot numbers are set before sorting, so each one stays with its entry whatever its
            // new position.
            this.OwnedCharInfos.Sort(new ExpeditionInfoLevelDescendingComparer());
        }

        /// <summary>
        /// Recomputes every EquipSlotIdx from the ready list: zero for characters not in it,
        /// position plus one for those in it. Zero is what hides the Squad marker in
        /// SetCharScrollObject.
        /// </summary>
        private void RefreshSlotIndex()
        {
            for (int i = 0; i < this.OwnedCharInfos.Count; ++i)
            {
                this.OwnedCharInfos[i].EquipSlotIdx = 0;
            }

            for (int i = 0; i < this.ReadyPawnsList.Count; ++i)
            {
                for (int j = 0; j < this.OwnedCharInfos.Count; ++j)
                {
                    if (this.OwnedCharInfos[j].OwnedCharInfoIdx == this.ReadyPawnsList[i].OwnedCharInfoIdx)
                    {
                        this.OwnedCharInfos[j].EquipSlotIdx = i + 1;
                    }
                    else
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Reads the view height and line height, builds the row pool from the scroll root's first
        /// child and counts lines by rounding up, e.g. 7 characters at 3 per line give 2 + 1 = 3
        /// lines. It must run after InitOwnedCharInfos, whose count it uses, and InitCharItem must
        /// run before the division so CharChildCount is set.
        /// </summary>
        protected virtual void InitScrollList()
        {
            if (this.scrollCharPanel == null)
            {
                this.scrollCharPanel = ScrollRoot.GetComponent<UIPanel>();
            }

            if (this.widgetCharScrollRoot == null)
            {
                this.widgetCharScrollRoot = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
            }

            this.CharScrollSizeHeight = this.scrollCharPanel.GetViewSize().y;
            this.CharScrollItemGap = this.widgetCharScrollRoot.height;
            this.InitCharItem(ScrollRoot.GetChild(0));
            this.LineCount = OwnedCharInfos.Count / CharChildCount + ((OwnedCharInfos.Count % CharChildCount == 0) ? 0 : 1);
        }

        /// <summary>
        /// Local position of the scroll root; its y value is what the visible line range is
        /// computed from.
        /// </summary>
        private Vector3 CharScrollRootLocation
        {
            get { return ScrollRoot.localPosition; }
            set { ScrollRoot.localPosition = value; }
        }

        /// <summary>
        /// Last top value seen by UpdateCharScroll, used to skip frames where the view has not
        /// moved.
        /// </summary>
        float OldCharScrollRectTop = 0.0f;
        private UIWidget widgetCharScrollRoot;
        /// <summary>
        /// Lines needed for all owned characters; sets the container height in ResetCharScrollItem.
        /// </summary>
        private int LineCount;
        private UIScrollView scrollCharView;
        private UIPanel scrollCharPanel;
        /// <summary>
        /// Owned index of the character shown in the detail panel and marked with Select.
        /// </summary>
        long SelectPawnIdx = 0;

        /// <summary>
        /// Top of the visible area, pulled up half a line so a line still counts as visible while
        /// half of it shows. Example: gap 100 and root y 250 give 200, so the first visible line is
        /// 2.
        /// </summary>
        private float CharScrollRectTop
        {
            get
            {
                return this.CharScrollRootLocation.y - (this.CharScrollItemGap * 0.5f);
            }
        }


        private float CharScrollRectBottom
        {
            get
            {
                return this.CharScrollRectTop + this.CharScrollSizeHeight + (this.CharScrollItemGap * 0.5f);
            }
        }


        /// <summary>
        /// Turns each child of root into a pooled row group and each grandchild into a cell, wiring
        /// its button to OnClciekd_PawnList and finding its Squad and Select markers by name. Cells
        /// are hidden here, and every group starts in the pool.
        /// </summary>
        protected void InitCharItem(Transform root)
        {
            int childCount = root.childCount;
            for (int i = 0; i < childCount; ++i)
            {
                Transform rootChild = root.GetChild(i);
                MyPawnObjectGroup rootObj = new MyPawnObjectGroup();
                rootObj.root = rootChild.gameObject;

                CharChildCount = rootChild.childCount;
                rootObj.CharObjects = new MyPawnObject[CharChildCount];

                for (int k = 0; k < CharChildCount; ++k)
                {
                    MyPawnObject obj = new MyPawnObject();
                    obj.root = rootChild.GetChild(k).gameObject;
                    
                    HHGameHUDHelper.CharacterObject ch = HHGameHUDHelper.GetCharacterObject(obj.root);
                    obj.root = ch.root;
                    obj.Portrait = ch.Portrait;
                    obj.Level = ch.Level;
                    obj.RankRoot = ch.RankRoot;

                    UIButton btn = obj.root.GetComponentInChildren<UIButton>();
                    if (btn != null)
                        btn.onClick.AddDelegateExt(OnClciekd_PawnList, obj.root, typeof(string), "name");

                    // Breadth-first search by name; a marker that is not found leaves its field
                    // null.
                    Transform trans = obj.root.transform.FindObjectByNameBFS("Squad");
                    if (trans != null)
                        obj.Squad = trans.gameObject;
                    trans = obj.root.transform.FindObjectByNameBFS("Select");
                    if (trans != null)
                        obj.Select = trans.gameObject;
                    rootObj.CharObjects[k] = obj;

                    obj.root.SetActive(false);
                }

                this.CharDisableObject.Add(rootObj);
            }
        }

        /// <summary>
        /// Binds one pooled row to a line. It does nothing when the pool is empty, the line starts
        /// past the end of OwnedCharInfos or the line is already bound, so callers can request a
        /// whole range without checking.
        /// </summary>
        protected void SetCharScrollObject(int line)
        {
            if (this.CharDisableObject.Count == 0)
                return;

            int charIdx = line * CharChildCount;
            if (OwnedCharInfos.Count <= charIdx)
                return;

            for (int i = 0; i < CharEnableObject.Count; ++i)
            {
                if (CharEnableObject[i].line == line)
                    return;
            }

            MyPawnObjectGroup rootObj = CharDisableObject[0];
            if (rootObj == null)
                return;

            rootObj.line = line;
            rootObj.root.SetActive(true);

            CharDisableObject.RemoveAt(0);
            CharEnableObject.Add(rootObj);

            rootObj.Location = Vector3.down * (line * CharScrollItemGap);

            for (int k = 0; k < rootObj.CharObjects.Length; ++k)
            {
                if (OwnedCharInfos.Count <= charIdx + k)
                    continue;

                MyPawnObject obj = rootObj.CharObjects[k];
                obj.root.SetActive(true);

                ClientExpeditionInfo info = OwnedCharInfos[charIdx + k];

                HHGameHUDHelper.CharacterObject objCharInfo = obj;
                HHGameHUDHelper.SetCharacterInfo(info.OwnedCharInfoIdx, ref objCharInfo);

                // The cell's object name carries the owned index, which is unique per character.
                obj.root.name = string.Format("CharInfo_{0}", info.OwnedCharInfoIdx);

                obj.Squad.SetActive(info.EquipSlotIdx != 0);
                obj.Select.SetActive(info.OwnedCharInfoIdx == this.SelectPawnIdx);
            }
        }

        /// <summary>
        /// Refreshes only the Squad and Select markers on bound rows after the ready list or
        /// selection changed; portraits are not rebound because those changes do not reorder
        /// OwnedCharInfos.
        /// </summary>
        protected void SetCharScrollObject()
        {
            for (int j = 0; j < CharEnableObject.Count; ++j)
            {
                MyPawnObjectGroup rootObj = CharEnableObject[j];
                int charIdx = rootObj.line * CharChildCount;

                for (int k = 0; k < rootObj.CharObjects.Length; ++k)
                {
                    MyPawnObject obj = rootObj.CharObjects[k];

                    // Inactive cells are the ones past the data end, so skipping them keeps
                    // charIdx + k inside the list.
                    if (obj.root.activeSelf == false)
                        continue;

                    ClientExpeditionInfo info = OwnedCharInfos[charIdx + k];
                    obj.Squad.SetActive(info.EquipSlotIdx != 0);
                    obj.Select.SetActive(info.OwnedCharInfoIdx == this.SelectPawnIdx);
                }
            }
        }

        /// <summary>
        /// When the view moved, returns rows outside the visible line range to the pool and binds
        /// any visible lines that are missing.
        /// </summary>
        protected void UpdateCharScroll()
        {
            float charScrollRectTop = this.CharScrollRectTop;
            // Exact float comparison, so any change in position triggers a rescan.
            if (this.OldCharScrollRectTop == charScrollRectTop)
                return;

            this.OldCharScrollRectTop = charScrollRectTop;

            // 출력영역에 포함되는 최상/하단 Line Index
            int beginLine = Mathf.Max(0, (int)(charScrollRectTop / this.CharScrollItemGap));
            // Not clamped to LineCount; lines past the data are rejected by
            // SetCharScrollObject(int).
            int endLine = (int)(this.CharScrollRectBottom / this.CharScrollItemGap);

            // 현재 바인딩 중인 메모리의 최상하단 Line Index
            int min = int.MaxValue;
            int max = int.MinValue;
            for (int i = 0; i < CharEnableObject.Count; ++i)
            {
                int line = CharEnableObject[i].line;

                if (line < beginLine || endLine < line)
                {
                    // Removing shifts later rows down, so i steps back to visit the row that now
                    // sits at this index.
                    this.DisableCharScrollObject(i);
                    i--;
                    continue;
                }
                else
                {
                    if (min > line)
                        min = line;

                    if (max < line)
                        max = line;
                }
            }

            // beg, end 가 다르면 활성화
            if (beginLine != min || max != endLine)
            {
                // min and max start at the extreme values, so with no bound rows the range is
                // always filled; requests for lines already bound return early.
                for (int i = beginLine; i <= endLine; ++i)
                    this.SetCharScrollObject(i);
            }
        }

        protected void ResetCharScrollItem()
        {
            // 목록 초기화.
            this.ClearCharScrollObject();

            // 스크롤 위치 초기화
            this.ResetCharScrollPosition();

            // UpdateScroll 에서 판단하는 UI영역 값 갱신 ---------------------------------------------------------
            // 스크롤 영역 UI
            this.widgetCharScrollRoot.height = (int)Mathf.Max(this.CharScrollSizeHeight, this.CharScrollItemGap * LineCount);

            // 출력되어야 하는 UI 인덱스
            int beginLine = Mathf.Max(0, (int)(this.CharScrollRectTop / this.CharScrollItemGap));
            int endLine = (int)(this.CharScrollRectBottom / this.CharScrollItemGap);
            for (int i = beginLine; i <= endLine; ++i)
                this.SetCharScrollObject(i);
        }

        /// <summary>
        /// Hides the bound row at this position of CharEnableObject with its cells and moves it to
        /// the back of the pool; later indices in CharEnableObject shift down by one.
        /// </summary>
        protected void DisableCharScrollObject(int index)
        {
            this.CharEnableObject[index].root.SetActive(false);

            for (int i = 0; i < this.CharEnableObject[index].CharObjects.Length; ++i)
            {
                this.CharEnableObject[index].CharObjects[i].root.SetActive(false);
            }

            this.CharDisableObject.Add(this.CharEnableObject[index]);
            this.CharEnableObject.RemoveAt(index);
        }

        /// <summary>
        /// Resets the drag amount, then folds the panel's vertical clip offset into the root
        /// position: with clipOffset y -150 and root y 150 both end at 0, so root y plus clip
        /// offset y stays the same.
        /// </summary>
        protected void ResetCharScrollPosition()
        {
            if (this.scrollCharView == null)
            {
                this.scrollCharView = GetComponentInChildren<UIScrollView>();
            }

            if (this.scrollCharView != null)
            {
                // Looked up once and cached; without a scroll view only the offset step runs.
                this.scrollCharView.SetDragAmount(0, 0, false);
            }

            if (this.scrollCharPanel == null)
            {
                this.scrollCharPanel = ScrollRoot.GetComponent<UIPanel>();
            }

            Vector3 loc = this.CharScrollRootLocation;
            float offset = this.scrollCharPanel.clipOffset.y;
            loc.y += offset;
            this.scrollCharPanel.clipOffset -= Vector2.up * offset;
            this.CharScrollRootLocation = loc;
        }

        /// <summary>
        /// Sends every bound row back to the pool, hiding rows and cells, so the next binding
        /// starts from an empty grid.
        /// </summary>
        protected void ClearCharScrollObject()
        {
            for (int i = 0; i < CharEnableObject.Count; ++i)
            {
                CharEnableObject[i].root.SetActive(false);

                for (int j = 0; j < CharEnableObject[i].CharObjects.Length; ++j)
                {
                    CharEnableObject[i].CharObjects[j].root.SetActive(false);
                }

                CharDisableObject.Add(CharEnableObject[i]);
            }

            CharEnableObject.Clear();
        }

        /// <summary>
        /// One pooled grid line: its root object, its cells and the line it is bound to.
        /// </summary>
        public class MyPawnObjectGroup
        {
            public GameObject root;
            public MyPawnObject[] CharObjects;
            /// <summary>
            /// Meaningful only while the group is in CharEnableObject; pooled groups keep their
            /// last value.
            /// </summary>
            public int line;

            /// <summary>
            /// Reads give zero and writes are dropped when there is no root.
            /// </summary>
            public Vector3 Location
            {
                get { return (this.root == null) ? Vector3.zero : this.root.transform.localPosition; }
                set
                {
                    if (this.root == null)
                        return;
                    this.root.transform.localPosition = value;
                }
            }
        }



        /// <summary>
        /// Cell with two extra markers: Squad shows when the character has a nonzero EquipSlotIdx,
        /// Select when it is the selected character.
        /// </summary>
        public class MyPawnObject : HHGameHUDHelper.CharacterObject
        {
            public GameObject Squad;
            public GameObject Select;
        }


        /// <summary>
        /// Clipped panel object; its first child is the row container whose children are the pooled
        /// rows.
        /// </summary>
        public Transform ScrollRoot = null;

        public UITexture SelectPawn_Protrait;
        public Transform SelectPawn_GradeRoot;
        public UILabel SelectPawn_Name;
        public UILabel SelectPawn_Class;
        public UILabel SelectPawn_Level;
        public UILabel SelectPawn_HP;
        public UILabel SelectPawn_ATK;
        public UILabel SelectPawn_PDEF;
        public UILabel SelectPawn_MDEF;

        /// <summary>
        /// Finds the selected character in OwnedCharInfos by linear search and fills the detail
        /// panel; when none matches, it shows portrait and grade 0 and blanks every label.
        /// </summary>
        private void SetSelectPawnInfo()
        {
            ClientExpeditionInfo sInfo = null;
            for (int i = 0, count = OwnedCharInfos.Count; i < count; ++i)
            {
                if (OwnedCharInfos[i].OwnedCharInfoIdx == this.SelectPawnIdx)
                {
                    sInfo = OwnedCharInfos[i];
                    break;
                }
            }

            if (null == sInfo)
            {
                NxSingleton<HHGameHUDHelper>.instance.SetPortrait(0, ref this.SelectPawn_Protrait);
                HHGameHUDHelper.SetGradeIcon(this.SelectPawn_GradeRoot, 0, 0);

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
                NxSingleton<HHGameHUDHelper>.instance.SetPortrait(sInfo.CID, ref this.SelectPawn_Protrait);
                // The grade icon is drawn one depth above the portrait so it appears on top.
                HHGameHUDHelper.SetGradeIcon(this.SelectPawn_GradeRoot, sInfo.Grade, this.SelectPawn_Protrait.depth + 1);

                SelectPawn_Name.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(sInfo.CID);
                // The class label key is "CLASS_" followed by the enum member name.
                SelectPawn_Class.text = ArchetypeDataMgr.GetLocalizedText(string.Format("CLASS_{0}", (CharacterClass)sInfo.Class)).TextValue;
                SelectPawn_Level.text = string.Format("Lv.{0}", sInfo.Level);
                // The "#,###" format groups thousands, e.g. 12345 becomes 12,345 with a comma
                // separator, and a value of 0 renders as an empty string.
                SelectPawn_HP.text = sInfo.HP.ToString("#,###");
                SelectPawn_ATK.text = sInfo.ATK.ToString("#,###");
                SelectPawn_PDEF.text = sInfo.PDEF.ToString("#,###");
                SelectPawn_MDEF.text = sInfo.MDEF.ToString("#,###");
            }
        }
    }
}
