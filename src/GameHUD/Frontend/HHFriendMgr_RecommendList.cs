/*
 * Shows a fixed set of recommended friend rows filled from NetworkPlayer.RecommendFriendData and
 * lets the player send an invite from each row. Init turns each child of the recommend panel's
 * first child into a row. ActiveList picks at most one entry per row, either in order or at
 * random, and fills the rows. The row name carries the user index, which onClickedInvite parses
 * and stores in InviteFriendInfoIdx so RequestInviteSuccess can disable that row's button.
 * isEnable only tracks a flag and never changes the GameObject's active state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Social.Facebook;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;

using FrontendMsgBoxButtonPress = System.Single;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHFriendMgr_RecommendList : HHFrontendBase
    {
        protected bool                          _isEnable;

        //! follow accept friend
        long InviteFriendInfoIdx;

        /// <summary>
        /// One entry per row template; the count is fixed once Init has run.
        /// </summary>
        private List<HHFriendManagementScene.FollowFriendObject> FriendObjects = 
            new List<HHFriendManagementScene.FollowFriendObject>();

        #region property
        public bool isEnable { 
            get { return _isEnable; }
            set
            {
                if( !isInitialized)
                    return;

                if( _isEnable == value)
                    return;

                if( value)
                    ActiveList();
                else
                    Clear();

                _isEnable = value;
            }
        }
        public bool isInitialized { get; protected set; }

        public HHFriendManagementScene FriendMgr { get; set; }
        #endregion

        #region unity
        // Use this for initialization
        void Start()
        {
            // Init is public and may already have run, so Start initializes only once.
            if (this.isInitialized)
                return;

            Init();
        }
        #endregion

        #region initialize
        public void Init()
        {
            var panels = GetComponentsInChildren<UIPanel>();
            foreach( var panel in panels) {
                if( panel.name.Contains("RecommendFriendsList")) {
                    InitFriendObject( panel.transform.GetChild(0));
                }
            }

            if( FriendMgr == null)
                this.FriendMgr = HudCtrl.GetComponentInChildren<HHFriendManagementScene>();

            this.isInitialized = true;
            // _isEnable is still false, so this assignment returns early and the rows stay hidden
            // as InitFriendObject left them.
            this.isEnable = false;
        }
        
        protected void InitFriendObject( Transform root)
        {
            var count = root.childCount;
            
            for( var i = 0; i < count; ++i) {
                var friendObject    = new HHFriendManagementScene.FollowFriendObject();
                friendObject.root   = root.GetChild(i).gameObject;
                // -1 marks a row with no data bound yet.
                friendObject.index  = -1;

                var buttons         = friendObject.root.GetComponentsInChildren<UIButton>();
                for( var j = 0; j < buttons.Length; ++j) {
                    if( buttons[j].name.Contains("Invite")) {
                        // Bound by method name, so renaming onClickedInvite unbinds the button.
                        HHExtension.AddDelegate( buttons[j].onClick, this, "onClickedInvite", friendObject.root.transform, typeof(System.String), "name");
                        friendObject.invite_accept = buttons[j];
                    }
                }
                
                friendObject.portrait = friendObject.root.GetComponentInChildren<UITexture>();
                if( null != friendObject.portrait)
                    friendObject.portrait.enabled = false;
                
                var labels = friendObject.root.GetComponentsInChildren<UILabel>();
                foreach( var label in labels) {
                    if( label.name.Contains("Description")) {
                        label.text = string.Empty;
                        friendObject.nameLabel = label;
                    }
                }

                var sprites = friendObject.root.GetComponentsInChildren<UISprite>();
                foreach( var sprite in sprites) {
                    if( sprite.name.Contains("Grade")) {
                        var grade = 0;
                        // The last character of the sprite name picks the slot, so Grade2 fills
                        // grades[2].
                        if( int.TryParse( sprite.name.Substring(sprite.name.Length-1, 1), out grade)) {
                            friendObject.grades[grade] = sprite.gameObject;
                            friendObject.grades[grade].SetActive(false);
                        }
                    }
                }

                friendObject.root.SetActive(false);
                FriendObjects.Add(friendObject);
            }
        }

        /// <summary>
        /// Hides every row, then fills rows in order from the picked list. Rows beyond its length
        /// stay hidden, so 5 rows and 3 entries show rows 0 to 2.
        /// </summary>
        protected void SetFriendObjects()
        {
            var FriendShipDatas = GetRandomRecommendFriends();
            var j = 0;

            foreach( var friend in FriendObjects) {
                friend.root.SetActive(false);
                if( FriendShipDatas.Count <= j)
                    continue;

                SetFriendObject( friend, FriendShipDatas[j]);
                friend.root.SetActive(true);
                
                ++j;
            }
        }

        protected void SetFriendObject( HHFriendManagementScene.FollowFriendObject FriendObj, FriendshipInfoData FriendshipInfoData)
        {
            // The name ends in an underscore and the user index. This is the format
            // onClickedInvite parses and RequestInviteSuccess searches for.
            FriendObj.name       = string.Format("RecommendFriend_{0}", FriendshipInfoData.UserInfoIdx);
            FriendObj.nameLabel.text = string.Format("{0}\n{1}", FriendshipInfoData.NickName,
                NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(FriendshipInfoData.CID));

            FriendObj.portrait.enabled = true;
            // The portrait's first child is hidden while a portrait is shown; Clear shows it
            // again.
            FriendObj.portrait.transform.GetChild(0).gameObject.SetActive(false);
            NxSingleton<HHGameHUDHelper>.instance.SetPortrait(
                FriendshipInfoData.CID, ref FriendObj.portrait);
        }

        protected List<FriendshipInfoData> GetRandomRecommendFriends()
        {
            var ret = new List<FriendshipInfoData>();
            // With fewer than 1.5 entries per row it takes Paging(1, FriendObjects.Count) in
            // order; otherwise it draws distinct random indices. With 4 rows, 5 entries are paged
            // and 6 or more are drawn. The margin guarantees at least as many entries as rows, so
            // the redraw loop below always finds an unused index.
            if (FriendObjects.Count * 1.5 > NetworkPlayer.RecommendFriendData.Count)
            {
                var FriendShipDatas = NetworkPlayer.RecommendFriendData.Paging(1, FriendObjects.Count);
                foreach( var data in FriendShipDatas)
                    ret.Add(data);

                return ret;
            }

            var randomCheck = new List<int>();
            for (var i = 0; i < FriendObjects.Count; ++i)
            {
                var idx = 0;

                var duplication = true;
                while (duplication)
                {
                    idx = UnityEngine.Random.Range(0, NetworkPlayer.RecommendFriendData.Count);
                    duplication = randomCheck.Contains(idx);
                }
                randomCheck.Add(idx);
            }

            foreach( var randomIDX in randomCheck)
                ret.Add(NetworkPlayer.RecommendFriendData[randomIDX]);

            return ret;
        }
        #endregion

        #region method
        /// <summary>
        /// Undoes SetFriendObject on every row: the row and its portrait are hidden, the portrait's
        /// child is shown again and the invite button is re-enabled.
        /// </summary>
        protected void Clear()
        {
            foreach (var friend in FriendObjects)
            {
                friend.root.SetActive(false);
                friend.portrait.enabled = false;
                friend.invite_accept.isEnabled = true;
                friend.portrait.transform.GetChild(0).gameObject.SetActive(true);
            }
        }

        protected void ActiveList()
        {
            if (NetworkPlayer.RecommendFriendData == null || NetworkPlayer.RecommendFriendData.Count == 0)
                return;

            SetFriendObjects();
        }

        public void onClickedInvite(string name)
        {
            // Parses the text after the first underscore, so RecommendFriend_12345 gives 12345.
            // The value stays in the field for RequestInviteSuccess, and a name that does not
            // parse sends no request.
            var findIndex = name.IndexOf("_") + 1;
            if( long.TryParse( name.Substring(findIndex, name.Length - findIndex), out this.InviteFriendInfoIdx)) {
                
                FriendMgr.ReqInviteFriend( this.InviteFriendInfoIdx, 
                    new EventDelegate(this, "RequestInviteSuccess"), null);
            }
        }

        public void RequestListSuccess()
        {
            ActiveList();
        }

        public void RequestInviteSuccess()
        {
            // Disables the invite button on the first row whose name contains the invited index,
            // so that row cannot invite again until Clear re-enables it.
            foreach( var item in FriendObjects) {
                if( item.name.Contains( this.InviteFriendInfoIdx.ToString())) {
                    item.invite_accept.isEnabled = false;
                    break;
                }
            }
        }
        #endregion
    }
}
