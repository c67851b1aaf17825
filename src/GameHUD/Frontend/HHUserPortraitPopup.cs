/*
 * Shows a popup where the player picks a portrait and a portrait border from two lists, and writes
 * the chosen pair into the player's user info. Start fills the portrait list and the border list,
 * builds a fixed pool of row objects from the scroll hierarchy, and lays out the rows that are
 * visible. Each frame, Update compares the scroll root's position with the last one seen, returns
 * rows that left the visible band to a free pool, and binds free rows to newly visible line
 * indices. Each cell stores the UID it shows in its GameObject name, and clicks read the UID back
 * from that name. InitScroll must run before any layout call, since it sets ChildCount and
 * ScrollItemGap, which the layout divides by.
 */
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.Helper;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHUserPortraitPopup : HHPopupBase
    {
        /// <summary>
        /// Chooses which list ActiveList returns; OnChanged_Tap changes it and then resets the
        /// scroll.
        /// </summary>
        private UserPortraitType CurType = UserPortraitType.Portrait;
        /// <summary>
        /// Owned character CIDs come first, then archetype entries of the Portrait type that the
        /// player's level qualifies for.
        /// </summary>
        private List<cgt_UserPortraitInfo> UserPortraitInfos = new List<cgt_UserPortraitInfo>();
        /// <summary>
        /// Holds qualifying archetype entries of any type other than Portrait.
        /// </summary>
        private List<cgt_UserPortraitInfo> UserPortraitBorderInfos = new List<cgt_UserPortraitInfo>();
        private List<cgt_UserPortraitInfo> ActiveList
        {
            get { return CurType == UserPortraitType.Portrait ? UserPortraitInfos : UserPortraitBorderInfos; }
        }

        public delegate void VoidDelegate();
        /// <summary>
        /// Invoked after both selections are written to the user info and before the popup destroys
        /// itself.
        /// </summary>
        public VoidDelegate OnChangedUserPortrait;

        /// <summary>
        /// A cell is marked as selected when its UID matches either field, so a UID that appears in
        /// both lists is highlighted on both tabs.
        /// </summary>
        int SelectedPortraitUID;
        int SelectedPortraitBorderUID;

        #region SCROLL_VIEW
        /// <summary>
        /// Wraps one cell of a row; the cell's GameObject name also stores the UID of the entry it
        /// shows.
        /// </summary>
        public class ItemListObject
        {
            public GameObject root;

            public UITexture Icon;

            public GameObject SelectObj;

            public string name
            {
                // Returns an empty string when no root is set, so a name read on an unbound cell
                // never throws.
                get { return root == null ? string.Empty : root.name; }
                set
                {
                    if(root != null)
                    {
                        root.name = value;
                    }
                }
            }

            public bool isSelected
            {
                get
                {
                    // The selection marker is the cell's first child; a cell without one reads as
                    // not selected, and setting it does nothing.
                    return SelectObj == null ? false : SelectObj.activeSelf;
                }
                set
                {
                    if(SelectObj != null)
                    {
                        SelectObj.SetActive(value);
                    }
                }
            }
        }

        /// <summary>
        /// One row of cells; line is the row index in ActiveList that the row is showing while it
        /// sits in EnableObject.
        /// </summary>
        public class LineObject
        {
            public GameObject root;

            public ItemListObject[] Objects;

            public int line;

            public Vector3 Location
            {
                get { return root == null ? Vector3.zero : root.transform.localPosition; }
                set
                {
                    if(root != null)
                    {
                        root.transform.localPosition = value;
                    }
                }
            }
        }

        /// <summary>
        /// Row height in panel units; InitScroll sets it, and each line index maps to a y offset of
        /// line times this value.
        /// </summary>
        float ScrollItemGap = 0f;
        float ScrollSizeHeight = 0f;
        /// <summary>
        /// Cells per row; InitScroll overwrites it for every row, so the last row's child count is
        /// the one used.
        /// </summary>
        int ChildCount = 0;

        public Transform ScrollRoot;
        Vector3 ScrollRootLocation
        {
            get { return ScrollRoot.localPosition; }
            set { ScrollRoot.localPosition = value; }
        }

        float ScrollRectTop
        {
            get { return ScrollRootLocation.y - (ScrollItemGap * 0.5F); }
        }

        float ScrollRectBottom
        {
            get { return ScrollRectTop + ScrollSizeHeight + (ScrollItemGap * 0.5F); }
        }

        /// <summary>
        /// Expects ScrollRoot's first child to hold one child per row and each row to hold its
        /// cells. Each row starts in the free pool with its cells hidden, each cell's icon is the
        /// UITexture on the cell itself, and its selection marker is its first child.
        /// </summary>
        protected void InitScroll()
        {
            UIPanel panel = ScrollRoot.GetComponent<UIPanel>();

            if(panel != null)
            {
                ScrollSizeHeight = panel.GetViewSize().y;
            }

            Transform dumy = ScrollRoot.GetChild(0);

            for(int i = 0, max = dumy.childCount; i < max; ++i)
            {
                Transform child = dumy.GetChild(i);

                LineObject line = new LineObject();

                line.root = child.gameObject;

                ChildCount = child.childCount;

                line.Objects = new ItemListObject[ChildCount];

                for(int j = 0; j < ChildCount; ++j)
                {
                    Transform itemChild = child.GetChild(j);

                    ItemListObject obj = new ItemListObject();
                    obj.root = itemChild.gameObject;
                    obj.Icon = obj.root.GetComponent<UITexture>();
                    obj.SelectObj = itemChild.childCount != 0 ? itemChild.GetChild(0).gameObject : null;

                    obj.root.SetActive(false);

                    line.Objects[j] = obj;
                }

                DisableObject.Add(line);

                // Reads the height of the container's UIWidget once, at the first row. This
                // happens before RefreshScroll or ResetScrollItem resize that same widget.
                if(ScrollItemGap == 0.0F)
                {
                    ScrollItemGap = line.root.transform.parent.GetComponent<UIWidget>().height;
                }
            }
        }

        /// <summary>
        /// Updates only the selection markers of visible cells, taking each UID from the cell name
        /// and leaving icons as they are. It runs after a click.
        /// </summary>
        private void SetScrollObject()
        {
            for(int rowIndex = 0; rowIndex < EnableObject.Count; ++rowIndex)
            {
                LineObject line = EnableObject[rowIndex];

                for(int cellIndex = 0; cellIndex < line.Objects.Length; cellIndex++)
                {
                    ItemListObject obj = line.Objects[cellIndex];

                    if(obj.root.activeSelf)
                    {
                        int shownUID = obj.name.ToIntegerEx();

                        if(SelectedPortraitUID == shownUID || SelectedPortraitBorderUID == shownUID)
                        {
                            obj.isSelected = true;
                        }
                        else
                        {
                            obj.isSelected = false;
                        }
                    }
                }
            }
        }

        protected void SetScrollObject(int line)
        {
            int firstItemIndex = line * ChildCount;

            if(ActiveList.Count <= firstItemIndex)
            {
                return;
            }

            foreach(LineObject enableObj in EnableObject)
            {
                if(enableObj.line == line)
                {
                    return;
                }
            }

            LineObject obj = DisableObject.FirstOrDefaultExt();

            if(obj == null)
            {
                return;
            }

            obj.line = line;
            obj.root.SetActive(true);
            DisableObject.Remove(obj);
            EnableObject.Add(obj);

            // Rows hang downward from the container origin, one gap apart.
            obj.Location = Vector3.down * (line * ScrollItemGap);

            for(int j = 0; j < obj.Objects.Length; j++)
            {
                ItemListObject sobj = obj.Objects[j];

                int index = firstItemIndex + j;
                if(ActiveList.Count > index)
                {
                    sobj.root.SetActive(true);

                    // Portrait-type entries load their icon by UID. Other entries load by
                    // ThumbImg, or by the UID as text when ThumbImg is empty.
                    if(ActiveList[index].UserPortraitType == (int)UserPortraitType.Portrait)
                    {
                        NxSingleton<HHGameHUDHelper>.instance.SetPortrait(ActiveList[index].UID, ref sobj.Icon);
                    }
                    else
                    {
                        NxSingleton<HHGameHUDHelper>.instance.SetUserPortrait(string.IsNullOrEmpty(ActiveList[index].ThumbImg) ? ActiveList[index].UID.ToString() : ActiveList[index].ThumbImg, ref sobj.Icon);
                    }

                    if(SelectedPortraitUID == ActiveList[index].UID || SelectedPortraitBorderUID == ActiveList[index].UID)
                    {
                        sobj.isSelected = true;
                    }
                    else
                    {
                        sobj.isSelected = false;
                    }

                    // Writing the UID into the name lets OnClicked_Item and SetScrollObject() find
                    // out what the cell shows.
                    sobj.name = string.Format("{0}", ActiveList[index].UID);
                }
                else
                {
                    sobj.root.SetActive(false);
                }                
            }
        }

        /// <summary>
        /// Caches the last top edge, so that UpdateScroll returns at once on frames where nothing
        /// moved.
        /// </summary>
        float OldScrollRectTop;

        protected void UpdateScroll()
        {
            float newTop = ScrollRectTop;

            if(OldScrollRectTop == newTop)
            {
                return;
            }

            OldScrollRectTop = newTop;

            // Clamps at zero so that overscroll past the top never asks for a negative line.
            int NewMinLine = Mathf.Max(0, (int)(newTop / ScrollItemGap));
            int NewMaxLine = (int)(ScrollRectBottom / ScrollItemGap);

            int enableMin = int.MaxValue;
            int enableMax = int.MinValue;

            if(EnableObject.Count == 0)
            {
                for(int line = NewMinLine; line <= NewMaxLine; ++line)
                {
                    SetScrollObject(line);
                }
            }
            else
            {
                for(int i = 0; i < EnableObject.Count; ++i)
                {
                    int line = EnableObject[i].line;

                    if(NewMinLine > line || line > NewMaxLine)
                    {
                        DisableScrollObject(i);
                        // DisableScrollObject removed the entry at i, which moved the next row
                        // into that slot, so the same index is checked again.
                        --i;
                    }
                    else
                    {
                        if(enableMin > line)
                        {
                            enableMin = line;
                        }

                        if(enableMax < line)
                        {
                            enableMax = line;
                        }
                    }
                }

                // When every row was disabled, enableMin stays at int.MaxValue and this test
                // passes. Lines already shown are skipped inside SetScrollObject, so only the
                // missing lines get bound.
                if(NewMinLine != enableMin || enableMax != NewMaxLine)
                {
                    for(int line = NewMinLine; line <= NewMaxLine; ++line)
                    {
                        SetScrollObject(line);
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds every row for the current list while keeping the scroll position where it is.
        /// </summary>
        protected void RefreshScroll()
        {
            ClearScrollObject();

            // Rounds the line count up. For example, 10 entries at 4 per row give 3 lines, and
            // with a gap of 100 the height becomes 100 × 2 + 50 = 250.
            int TotalLineCount = ActiveList.Count / ChildCount + (ActiveList.Count % ChildCount == 0 ? 0 : 1);

            UIWidget scrollWidget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();

            if(scrollWidget != null)
            {
                scrollWidget.height = (int)(ScrollItemGap * (TotalLineCount - 1) + (ScrollItemGap * 0.5F));
            }

            // A list shorter than the view is stretched to the view height minus half a gap.
            if(scrollWidget.height < ScrollSizeHeight)
            {
                scrollWidget.height = (int)(ScrollSizeHeight - (ScrollItemGap * 0.5F));
            }

            // Storing the new top here means the next UpdateScroll sees no movement and leaves the
            // fresh layout alone.
            OldScrollRectTop = ScrollRectTop;

            int NewMinLine = Mathf.Max(0, (int)(OldScrollRectTop / ScrollItemGap));
            int NewMaxLine = (int)(ScrollRectBottom / ScrollItemGap);

            for(int line = NewMinLine; line <= NewMaxLine; ++line)
            {
                SetScrollObject(line);
            }
        }

        /// <summary>
        /// Returns to the top and lays out the active list again; Start and each tab switch use
        /// this.
        /// </summary>
        protected void ResetScrollItem()
        {
            ClearScrollObject();
            ResetScrollPosition();

            int TotalLineCount = ActiveList.Count / ChildCount + (ActiveList.Count % ChildCount == 0 ? 0 : 1);

            UIWidget scrollWidget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();

            if(scrollWidget != null)
            {
                scrollWidget.height = (int)(ScrollItemGap * (TotalLineCount - 1) + (ScrollItemGap * 0.5F));
            }

            if(scrollWidget.height < ScrollSizeHeight)
            {
                scrollWidget.height = (int)(ScrollSizeHeight - (ScrollItemGap * 0.5F));
            }

            int NewMinLine = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
            int NewMaxLine = (int)(ScrollRectBottom / ScrollItemGap);

            for(int line = NewMinLine; line <= NewMaxLine; ++line)
            {
                SetScrollObject(line);
            }
        }

        /// <summary>
        /// Each row built by InitScroll is in exactly one of these lists: either bound to a line,
        /// or free for reuse.
        /// </summary>
        private List<LineObject> EnableObject = new List<LineObject>();
        private List<LineObject> DisableObject = new List<LineObject>();

        protected void DisableScrollObject(int index)
        {
            EnableObject[index].root.SetActive(false);

            foreach(ItemListObject obj in EnableObject[index].Objects)
            {
                obj.root.SetActive(false);
            }

            DisableObject.Add(EnableObject[index]);
            EnableObject.RemoveAt(index);
        }

        /// <summary>
        /// Sets the drag amount to zero. It then moves the panel's vertical clip offset into the
        /// root's local y, which leaves the clip offset at zero. For example, a y of -50 with a
        /// clip offset of 50 becomes a y of 0 with a clip offset of 0.
        /// </summary>
        protected void ResetScrollPosition()
        {
            UIScrollView scrollView = GetComponentInChildren<UIScrollView>();

            if(scrollView != null)
            {
                scrollView.SetDragAmount(0f, 0f, false);
            }

            UIPanel panel = ScrollRoot.GetComponent<UIPanel>();

            Vector3 offset = ScrollRootLocation;
            float delta = panel.clipOffset.y;
            offset.y += delta;
            panel.clipOffset -= Vector2.up * delta;

            ScrollRootLocation = offset;
        }

        /// <summary>
        /// Hides every bound row and its cells and returns all of them to the free pool.
        /// </summary>
        protected void ClearScrollObject()
        {
            foreach(LineObject obj in EnableObject)
            {
                obj.root.SetActive(false);

                foreach(ItemListObject item in obj.Objects)
                {
                    item.root.SetActive(false);
                }

                DisableObject.Add(obj);
            }

            EnableObject.Clear();
        }
        #endregion

        private void Start()
        {
            // The current selections are read before the first layout, so the first layout marks
            // them.
            SelectedPortraitUID = NetworkPlayer.UserInfo.Portrait;
            SelectedPortraitBorderUID = NetworkPlayer.UserInfo.PortraitBoard;
            
            InitUserPortraitList();
            InitScroll();
            ResetScrollItem();

            // Registers the popup with the controller's open-popup list; OnDestroy removes it
            // again.
            if((HudCtrl as HHFrontendController) != null)
            {
                (HudCtrl as HHFrontendController).OpenedPopupList.Add(gameObject, true);
            }
        }

        private void OnDestroy()
        {
            if((HudCtrl as HHFrontendController) != null)
            {
                (HudCtrl as HHFrontendController).OpenedPopupList.Closed(gameObject);
            }
        }

        // Update is called once per frame
        void Update()
        {
            UpdateScroll();
        }

        private void InitUserPortraitList()
        {
            // Level decides which archetype entries are offered. An entry with LevelQualify 10 is
            // included at level 10, while one with LevelQualify 11 is not.
            int Level = NetworkPlayer.PlayerLevel;

            // Sorts the player's shared OwnedCharacter list in place before its CIDs are copied.
            NetworkPlayer.OwnedCharacter.Sort(new CIDAscendingComparer());

            for(int i = 0, max = NetworkPlayer.OwnedCharacter.Count; i < max; ++i)
            {
                cgt_UserPortraitInfo userPortrait = new cgt_UserPortraitInfo();
                userPortrait.UID = NetworkPlayer.OwnedCharacter[i].CID;

                UserPortraitInfos.Add(userPortrait);
            }

            for(int i = 0, max = ArchetypeDataMgr.UserPortraitInfos.Count; i < max; ++i)
            {
                cgt_UserPortraitInfo UserPortrait = ArchetypeDataMgr.UserPortraitInfos[i];

                // An entry with a LevelQualify of zero is never offered, whatever the level.
                if(UserPortrait.LevelQualify == 0)
                {
                    continue;
                }

                if(UserPortrait.LevelQualify <= Level)
                {
                    if(UserPortrait.UserPortraitType == (int)UserPortraitType.Portrait)
                    {
                        UserPortraitInfos.Add(UserPortrait);
                    }
                    else
                    {
                        UserPortraitBorderInfos.Add(UserPortrait);
                    }
                }
            }
        }

        public void OnChanged_Tap(UIToggle tgl)
        {
            // Toggle groups also raise this for the toggle that turns off; only the one turning on
            // is acted on.
            if(!tgl.value)
            {
                return;
            }

            UserPortraitType newType = 0;

            // A toggle whose name contains the Portrait member's name selects the portrait list;
            // any other toggle selects the borders.
            if(tgl.name.Contains(UserPortraitType.Portrait.ToString()))
            {
                newType = UserPortraitType.Portrait;
            }
            else
            {
                newType = UserPortraitType.PortraitBorder;
            }

            if(CurType != newType)
            {
                CurType = newType;
                ResetScrollItem();
            }
        }

        public void OnClicked_Cancel()
        {
            // Closes the popup without writing the selections; OnDestroy still unregisters it.
            Destroy(gameObject);
        }

        public void OnClicked_OK()
        {
            ReqChageUserPortrait();
        }

        /// <summary>
        /// Expects a cell whose name was set to a UID and stores that UID as the selection for the
        /// current tab.
        /// </summary>
        public void OnClicked_Item(GameObject obj)
        {
            int UID = obj.name.ToIntegerEx();

            if(CurType == UserPortraitType.Portrait)
            {
                SelectedPortraitUID = UID;
            }
            else
            {
                SelectedPortraitBorderUID = UID;
            }

            SetScrollObject();
        }

        #region NET_MSG
        /// <summary>
        /// Passes an empty builder straight to the response handler, so the change is applied at
        /// once.
        /// </summary>
        private void ReqChageUserPortrait()
        {
            ResChageUserPortrait(new System.Text.StringBuilder(string.Empty));
        }

        /// <summary>
        /// Writes both selections into the user info, notifies the listener, and closes the popup.
        /// </summary>
        private void ResChageUserPortrait(System.Text.StringBuilder IncomingData)
        {
            NetworkPlayer.UserInfo.Portrait = SelectedPortraitUID;
            NetworkPlayer.UserInfo.PortraitBoard = SelectedPortraitBorderUID;

            if(OnChangedUserPortrait != null)
            {
                OnChangedUserPortrait();
            }

            Destroy(gameObject);
        }
        #endregion
    }
}
