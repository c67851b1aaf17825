/*
 * Shows the player's platform app friends from NetworkPlayer.PlatformAppFriendsinfo in an NGUI
 * scroll list that reuses a fixed pool of row objects. Init turns each child of the scroll panel's
 * first child into a hidden row in DisableObject. SetScrollObject moves a pooled row into
 * EnableObject, fills it for one data index and places it index times ScrollItemGap below the
 * root. Every frame UpdateScrollItemCheck sends rows that left the visible window back to the pool
 * and fills the indices that entered it. Turning isEnable on either rebuilds the list or, when no
 * data is loaded yet, requests it from the social platform and the game server, whose success
 * callback rebuilds it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Telnolor.Helper;
using Telnolor.Social.Facebook;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;

using FrontendMsgBoxButtonPress = System.Single;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHFriendMgr_PlatformAppFriends : HHFrontendBase
    {
        /// <summary>
        /// Set once a list request has finished, or was skipped because there is no external ID.
        /// After that ActiveList stops requesting, so an empty result cannot loop.
        /// </summary>
        protected bool                                          isRequestFriendList;

        //! scroll
        private float                                           ScrollItemGap;
        /// <summary>
        /// Visible height of the scroll panel, read in Init. Together with ScrollItemGap it decides
        /// which indices fall inside the window.
        /// </summary>
        private float                                           ScrollSizeHeight;
        /// <summary>
        /// Rows currently shown, each tied to a data index through its index field. The list keeps
        /// insertion order, not index order.
        /// </summary>
        protected List<HHFriendManagementScene.GameFriendObject>   EnableObject = new List<HHFriendManagementScene.GameFriendObject>();

        /// <summary>
        /// Pool of hidden rows waiting for reuse. Its size caps how many rows can be on screen,
        /// because SetScrollObject gives up when the pool is empty.
        /// </summary>
        protected List<HHFriendManagementScene.GameFriendObject>   DisableObject = new List<HHFriendManagementScene.GameFriendObject>();

        private Transform _ScrollRoot                               = null;

        #region property
        /// <summary>
        /// Mirrors whether the GameObject is active. Setting it rebuilds or clears the rows before
        /// the object is shown or hidden.
        /// </summary>
        public bool isEnable {
            get { return this.gameObject.activeSelf; }
            set
            {
                // Changes are ignored until Init has built the rows.
                if (!isInitialized)
                    return;

                if( isEnable == value)
                    return;

                if (value)
                    ActiveList();
                else
                    Clear();

                this.gameObject.SetActive(value);
            }
        }

        public bool isInitialized { get; protected set; }

        public HHFriendManagementScene FriendMgr                     { get; set; }
        #endregion

        #region unity
        // Use this for initialization
        void Start ()
        {
            Init();

            // Start only runs on an active object, so isEnable reads true here. Setting it to
            // false clears the rows and deactivates the list until it is opened.
            isInitialized = true;
            isEnable = false;
        }
	
        // Update is called once per frame
        void Update ()
        {
            // Scrolling moves ScrollRoot without any callback here, so the window is rechecked
            // every frame while the object is active.
            UpdateScrollItemCheck();
        }
        #endregion

        #region initialize
        protected void Init()
        {
            // Falls back to searching the HUD for the friend management scene when nothing
            // assigned it.
            if( FriendMgr == null)
                this.FriendMgr = HudCtrl.GetComponentInChildren<HHFriendManagementScene>();

            var panels = GetComponentsInChildren<UIPanel>();
            foreach( var panel in panels) {
                // A panel whose name contains ScrollList becomes the scroll root, and its first
                // child holds the row templates.
                if( panel.name.Contains("ScrollList")) {
                    ScrollRoot              = panel.transform;
                    ScrollSizeHeight        = panel.GetViewSize().y;
                    
                    InitItem( panel.transform.GetChild(0));
                }
            }
        }

        /// <summary>
        /// Turns each child of root into a pooled row. It caches the send buttons, labels, portrait
        /// and grade sprites, clears their contents, hides the row and adds it to DisableObject.
        /// </summary>
        protected void InitItem( Transform root)
        {
            var ItemCount = root.childCount;
            for( var i = 0; i < ItemCount; ++i) {
                var item                    = root.GetChild(i).gameObject;
                var friendObject            = new HHFriendManagementScene.GameFriendObject();
                friendObject.root           = item;

                var buttons = item.GetComponentsInChildren<UIButton>();
                foreach( var button in buttons) {
                    if( button.name.Contains("SendPlayTicket")) {
                        friendObject.sendPlayTicket = button;

                        // Handlers are bound by method name, so renaming onClicked_SendPlayTicket
                        // or onClicked_SendCrystal silently unbinds the button. The button's
                        // parent transform and "name" are passed along with the name.
                        HHExtension.AddDelegate( button.onClick, this, "onClicked_SendPlayTicket", button.transform.parent, typeof(System.String), "name");
                    }
                    else if (button.name.Contains("SendCrystal")) {
                        friendObject.sendCrystal = button;
          
                        HHExtension.AddDelegate(button.onClick, this, "onClicked_SendCrystal", button.transform.parent, typeof(System.String), "name");
                    }
                }

                var labels = item.GetComponentsInChildren<UILabel>();
                foreach( var label in labels) {
                    if( label.name.Contains("Name")) {
                        label.text = string.Empty;
                        friendObject.nameLabel = label;
                    }
                    else if( label.name.Contains("Level")) {
                        label.text = string.Empty;
                        friendObject.levelLabel = label;
                    }
                    else if( label.name.Contains("LastTime")) {
                        label.text = string.Empty;
                        friendObject.playTimeLabel = label;
                    }
                }

                friendObject.portrait       = item.GetComponentInChildren<UITexture>();
                if( null != friendObject.portrait)
                    friendObject.portrait.enabled = false;
                        
                var sprites = item.GetComponentsInChildren<UISprite>();
                foreach( var sprite in sprites) {
                    if( sprite.name.Contains("Grade")) {
                        var grade = 0;
                        // The grade slot comes from the last character of the sprite name, so
                        // Grade3 fills grades[3]. A name ending in a non-digit is skipped.
                        if( int.TryParse( sprite.name.Substring(sprite.name.Length - 1, 1), out grade)) {
                            friendObject.grades[grade] = sprite.gameObject;
                            friendObject.grades[grade].SetActive(false);
                        }
                    }
                }

                item.SetActive(false);
                friendObject.root.SetActive(false);
                this.DisableObject.Add(friendObject);

                // The row pitch is the first row's BoxCollider height plus 5; a collider 100 high
                // gives a gap of 105. Every row is placed with this one value.
                if( ScrollItemGap == 0f)
                    ScrollItemGap = friendObject.root.GetComponent<BoxCollider>().size.y + 5f;
            }
        }
        #endregion

        #region scroll
        /// <summary>
        /// When Init has not set a root, the getter lazily uses a panel whose name contains List.
        /// With several matches the last one wins, because the loop does not stop.
        /// </summary>
        private Transform ScrollRoot
        {
            get
            {
                if (this._ScrollRoot == null)
                {
                    var panels = GetComponentsInChildren<UIPanel>();
                    foreach (var panel in panels)
                    {
                        if (panel.name.Contains("List"))
                        {
                            ScrollRoot = panel.transform;
                        }
                    }
                }
                return this._ScrollRoot;
            }
            set { this._ScrollRoot = value; }
        }

        private Vector3 ScrollRootLocation
        {
            get { return ScrollRoot.localPosition; }
            set { ScrollRoot.localPosition = value; }
        }

        private float ScrollRectTop
        {
            // Top of the window in row-distance units: the root's y less half a row, so a row that
            // is half scrolled out still counts as visible.
            get { return ScrollRootLocation.y - (ScrollItemGap * 0.5f); }
        }

        private float ScrollRectBottom
        {
            // Bottom is one view height plus one row below the top. With root y 0, gap 105 and
            // height 400, the window runs from -52.5 to 452.5.
            get { return ScrollRectTop + ScrollSizeHeight + ScrollItemGap; }
        }

        /// <summary>
        /// Binds one data index to a pooled row. Nothing changes if the index is past the data, is
        /// already shown, or no pooled row is left.
        /// </summary>
        protected void SetScrollObject( int index)
        {
            if( NetworkPlayer.PlatformAppFriendsinfo == null || NetworkPlayer.PlatformAppFriendsinfo.Count <= index)
                return;

            foreach( var obj in EnableObject) {
                if( obj.index == index)
                    return;
            }

            var item = DisableObject.FirstOrDefaultExt();
            if(item == null)
                return;

            DisableObject.Remove(item);
            EnableObject.Add(item);

            var PlatformInfo = NetworkPlayer.PlatformAppFriendsinfo[index];
            if( null != item.nameLabel)
                item.nameLabel.text = string.Format("{0}", PlatformInfo.friend_nickname);
            
            item.index    = index;
            // Rows go downward from the root, so index 3 with gap 105 sits at y -315. The window
            // check compares the absolute value of this y.
            item.Location = Vector3.down * (index * ScrollItemGap);

            if( null != item.levelLabel)
                item.levelLabel.text = string.Format("Lv.{0}", 10);

            if (item.playTimeLabel)
				item.playTimeLabel.text = string.Empty;
            
            // The friend_nickname text set above is replaced in both branches. With platform data
            // the label shows the platform name plus the game nickname in brackets, and the
            // portrait loads from the platform ID; without it only the nickname is shown.
            var info = FBHelper.GetAppFriendInfo(index);
            if( info != null) {
                if( null != item.nameLabel)
                    item.nameLabel.text = string.Format("{0}({1})", info.name, PlatformInfo.nickname);
 
                FBHelper.SetProfileImg( item.portrait, info.id);
            }
            else {
                if( null != item.nameLabel)
                    item.nameLabel.text = PlatformInfo.nickname;
                
                if (item.playTimeLabel)
                    item.playTimeLabel.text = string.Empty;
            }
            item.root.SetActive(true);
        }

        /// <summary>
        /// Rows whose distance lies outside the window go back to the pool. The smallest and
        /// largest visible indices are tracked so the refill loop can skip the range already on
        /// screen.
        /// </summary>
        protected void UpdateScrollItemCheck()
        {
            var min = ScrollRectTop;
            var max = ScrollRectBottom;

            var top = float.MaxValue;
            var bottom = float.MinValue;

            var topIndex = 0;
            var bottomIndex = 0;

            for( var i = 0; i < EnableObject.Count; ++i) {
                var dis = Mathf.Abs(EnableObject[i].Location.y);

                if( min < dis && dis < max) {
                    if( top > dis) {
                        top      = dis;
                        topIndex = EnableObject[i].index;
                    }
                    if( bottom < dis) {
                        bottom      = dis;
                        bottomIndex = EnableObject[i].index;
                    }
                }
                else {
                    DisableScrollObject(i);
                    // DisableScrollObject removes slot i and shifts the next row into it, so i
                    // steps back to avoid skipping that row.
                    --i;
                }
            }

            if( min < top || bottom > max) {
                // Dividing the window edges by the gap gives the index range to fill. For -52.5 to
                // 452.5 with gap 105 that is 0 through 4. SetScrollObject also rejects indices
                // already shown or past the data.
                var start   = Mathf.Max(0, (int)(min / ScrollItemGap)); 
                var end     = (int)(max / ScrollItemGap);

                for( var i = start; i <= end; ++i) {
                    if( topIndex <= i && i <= bottomIndex)
                        continue;

                    SetScrollObject(i);
                }
            }
        }

        /// <summary>
        /// Rebuilds from scratch: all rows return to the pool, the list scrolls back to the top,
        /// the content widget is sized for the data, and the first window is filled.
        /// </summary>
        protected void ResetScrollItem()
        {
            ClearScrollObject();
            ResetScrollPosition();

            var widget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
            if( widget != null)
                widget.height = (int)(ScrollItemGap * (NetworkPlayer.PlatformAppFriendsinfo.Count - 1));

            if( widget.height < ScrollSizeHeight)
                widget.height = (int)(ScrollSizeHeight - (ScrollItemGap * 0.5f));
            
            var min   = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
            var max   = (int)(ScrollRectBottom / ScrollItemGap);

            for( var i = min; i <= max; ++i) {
                SetScrollObject(i);
            }
        }

        /// <summary>
        /// index points into EnableObject, not into the data. The row is renamed after its instance
        /// ID, hidden and returned to the pool.
        /// </summary>
        protected void DisableScrollObject( int index)
        {
            EnableObject[index].root.name = string.Format("FriendItem_{0}", EnableObject[index].root.GetInstanceID());
            EnableObject[index].root.SetActive(false);

            DisableObject.Add(EnableObject[index]);
            EnableObject.RemoveAt(index);
        }

        /// <summary>
        /// Resets the drag, then moves the clip offset's y into the root's local y and zeroes the
        /// offset. An offset of -200 with root y 200 ends as offset 0 and root y 0, so the window
        /// math can use the root position alone.
        /// </summary>
        protected void ResetScrollPosition()
        {
            var scroll = GetComponentInChildren<UIScrollView>();
            if (scroll != null)
                scroll.SetDragAmount(0f, 0f, false);

            var panel = ScrollRoot.GetComponent<UIPanel>();
            var location = ScrollRootLocation;
            var offsetY = panel.clipOffset.y;
            location.y += offsetY;
            panel.clipOffset -= Vector2.up * offsetY;

            ScrollRootLocation = location;
        }

        /// <summary>
        /// The loop returns every shown row to the pool, and the list is emptied afterward because
        /// it cannot change during the foreach.
        /// </summary>
        protected void ClearScrollObject()
        {
            foreach (var friend in EnableObject)
            {
                friend.name = string.Format("FriendItem_{0}", friend.root.GetInstanceID());
                friend.root.SetActive(false);

                this.DisableObject.Add(friend);
            }
            EnableObject.Clear();
        }
        #endregion

        #region method
        protected void Clear()
        {
            ClearScrollObject();
        }

        /// <summary>
        /// Rebuilds the rows when data is present. With no data it requests the list once, and the
        /// success callback comes back here.
        /// </summary>
        protected void ActiveList()
        {
            if (NetworkPlayer.PlatformAppFriendsinfo == null || NetworkPlayer.PlatformAppFriendsinfo.Count == 0)
            {
                if( !this.isRequestFriendList)
                    RequestList();
                return;
            }

            ResetScrollItem();
        }

        public void onClicked_SendPlayTicket(string name)
        {

        }

        /// <summary>
        /// Opens the mini shop by instantiating the MiniShop prefab under the friend management
        /// scene. Nothing happens when no prefab is set.
        /// </summary>
        public void onClicked_SendCrystal(string name)
        {
            if (FriendMgr.MiniShop == null)
                return;

            NGUITools.AddChild(FriendMgr.gameObject, FriendMgr.MiniShop);
        }

        /// <summary>
        /// With an external ID it first fetches the platform friend list through the Graph API when
        /// a profile exists but no list is cached, and otherwise asks the game server directly.
        /// Without an external ID it marks the request done and calls ActiveList, which then does
        /// not request again.
        /// </summary>
        protected void RequestList()
        {
            if ( !string.IsNullOrEmpty(HHPlayerSetting.instance.ExternalID)) {
                if (NetworkPlayer.FBProfileInfo != null &&
                    FBHelper.AppFriendLists == null)
                {
                    FB.API("/me/friends", Facebook.HttpMethod.GET, FBAppFriendsCallback);
                    return;
                }

                FriendMgr.ReqPlatformFriends(
                    new EventDelegate(this, "RequestListSuccess"), null);
                return;
            }

            this.isRequestFriendList = true;
            ActiveList();
        }

        /// <summary>
        /// On error it shows a message box. Otherwise it caches the deserialized list in FBHelper
        /// and continues with the same server request RequestList makes when the list is already
        /// cached.
        /// </summary>
        void FBAppFriendsCallback(FBResult result)
        {
            if (result.Error != null)
                FailedFBAppFriends();
            else {
                FBHelper.AppFriendLists = JsonConvert.DeserializeObject<FriendLists>(result.Text);
                FriendMgr.ReqPlatformFriends(
                    new EventDelegate(this, "RequestListSuccess"), null);
            }
        }

        /// <summary>
        /// Server success callback, bound by name. The flag is set before ActiveList so an empty
        /// result does not trigger another request.
        /// </summary>
        public void RequestListSuccess()
        {
            this.isRequestFriendList = true;
            ActiveList();
        }

        void FailedFBAppFriends()
        {
            var messageBox = HudCtrl.NewMessageBox();
            if (messageBox != null)
            {
                messageBox.Init("FAILED_FACEBOOK_FRIEND_LISTS", 
                    (byte)HHPopupMessage.ePopupMessageType.LackOfGameDataAsset);
            }
        }
        #endregion
    }
}
