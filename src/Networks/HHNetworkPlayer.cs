/*
 * Holds the signed-in player's client-side state in one singleton: user and currency info, owned
 * characters, crest and inventory items, per-match-type main squads and expedition lists, scenario
 * and ruin progress, friend lists and limited-shop listings. SetUserInfo fills most of it from one
 * server JSON response, and the Add, Update, Remove and Used methods then patch that state in
 * place. Clear resets it, rebuilding the same match-type keys that OnAwake creates. Match types
 * are folded by ConvertMatchType, with FREE_5v5 first mapped to COOP by the squad and expedition
 * accessors, so SCENARIO, COOP, ARENA and LADDER are the keys normally used. Squad data is also
 * copied into replication info by SetSquadPRI, and play-ticket spending goes to one handler
 * registered through AddUsePlayTicketDelegate.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.Social.Facebook;

using static CYRATIA.Unity.Client.HHProtocol;

using CYRATIA.Unity.Client;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart.Networks
{
    /// <summary>
    /// Derives from NxSingleton&lt;HHNetworkPlayer&gt;, so code elsewhere reaches this state
    /// through the shared instance; Clear also writes FrontendReturnScene through that instance.
    /// </summary>
    public class HHNetworkPlayer : NxSingleton<HHNetworkPlayer>
    {
        #region -- Value Field --
        #region - Delegate -
        /// <summary>
        /// Signature of the play-ticket handler; UsePlayTicket passes the ticket type as the first
        /// argument and a ticket count as the second, and the bool result is returned to the caller
        /// unchanged.
        /// </summary>
        public delegate bool BoolDelegateMatchTypeInt(PlayTicketType type, int index);
        public delegate void VoidDelegateVoid();

        /// <summary>
        /// Holds at most one handler; AddUsePlayTicketDelegate overwrites it rather than combining
        /// handlers, and both UsePlayTicket overloads return false while it is null.
        /// </summary>
        protected BoolDelegateMatchTypeInt UsePlayTicketDelegate;
        #endregion

        #region Squad PRI Listing

        public static HHPlayerController LocalPC = null;

        #region Summon Friend Squad
        /// <summary>
        /// Plain storage for a friend's squad member and name, read and written only through
        /// SummonFriendSquad and SummonFriendName.
        /// </summary>
        private SquadMemberInfo _SummonFriendSquad;

        private string _SummonFriendName = String.Empty;
        #endregion
        #endregion

        #region User Infomation
        /// <summary>
        /// Stays null until SetUserInfo runs, which is why UserUID, PlayerName and
        /// PlayerTutorialStatus all check for null and fall back to 0, an empty string and
        /// Complete.
        /// </summary>
        private UserInfoData _UserInfo;

        /// <summary>
        /// These containers are created up front and their property setters reject null, so readers
        /// can iterate them without a null check; Clear empties the lists rather than replacing
        /// them.
        /// </summary>
        private PlayerInfoData _PlayerInfo = new PlayerInfoData();
        private List<OwnedCharInfo> _OwnedCharacter = new List<OwnedCharInfo>();

        /// <summary> 특성 아이템들 </summary>
        private List<HHCrestItemInfo> _OwnedCrestItem = new List<HHCrestItemInfo>();

        /// <summary> 장착한 특성 아이템들 </summary>
        private List<HHCrestItemInfo> _EquippedCrestItem = new List<HHCrestItemInfo>();

        /// <summary>
        /// Stores persistent and consumable items side by side under their common base type; every
        /// lookup in the UpdateOwnedInventoryItem overloads and UsedOwnedInventoryItem matches
        /// entries by ItemCode only.
        /// </summary>
        private List<OwnedInventoryItemInfo> _OwnedInventoryItems = new List<OwnedInventoryItemInfo>();

        /// <summary>
        /// Exposed through FormChangeProgressInfo, whose setter, like the other list setters,
        /// ignores null.
        /// </summary>
        private List<CrestFormChangeSlotInfo> _FormChangeProgressInfo = new List<CrestFormChangeSlotInfo>();

        /// <summary> 유저의 각 경기모드별 메인스쿼드 </summary>
        private Dictionary<MatchType, SquadMemberInfo[]> _MainSquads = new Dictionary<MatchType, SquadMemberInfo[]>();

        /// <summary>
        /// One expedition list per folded match type; OnAwake and Clear create the SCENARIO, COOP,
        /// ARENA and LADDER keys, and MyExpeditions only replaces lists under keys that already
        /// exist.
        /// </summary>
        private Dictionary<MatchType, List<ClientExpeditionInfo>> _MyClientExpeditionInfos = new Dictionary<MatchType, List<ClientExpeditionInfo>>();

        /// <summary>
        /// RemainingDailyADCount and RemainingPurchaseADCount are read from top-level fields at the
        /// end of SetUserInfo.
        /// </summary>
        public int RemainingDailyADCount;
        public DateTime RemainingDailyADTime;
        public int RemainingPurchaseADCount;

        /// <summary>
        /// Both objects are replaced wholesale: AttendInfo by SetUserInfo when attendance data is
        /// present, GamePlayInfo by Clear; SetUserInfo otherwise writes into the existing
        /// GamePlayInfo.
        /// </summary>
        private AttendInfo _AttendInfo = new AttendInfo();
        private GamePlayStatusInfo _GamePlayInfo = new GamePlayStatusInfo();
        #endregion

        #region Select Character Infomation.
        /// <summary> 현재 선택된 캐릭터 OwnedIndex </summary>
        private long _SelectCharOwnedIndex;

        #endregion

        #region Facebook Infomation.
        /// <summary> Facebook 로그인 정보 처리 </summary>
        private LoginInfo _FBLoginInfo;

        /// <summary> Facebook 프로필 정보 </summary>
        private ProfileInfo _FBProfileInfo;
        #endregion

        /// <summary>
        /// Reset to GAMEHUD_SCENE.NONE by Clear.
        /// </summary>
        private GAMEHUD_SCENE _FrontendReturnScene;

        public float KnockdownDurationMin = 0.5f;
        public float KnockdownDurationMax = 1.5f;

        /// <summary>
        /// These three timestamps start at the object's construction time in UTC and are only
        /// stored and returned by this class.
        /// </summary>
        private DateTime _RefreshSessionTime = DateTime.UtcNow;
        private DateTime _PauseStartTime = DateTime.UtcNow;
        private DateTime _LastInputTime = DateTime.UtcNow;

        #region App,platform friend
        /// <summary>
        /// Unlike the user-info lists, these friend lists have setters that store any value given;
        /// Clear calls Clear() on each list.
        /// </summary>
        protected List<AppFriendInfo> _PlatformAppFriendsinfo = new List<AppFriendInfo>();
        protected List<FriendInfo> _PlatformFriendsInfo = new List<FriendInfo>();
        /// <summary> 현재 추천 친구 정보들 </summary>
        protected List<FriendshipInfoData> _RecommendFriendData = new List<FriendshipInfoData>();

        /// <summary> 현재 초대한 친구 정보들 </summary>
        protected List<FriendshipInfoData> _InviteFriendsData = new List<FriendshipInfoData>();

        /// <summary> 현재 본인의 친구 정보들 </summary>
        protected List<FriendshipInfoData> _GameFriendsData = new List<FriendshipInfoData>();
        #endregion
        #endregion

        #region -- Properties --

        /// <summary>
        /// Yields 0 while no user info is loaded, so IsPlayer(0) is true in that state.
        /// </summary>
        public long UserUID
        {
            get
            {
                return UserInfo == null ? 0 : UserInfo.UserInfoIdx;
            }
        }

        /// <summary>
        /// The setter silently drops the new name when no user info is loaded.
        /// </summary>
        public string PlayerName
        {
            get
            {
                return UserInfo == null ? string.Empty : UserInfo.NickName;
            }

            set
            {
                if (null != UserInfo)
                {
                    UserInfo.NickName = value;
                }
            }
        }

        /// <summary>
        /// Reads as level 1 when PlayerInfo is null.
        /// </summary>
        public int PlayerLevel
        {
            get
            {
                return PlayerInfo == null ? 1 : PlayerInfo.PlayerLevel;
            }

            set
            {
                if (null != PlayerInfo)
                {
                    PlayerInfo.PlayerLevel = value;
                }
            }
        }

        /// <summary>
        /// Counts slots that hold a real character, meaning a non-null entry whose CID is non-zero;
        /// for example SCENARIO slots with CIDs 12, 0 and 7 give 2. An unknown match type, or a
        /// squad array stored as null, gives 0.
        /// </summary>
        public int MainSquadMemberCount(MatchType _MatchType)
        {
            int resCount = 0;
            SquadMemberInfo[] squads = GetMainSquads(_MatchType);
            if (null != squads)
            {
                for (int i = 0; i < squads.Length; i++)
                {
                    if (squads[i] != null && squads[i].CID != 0)
                    {
                        resCount++;
                    }
                }
            }

            return resCount;
        }

        /// <summary>
        /// Folds the match type but does not map FREE_5v5 to COOP first, so FREE_5v5 passes through
        /// ConvertMatchType unchanged, finds no list among the four created keys and returns 0.
        /// </summary>
        public int ExpeditionMemberCount(MatchType _MatchType)
        {
            _MatchType = ConvertMatchType(_MatchType);

            if (true == _MyClientExpeditionInfos.TryGetValue(_MatchType, out List<ClientExpeditionInfo> Data))
            {
                return Data.Count;
            }

            return 0;
        }
        #region Summon Friend 
        /// <summary>
        /// Plain pass-through property with no validation.
        /// </summary>
        public SquadMemberInfo SummonFriendSquad
        {
            get
            {
                return _SummonFriendSquad;
            }

            set
            {
                _SummonFriendSquad = value;
            }
        }

        public string SummonFriendName
        {
            get
            {
                return _SummonFriendName;
            }

            set
            {
                _SummonFriendName = value;
            }
        }
        #endregion

        #region Player Squad Infos.
        /// <summary>
        /// Squad data for one participant in a match, keyed by UserUID; SetSquadPRI copies its rate
        /// fields into replication info for players other than the local one.
        /// </summary>
        public class GameSquadInfos
        {
            public SquadMemberInfo[] MainSquad;

            public long UserUID;
            public string PlayerName;

            /// <summary>
            /// 체력 흡수 비율
            /// </summary>
            public float AbsorbHealthRate;

            /// <summary>
            /// 이속 증가 비율
            /// </summary>
            public float SpeedUpRate;

            /// <summary>
            /// 기절 면역 비율
            /// </summary>
            public float ImmuneStunRate;

            /// <summary>
            /// 넉다운 면역 비율
            /// </summary>
            public float ImmuneKnockdownRate;

            /// <summary>
            /// 넉백 면역 비율
            /// </summary>
            public float ImmuneKnockbackRate;

            public float ImmuneCurious;
        }

        /// <summary>
        /// Filled from outside this class; GetPlayerSquad and SetSquadPRI search it linearly by
        /// UserUID and treat null as no squads.
        /// </summary>
        public GameSquadInfos[] gameSuqadInfos
        {
            get;
            set;
        }

        public COOPStageBossChar stageBossInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the first entry whose UserUID equals the local UserUID, or null when none
        /// matches or the array is unset.
        /// </summary>
        public GameSquadInfos GetPlayerSquad()
        {
            if (null != gameSuqadInfos)
            {
                for (int idx = 0, size = gameSuqadInfos.Length; idx < size; ++idx)
                {
                    if (gameSuqadInfos[idx].UserUID == UserUID)
                    {
                        return gameSuqadInfos[idx];

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// PlayerRepInfo에 메인스쿼드 정보를 채워준다.
        /// </summary>
        /// <param name="InPlayerUID"></param>
        /// <param name="SlotIndex">CharIndex</param>
        /// <param name="PRI"></param>
        /// <returns></returns>
        public bool SetSquadPRI(MatchType _MatchType, long InPlayerUID, byte SlotIndex, HHPlayerReplicationInfo PRI)
        {
            // Two paths: the local player's slot comes from this object's own main squad for the
            // folded match type, while any other player's slot comes from gameSuqadInfos. Each
            // path copies the slot's character into PRI and reports false when PRI is null, the
            // slot index is past the squad's end, or no squad is found.
            if (null != PRI)
            {
                if (IsPlayer(InPlayerUID) == true)
                {
                    // The local path applies only the slot's own data; the team-wide rates of
                    // GameSquadInfos are not used here.
                    SquadMemberInfo[] Data = GetMainSquads(_MatchType);
                    if (null != Data && Data.Length > SlotIndex)
                    {
                        // After the slot's data is applied, Health and HealthMax are set from the
                        // resulting HealthPoint, so the character starts at full health; for
                        // example a HealthPoint of 850 gives Health 850 and HealthMax 850.
                        PRI.CID = Data[SlotIndex].CID;
                        PRI.Grade = Data[SlotIndex].Grade;
                        PRI.ResetDefaultPlayerStat();
                        // PRI is reassigned to what Set returns, so every later write in this
                        // block goes to that returned object.
                        PRI = PRI.Set(Data[SlotIndex]);
                        PRI.PlayerID = Data[SlotIndex].PlayerID;
                        PRI.Health = PRI.HealthPoint;
                        PRI.HealthMax = PRI.HealthPoint;                      
                        return true;
                    }
                }
                else
                {
                    // Finds the first squad whose UserUID matches; if two entries share a UID, the
                    // later one is never used.
                    GameSquadInfos Squad = null;
                    if (null != gameSuqadInfos)
                    {
                        for (int idx = 0, size = gameSuqadInfos.Length; idx < size; ++idx)
                        {
                            if (gameSuqadInfos[idx].UserUID == InPlayerUID)
                            {
                                Squad = gameSuqadInfos[idx];
                                break;
                            }
                        }
                    }

                    // Checks only the slot index against the squad length; a squad with three
                    // members accepts slot indices 0 to 2.
                    if (null != Squad &&
                        Squad.MainSquad.Length > SlotIndex)
                    {
                        PRI.CID = Squad.MainSquad[SlotIndex].CID;
                        PRI.Grade = Squad.MainSquad[SlotIndex].Grade;
                        PRI.ResetDefaultPlayerStat();
                        PRI = PRI.Set(Squad.MainSquad[SlotIndex]);
                        PRI.PlayerID = Squad.MainSquad[SlotIndex].PlayerID;
                        PRI.Health = PRI.HealthPoint;
                        PRI.HealthMax = PRI.HealthPoint;
                        // AbsorbHealthRate is added on top of whatever Set produced, while the
                        // speed and immunity rates replace it and ImmunePowerdownRate is forced to
                        // 0; for example 0.1 from the character plus 0.05 from the squad gives
                        // 0.15.
                        PRI.AbsorbHealthRate += Squad.AbsorbHealthRate;
                        PRI.SpeedUpRate = Squad.SpeedUpRate;
                        PRI.ImmuneStunRate = Squad.ImmuneStunRate;
                        PRI.ImmuneKnockdownRate = Squad.ImmuneKnockdownRate;
                        PRI.ImmuneKnockbackRate = Squad.ImmuneKnockbackRate;
                        PRI.ImmunePowerdownRate = 0.0f;
                        return true;
                    }
                }
            }


            // Reached when PRI is null or when neither path found a usable slot.
            return false;
        }

        /// <summary>
        /// Shorthand that always uses the SCENARIO main squad for the local player.
        /// </summary>
        public bool SetSquadPRI(long InPlayerUID, byte SlotIndex, HHPlayerReplicationInfo PRI)
        {
            return SetSquadPRI(MatchType.SCENARIO, InPlayerUID, SlotIndex, PRI);
        }

        /// <summary>
        /// Compares against UserUID, which is 0 while no user info is loaded.
        /// </summary>
        public bool IsPlayer(long InPlayerUID)
        {
            return InPlayerUID == UserUID;
        }

        /// <summary>
        /// A null PRI is never the player.
        /// </summary>
        public bool IsPlayer(HHPlayerReplicationInfo PRI)
        {
            return null != PRI && IsPlayer(PRI.UserUID);
        }
        #endregion

        #region Player stage progress info.
        /// <summary>
        /// Starts as an empty HHStageInfo and is replaced only through the private setter, which
        /// Clear uses; SetCurrentStage edits the existing object in place.
        /// </summary>
        private HHStageInfo _currentStage = new HHStageInfo();
        public HHStageInfo CurrentStage
        {
            get
            {
                return _currentStage;
            }

            private set
            {
                _currentStage = value;
            }
        }
        #endregion

        #region User Infomation

        /// <summary>
        /// 유저 기본 정보
        /// </summary>
        public UserInfoData UserInfo
        {
            get
            {

                return _UserInfo;
            }

            // Assigning null is ignored, so the field keeps its last value; the same rule holds
            // for PlayerInfo and the owned and equipped item lists below.
            set
            {
                if (null != value)
                {
                    _UserInfo = value;
                }
            }
        }

        /// <summary>
        /// 유저 재화 정보
        /// </summary>
        public PlayerInfoData PlayerInfo
        {
            get
            {
                return _PlayerInfo;
            }

            set
            {
                if (null != value)
                {
                    _PlayerInfo = value;
                }
            }
        }

        /// <summary>
        /// 유저 소지 캐릭터 정보
        /// </summary>
        public List<OwnedCharInfo> OwnedCharacter
        {
            get
            {
                return _OwnedCharacter;
            }

            // SetUserInfo bypasses this setter and rebuilds the backing list in place, so
            // references to the list taken earlier stay valid across a reload.
            set
            {
                if (null != value)
                {
                    _OwnedCharacter = value;
                }
            }
        }

        /// <summary>
        /// 특성 아이템들
        /// </summary>
        public List<HHCrestItemInfo> OwnedCrestItem
        {
            get
            {
                return _OwnedCrestItem;
            }

            set
            {
                if (null != value)
                {
                    _OwnedCrestItem = value;
                }
            }
        }

        /// <summary>
        /// 장착한 특성 아이템들
        /// </summary>
        public List<HHCrestItemInfo> EquippedCrestItem
        {
            get
            {
                return _EquippedCrestItem;
            }

            set
            {
                if (null != value)
                {
                    _EquippedCrestItem = value;
                }
            }
        }

        public List<OwnedInventoryItemInfo> OwnedInventoryItems
        {
            get
            {
                return _OwnedInventoryItems;
            }

            set
            {
                if (null != value)
                {
                    _OwnedInventoryItems = value;
                }
            }
        }


        public List<CrestFormChangeSlotInfo> FormChangeProgressInfo
        {
            get
            {
                return _FormChangeProgressInfo;
            }

            set
            {
                if (null != value)
                {
                    _FormChangeProgressInfo = value;
                }
            }
        }

        /// <summary>
        /// 출석버튼 클릭가능 여부 확인
        /// </summary>
        public AttendInfo AttendInfo
        {
            get
            {
                return _AttendInfo;
            }

            // Unlike most user-info setters, this one and GamePlayInfo accept null.
            set
            {
                _AttendInfo = value;
            }
        }
        
        public GamePlayStatusInfo GamePlayInfo
        {
            get { return _GamePlayInfo; }
            set { _GamePlayInfo = value; }
        }
        #endregion


        #region  Select Character Infomation.
        /// <summary>
        /// Owned index of the currently selected character; plain storage.
        /// </summary>
        public long SelectOwnedCharIndex
        {
            get
            {
                return _SelectCharOwnedIndex;
            }

            set
            {
                _SelectCharOwnedIndex = value;
            }
        }
        #endregion

        #region Facebook Infomation

        public LoginInfo FBLoginInfo
        {
            get
            {
                return _FBLoginInfo;
            }

            set
            {
                _FBLoginInfo = value;
            }
        }

        public ProfileInfo FBProfileInfo
        {
            get
            {
                return _FBProfileInfo;
            }

            set
            {
                _FBProfileInfo = value;
            }
        }
        #endregion

        #region Buddy Code infomation.
        /// <summary>
        /// Plain storage; Clear sets it back to NONE.
        /// </summary>
        public GAMEHUD_SCENE FrontendReturnScene
        {
            get
            {
                return _FrontendReturnScene;
            }
            set
            {
                _FrontendReturnScene = value;
            }
        }
        #endregion

        /// <summary>
        /// The session and input timestamps have plain setters; no code here updates them.
        /// </summary>
        public DateTime RefreshSessionTime
        {
            get
            {
                return _RefreshSessionTime;
            }

            set
            {
                _RefreshSessionTime = value;
            }
        }

        public DateTime PauseStartTime
        {
            get
            {
                return _PauseStartTime;
            }

            set
            {
                _PauseStartTime = value;
            }
        }

        public DateTime LastInputTime
        {
            get
            {
                return _LastInputTime;
            }

            set
            {
                _LastInputTime = value;
            }
        }

        #region APP_FRIEND
        /// <summary>
        /// Friend data uses expression-bodied pass-through properties over the protected fields, so
        /// subclasses can also reach the lists directly.
        /// </summary>
        public List<AppFriendInfo> PlatformAppFriendsinfo { get => _PlatformAppFriendsinfo; set => _PlatformAppFriendsinfo = value; }
        /// <summary> Platform 친구 정보들 </summary>
        public List<FriendInfo> PlatformFriendsInfo { get => _PlatformFriendsInfo; set => _PlatformFriendsInfo = value; }

        /// <summary> 현재 추천 친구 정보들 </summary>
        public List<FriendshipInfoData> RecommendFriendData { get => _RecommendFriendData; set => _RecommendFriendData = value; }

        /// <summary> 현재 초대한 친구 정보들 </summary>
        public List<FriendshipInfoData> InviteFriendsData { get => _InviteFriendsData; set => _InviteFriendsData = value; }

        /// <summary> 현재 본인의 친구 정보들 </summary>
        public List<FriendshipInfoData> GameFriendsData { get => _GameFriendsData; set => _GameFriendsData = value; }
        #endregion

        /// <summary>
        /// 상점 구매가능 아이템 정보 리스트
        /// </summary>
        public List<LimitedShopItemInfoData> ShopItemInfoData { get; protected set; }

        /// <summary>
        /// 현재 판매하는 시점의 끝
        /// </summary>
        public DateTime ShopItemPeriodEndDate { get; protected set; }

        /// <summary>
        /// 타이틀씬 로딩 후 임시적으로 튜토리얼 진행상태를 관리하기 위한 프로퍼티
        /// </summary>
        public TutorialStatus PlayerTutorialStatus
        {
            // The int stored in UserInfo.TutorialStatus is cast to and from the enum; with no user
            // info the getter reports Complete and the setter does nothing.
            get { return UserInfo == null ? TutorialStatus.Complete : (TutorialStatus)UserInfo.TutorialStatus; }
            set { if (UserInfo != null) { UserInfo.TutorialStatus = (int)value; } }
        }
        #endregion

        #region -- Function --
        /// <summary>
        /// Builds the fixed set of match-type keys that the squad and expedition accessors rely on,
        /// with the same shapes Clear rebuilds.
        /// </summary>
        protected override void OnAwake()
        {
            // Hides this singleton's GameObject from the Unity hierarchy and inspector.
            gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;

            // Pre-creating these four keys matters because MyExpeditions only replaces lists under
            // existing keys and the lookups return 0 or null for missing ones.
            _MyClientExpeditionInfos.Add(MatchType.SCENARIO, new List<ClientExpeditionInfo>());
            _MyClientExpeditionInfos.Add(MatchType.COOP, new List<ClientExpeditionInfo>());
            _MyClientExpeditionInfos.Add(MatchType.ARENA, new List<ClientExpeditionInfo>());
            _MyClientExpeditionInfos.Add(MatchType.LADDER, new List<ClientExpeditionInfo>());

            // SCENARIO, COOP and LADDER squads have three slots and ARENA has five, each
            // pre-filled with an empty SquadMemberInfo so slot writes in SetMainSquads have an
            // object to fill.
            _MainSquads.Add(MatchType.SCENARIO, new SquadMemberInfo[3] { new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo() });
            _MainSquads.Add(MatchType.COOP, new SquadMemberInfo[3] { new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo() });
            _MainSquads.Add(MatchType.ARENA, new SquadMemberInfo[5] { new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo() });
            _MainSquads.Add(MatchType.LADDER, new SquadMemberInfo[3] { new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo() });
        }
        /// <summary>
        /// Folds related modes onto one storage key: A1V1 and ENDLESS share SCENARIO, A2V2 shares
        /// COOP, and SCENARIO, COOP, LADDER and ARENA map to themselves. Any other value, FREE_5v5
        /// included, is returned unchanged, which is why callers map FREE_5v5 to COOP before
        /// calling.
        /// </summary>
        private MatchType ConvertMatchType(MatchType _MatchType)
        {
            {
                switch (_MatchType)
                {
                    case MatchType.A1V1:
                    case MatchType.SCENARIO:
                        _MatchType = MatchType.SCENARIO;
                        break;
                    case MatchType.A2V2:
                    case MatchType.COOP:
                        _MatchType = MatchType.COOP;
                        break;
                    case MatchType.LADDER:
                        _MatchType = MatchType.LADDER;
                        break;
                    case MatchType.ARENA:
                        _MatchType = MatchType.ARENA;
                        break;
                    case MatchType.ENDLESS:
                        _MatchType = MatchType.SCENARIO;
                        break;
                }
            }
            return _MatchType;
        }

        #region Squad Data.

        /*!
         * \brief
         * 스쿼드 설정
         * 장착 슬롯1, ClientExpeditionInfo 정보를 갖고있지 않은 슬롯은 건너뛰고,
         * 서버와 동일한 방식으로 메인 스쿼드를 설정
         *
         * \param _MatchType
         * MatchType
         * 
         * \param EquipSlotIdx
         * EquipSlotIdx
         * 
         * \param Data
         * OwnedCharInfo 정보
         */
        public void SetMainSquads(MatchType _MatchType, int EquipSlotIdx, OwnedCharInfo Data)
        {
            // Fills one slot of the stored squad array; EquipSlotIdx is one-based here and must
            // lie between 1 and the array length, three for most modes and five for ARENA.
            if (_MatchType == MatchType.FREE_5v5)
                _MatchType = MatchType.COOP;

            _MatchType = ConvertMatchType(_MatchType);

            if (_MainSquads.ContainsKey(_MatchType) == true && _MainSquads[_MatchType] != null)
            {
                // Slot 1 writes array index 0; Set receives the one-based slot number along with
                // the character data.
                _MainSquads[_MatchType][EquipSlotIdx - 1].Set(EquipSlotIdx, Data);
            }
        }


        /*!
         * \brief
         * 메인 스쿼드 리스트를 설정한다.
         * 
         * \param _MatchType
         * MatchType
         * 
         * \param SquadMemberInfo
         * SquadMemberInfo
         */
        public void SetMainSquads(MatchType _MatchType, SquadMemberInfo[] SquadMemberInfos)
        {
            // Replaces the whole squad array for the folded match type, or adds a new key if the
            // folded type has none; the array is stored by reference, and a null array is stored
            // as given.
            if (_MatchType == MatchType.FREE_5v5)
                _MatchType = MatchType.COOP;

            _MatchType = ConvertMatchType(_MatchType);

            if (_MainSquads.ContainsKey(_MatchType) == true)
            {
                _MainSquads[_MatchType] = SquadMemberInfos;
            }
            else
            {
                _MainSquads.Add(_MatchType, SquadMemberInfos);
            }

        }

        /*!
         * \brief
         * 메인 스쿼드 정보를 가져온다.
         * 
         * \param _MatchType
         * MatchType
         * 
         * \param EquipSlotIdx
         * Main스쿼드 Slot Index
         * 
         * 
         * \returns
         * SquadMemberInfo
         */
        public SquadMemberInfo GetMainSquad(MatchType _MatchType, int EquipSlotIdx)
        {
            // Unlike SetMainSquads, EquipSlotIdx is zero-based here: index 0 is the first slot,
            // and an index at or past the array length returns null.
            if (_MatchType == MatchType.FREE_5v5)
                _MatchType = MatchType.COOP;

            _MatchType = ConvertMatchType(_MatchType);

            if (_MainSquads.ContainsKey(_MatchType) == true)
            {
                if (_MainSquads[_MatchType].Length > EquipSlotIdx)
                    return _MainSquads[_MatchType][EquipSlotIdx];
            }

            return null;
        }

        /*!
         * \brief
         * 메인 스쿼드 정보를 가져온다.
         * 
         * \param _MatchType
         * MatchType
         * 
         * \returns
         * SquadMemberInfo
         */
        public SquadMemberInfo[] GetMainSquads(MatchType _MatchType)
        {
            // Returns the stored array itself, not a copy, so writes into it change the player's
            // squad; unknown match types give null.
            if (_MatchType == MatchType.FREE_5v5)
                _MatchType = MatchType.COOP;

            _MatchType = ConvertMatchType(_MatchType);

            if (_MainSquads.ContainsKey(_MatchType) == true)
            {
                return _MainSquads[_MatchType];
            }
            return null;
        }


        /// <summary>
        /// 분대 정보 설정
        /// </summary>
        /// <param name="_MatchType"></param>
        /// <param name="ExpeditionInfos"></param>
        public void MyExpeditions(MatchType _MatchType, List<ClientExpeditionInfo> ExpeditionInfos)
        {
            // Replaces the expedition list for the folded match type; match types with no existing
            // key are ignored.
            if (_MatchType == MatchType.FREE_5v5)
                _MatchType = MatchType.COOP;

            _MatchType = ConvertMatchType(_MatchType);

            if (_MyClientExpeditionInfos.ContainsKey(_MatchType) == true)
            {
                // The old list is emptied before the new list is stored, so any reference still
                // held to the previous list sees it empty; the caller's list object becomes the
                // stored list.
                _MyClientExpeditionInfos[_MatchType].Clear();
                _MyClientExpeditionInfos[_MatchType] = ExpeditionInfos;
            }
        }
        /// <summary>
        /// 분대 정보 조회
        /// </summary>
        /// <param name="_MatchType"></param>
        public List<ClientExpeditionInfo> GetExpeditions(MatchType _MatchType)
        {
            // Returns the stored list itself, or null when the folded match type has no key.
            if (_MatchType == MatchType.FREE_5v5)
                _MatchType = MatchType.COOP;

            _MatchType = ConvertMatchType(_MatchType);

            _MyClientExpeditionInfos.TryGetValue(_MatchType, out List<ClientExpeditionInfo> Data);
            return Data;
        }

        /// <summary>
        /// Get 분대 정보, EquipSlotIdx = 1 ~ 
        /// </summary>
        /// <param name="_MatchType"></param>
        /// <param name="EquipSlotIdx"></param>
        /// <returns></returns>
        public ClientExpeditionInfo GetExpedition(MatchType _MatchType, int EquipSlotIdx)
        {
            // EquipSlotIdx is one-based and is narrowed to a byte before the lookup in the list.
            if (_MatchType == MatchType.FREE_5v5)
                _MatchType = MatchType.COOP;

            _MatchType = ConvertMatchType(_MatchType);

            if (true == _MyClientExpeditionInfos.TryGetValue(_MatchType, out List<ClientExpeditionInfo> Data))
            {
                return Data.GetExpeditionByEquipSlotIdx((byte)EquipSlotIdx);
            }

            return null;
        }

        /// <summary>
        /// Get 분대 정보
        /// </summary>
        /// <param name="_MatchType"></param>
        /// <param name="OwnedCharInfoIdx"></param>
        /// <returns></returns>
        public ClientExpeditionInfo GetExpedition(MatchType _MatchType, long OwnedCharInfoIdx)
        {
            // Searches the folded match type's list for the expedition built from the given owned
            // character; null when the match type has no list.
            if (_MatchType == MatchType.FREE_5v5)
                _MatchType = MatchType.COOP;

            _MatchType = ConvertMatchType(_MatchType);

            if (true == _MyClientExpeditionInfos.TryGetValue(_MatchType, out List<ClientExpeditionInfo> Data))
            {
                return Data.GetExpeditionByOwnedCharInfoIdx(OwnedCharInfoIdx);
            }

            return null;
        }

        /// <summary>
        /// Checks every match type's expedition list; index 0 never counts as equipped.
        /// </summary>
        public bool IsEquippedCharacter(long OwnedCharInfoIdx)
        {
            if (OwnedCharInfoIdx == 0)
                return false;

            foreach(var data in _MyClientExpeditionInfos)
            {
                List<ClientExpeditionInfo> Data = data.Value;

                for(int i = 0, Size = Data.Count; i < Size; ++i)
                {
                    if(Data[i].OwnedCharInfoIdx == OwnedCharInfoIdx)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        public void SetMainSquad()
        {
        }
        #endregion

        /*!
         * \brief
         * UserInfo Set
         * 
         * \param resUserInfo
         * 
         */
        public void SetUserInfo(JSON resUserInfo)
        {
            // Loads the whole player state from one server response object; each section is read
            // under its own key, and most list sections are skipped when their key is missing. The
            // owned-character section must run before the expedition sections, and the portrait
            // fallbacks run after both user info and owned characters are loaded.
            JSON json;

            {
                // The UserInfo section is read without a null check, so the response is expected
                // to carry it.
                json = resUserInfo["UserInfo"] as JSON;
                UserInfo = new UserInfoData()
                {
                    UserInfoIdx = json.ToLong("UserInfoIdx"),
                    NickName = json.ToString("NickName"),
                    TutorialStatus = json.ToInt("TutorialStatus"),
                    AttendType = json.ToInt("AttendType"),
                    Portrait = json.ToInt("Portrait"),
                    PortraitBoard = json.ToInt("PortraitBoard"),
                };
            }

            {
                json = resUserInfo["PlayerInfo"] as JSON;
                // PlayerInfo is built by an extension that deserializes the nested object; a null
                // result leaves the previous PlayerInfo in place because the setter ignores null.
                PlayerInfo = json.DeserializePlayerInfoData();
            }

            List<object> objs;

            {
                // The owned-character list is emptied and refilled in place when the key is
                // present; when it is absent, the previous list is kept.
                objs = resUserInfo["OwnedCharacter"] as List<object>;
                if (null != objs)
                {
                    if (null == _OwnedCharacter)
                    {
                        _OwnedCharacter = new List<OwnedCharInfo>();
                    }
                    else
                    {
                        _OwnedCharacter.Clear();
                    }

                    for (int idx = 0, size = objs.Count; idx < size; ++idx)
                    {
                        json = objs[idx] as JSON;
                        _OwnedCharacter.Add(json.DeserializeOwnedCharInfo());
                    }
                }
            }

            {
                // Each expedition list is converted with the freshly rebuilt OwnedCharacter list
                // as the argument, which is why these blocks follow the owned-character block;
                // LADDER expeditions are not read from this response.
                objs = resUserInfo["ScenarioExpedition"] as List<object>;
                if (null != objs)
                {
                    MyExpeditions(MatchType.SCENARIO, objs.ConvertAll(OwnedCharacter));
                }
            }


            {
                objs = resUserInfo["COOPExpedition"] as List<object>;
                if (null != objs)
                {
                    MyExpeditions(MatchType.COOP, objs.ConvertAll(OwnedCharacter));
                }
            }

            {
                objs = resUserInfo["ArenaExpedition"] as List<object>;
                if (null != objs)
                {
                    MyExpeditions(MatchType.ARENA, objs.ConvertAll(OwnedCharacter));
                }
            }
            
            {
                // Crest items are appended to the existing owned and equipped lists without
                // clearing them first.
                objs = resUserInfo["OwnedCrestItemInfo"] as List<object>;

                if (null != objs)
                {
                    for (int idx = 0, size = objs.Count; idx < size; ++idx)
                    {
                        json = objs[idx] as JSON;
                        // An entry whose ExceptOwnedItemState is 6 goes to the equipped list;
                        // every other value goes to the owned list.
                        if (json.ToInt("ExceptOwnedItemState") == 6)
                        {
                            EquippedCrestItem.Add(HHCrestItemInfo.GetHHOwnedCrestItemInfo(json));
                        }
                        else
                        {
                            OwnedCrestItem.Add(HHCrestItemInfo.GetHHOwnedCrestItemInfo(json));
                        }
                    }
                }
            }

            {
                // Persistent and consumable items both land in OwnedInventoryItems, appended to
                // whatever it already holds.
                objs = resUserInfo["OwnedPersistentItem"] as List<object>;
                if (null != objs)
                {
                    for (int idx = 0, size = objs.Count; idx < size; ++idx)
                    {
                        json = objs[idx] as JSON;
                        OwnedPersistentItemInfo ownedPersistentItem = new OwnedPersistentItemInfo()
                        {
                            OwnedPersistentItemInfoIdx = json.ToLong("OwnedPersistentItemInfoIdx"),
                            ItemType = json.ToInt("ItemType"),
                            ItemCode = json.ToString("ItemCode"),
                            AccumulateCount = json.ToInt("AccumulateCount"),
                            UsedCount = json.ToInt("UsedCount"),
                        };

                        OwnedInventoryItems.Add(ownedPersistentItem);
                    }
                }
            }

            {
                // Same shape as the persistent block, but builds consumable item objects from the
                // consumable index field.
                objs = resUserInfo["OwnedConsumableItem"] as List<object>;
                if (null != objs)
                {
                    for (int idx = 0, size = objs.Count; idx < size; ++idx)
                    {
                        json = objs[idx] as JSON;
                        OwnedConsumableItemInfo ownedConsumableItem = new OwnedConsumableItemInfo()
                        {
                            OwnedConsumableItemInfoIdx = json.ToLong("OwnedConsumableItemInfoIdx"),
                            ItemType = json.ToInt("ItemType"),
                            ItemCode = json.ToString("ItemCode"),
                            AccumulateCount = json.ToInt("AccumulateCount"),
                            UsedCount = json.ToInt("UsedCount"),
                        };

                        OwnedInventoryItems.Add(ownedConsumableItem);
                    }
                }
            }

            {
                // AttendInfo is replaced only when attendance data is present, otherwise the
                // previous object stays.
                json = resUserInfo["AttendInfoData"] as JSON;

                if (null != json)
                {
                    AttendInfo = new AttendInfo()
                    {
                        IsDailyFirstLogin = json.ToBoolean("IsDailyFirstLogin"),
                        AttendType = json.ToInt("AttendType"),
                        MonthlyAttendCount = json.ToInt("MonthlyAttendCount"),
                        
                    };
                }
            }

            // All three difficulty progress records are recreated on every load so no progress
            // from an earlier session survives.
            GamePlayInfo.ScenarioNormalStageInfo = new GamePlayProgressStageInfo();
            GamePlayInfo.ScenarioHardStageInfo = new GamePlayProgressStageInfo();
            GamePlayInfo.ScenarioMasterStageInfo = new GamePlayProgressStageInfo();

            {
                json = resUserInfo["ScenarioGamePlayStatusInfo"] as JSON;

                // Without scenario status data, normal progress starts at stage type 1, sequence
                // 0; hard and master keep the fresh default objects and the per-stage state list
                // is empty.
                if (null == json)
                {
                    GamePlayInfo.ScenarioNormalStageInfo.ProgressStageType = 1;
                    GamePlayInfo.ScenarioNormalStageInfo.ProgressStageSeq = 0;

                    GamePlayInfo.ScenarioGamePlayStates = new List<ScenarioGamePlayStateData>();
                }
                else
                { 
                    GamePlayInfo.ScenarioNormalStageInfo.ProgressStageType = json.ToInt("ProgressNormalStageType");
                    GamePlayInfo.ScenarioNormalStageInfo.ProgressStageSeq = json.ToInt("ProgressNormalStageSeq");

                    GamePlayInfo.ScenarioHardStageInfo.ProgressStageType = json.ToInt("ProgressHardStageType");
                    GamePlayInfo.ScenarioHardStageInfo.ProgressStageSeq = json.ToInt("ProgressHardStageSeq");

                    GamePlayInfo.ScenarioMasterStageInfo.ProgressStageType = json.ToInt("ProgressMasterStageType");
                    GamePlayInfo.ScenarioMasterStageInfo.ProgressStageSeq = json.ToInt("ProgressMasterStageSeq");

                    // GamePlayStateJson is a JSON document stored as a string inside the response,
                    // so it is parsed a second time to reach the ScenarioGamePlayState array.
                    string gamePlayState = json.ToString("GamePlayStateJson");

                    if (String.IsNullOrEmpty(gamePlayState) == false)
                    {
                        GamePlayInfo.ScenarioGamePlayStates = new List<ScenarioGamePlayStateData>();

                        // If the inner document lacks that array, ScenarioGamePlayStates stays as
                        // the new empty list created just above.
                        JSON scenario = new JSON(gamePlayState);
                        List<object> objScenario =  scenario["ScenarioGamePlayState"] as List<object>;

                        if (null != objScenario)
                        {
                            for (int Seq = 0; Seq < objScenario.Count; ++Seq)
                            {
                                json = objScenario[Seq] as JSON;

                                ScenarioGamePlayStateData data = new ScenarioGamePlayStateData();

                                data.StageType = json.ToInt("StageType");
                                data.StageSeq = json.ToInt("StageSeq");
                                data.StageDifficulty = json.ToInt("StageDifficulty");
                                data.StageClearGrade = json.ToInt("StageClearGrade");
                                data.PossiblePlayCount = json.ToInt("PossiblePlayCount");

                                GamePlayInfo.ScenarioGamePlayStates.Add(data);

                            }
                        }
                    }
                    else
                    {
                        // An empty or missing inner document also yields an empty state list, so
                        // ScenarioGamePlayStates is non-null after either branch.
                        GamePlayInfo.ScenarioGamePlayStates = new List<ScenarioGamePlayStateData>();
                    }
                }
            }

            // Ruin progress always reports StageType.RUIN, with sequence 0 unless it is restored
            // below.
            GamePlayInfo.RuinProgressStageInfo = new GamePlayProgressStageInfo();

            {
                json = resUserInfo["RuinGamePlayStatusInfo"] as JSON;

                if (null == json)
                {
                    // Without ruin data the stage list and character HP map start empty, so
                    // GetRuinPlayCharHP returns -1 for every character.
                    GamePlayInfo.RuinProgressStageInfo.ProgressStageType = (int)StageType.RUIN;
                    GamePlayInfo.RuinProgressStageInfo.ProgressStageSeq = 0;
                    GamePlayInfo.RuinGamePlayStates = new List<RuinGamePlayStageInfoData>();
                    GamePlayInfo.RuinPlayCharStatus = new Dictionary<long, int>();
                }
                else
                {
                    // The stage list arrives as its own JSON string and is deserialized with
                    // Newtonsoft.Json.
                    string ruinStages = json.ToString("RuinGamePlayStageInfoJson");
                    if (!string.IsNullOrEmpty(ruinStages))
                    {
                        GamePlayInfo.RuinGamePlayStates = JsonConvert.DeserializeObject<List<RuinGamePlayStageInfoData>>(ruinStages);
                    }
                    else
                    {
                        GamePlayInfo.RuinGamePlayStates = new List<RuinGamePlayStageInfoData>();
                    }

                    string gamePlayState = json.ToString("GamePlayStateJson");

                    if (String.IsNullOrEmpty(gamePlayState) == false)
                    {

                        // The inner document maps owned-character indices, as string keys, to
                        // remaining HP.
                        JSON ruin = new JSON(gamePlayState);
                        GamePlayInfo.RuinPlayCharStatus = new Dictionary<long, int>();
                        foreach (var Pair in ruin.fields)
                        {
                            long OwnedCharInfoIdx = Pair.Key.ToInt64Ex();
                            // The parser yields numbers as boxed Int64, so the value is unboxed to
                            // long first and then narrowed to int.
                            int PlayHealthPoint = (int)(Int64)Pair.Value;
                            GamePlayInfo.RuinPlayCharStatus.Add(OwnedCharInfoIdx, PlayHealthPoint);
                        }
                    }
                    else
                    {
                        GamePlayInfo.RuinPlayCharStatus = new Dictionary<long, int>();
                    }

                    // Progress is reset to sequence 0 before the lookup below, so a daily first
                    // play, or a progress stage not found in the list, leaves it at 0.
                    GamePlayInfo.RuinProgressStageInfo.ProgressStageType = (int)StageType.RUIN;
                    GamePlayInfo.RuinProgressStageInfo.ProgressStageSeq = 0;

                    // On a daily first play the stored progress stage is not restored.
                    if (false == json.ToBoolean("IsDailyFirstPlay"))
                    {
                        int ProgressStageType = json.ToInt("ProgressStageType");
                        int ProgressStageSeq = json.ToInt("ProgressStageSeq");
                        for (int i = 0, ArraySize = GamePlayInfo.RuinGamePlayStates.Count; i < ArraySize; ++i)
                        {
                            if(GamePlayInfo.RuinGamePlayStates[i].StageType == ProgressStageType &&
                                GamePlayInfo.RuinGamePlayStates[i].StageSeq == ProgressStageSeq)
                            {
                                // Progress is stored as the matching stage's Sequence, not its
                                // StageSeq; for example, if the progress stage has StageSeq 3 and
                                // that entry's Sequence is 5, ProgressStageSeq becomes 5.
                                GamePlayInfo.RuinProgressStageInfo.ProgressStageSeq = GamePlayInfo.RuinGamePlayStates[i].Sequence;
                                break;
                            }
                        }
                    }
                }
            }

            // When the stored portrait does not resolve in the archetype data, the lowest CID
            // among owned characters is used instead; for example owned CIDs 1003 and 1001 give
            // 1001, and with no owned characters Portrait stays int.MaxValue.
            if(null == NxSingleton<HHArchetypeDataManager>.instance.GetUserPortraitInfo(UserInfo.Portrait))
            {
                UserInfo.Portrait = int.MaxValue;
                for(int i = 0, Size = OwnedCharacter.Count; i < Size; ++i)
                {
                    if(OwnedCharacter[i].CID < UserInfo.Portrait)
                    {
                        UserInfo.Portrait = OwnedCharacter[i].CID;
                    }
                }
            }

            // An unresolved portrait board falls back to the first board entry whose LevelQualify
            // is 1; if none qualifies, the stored value is left unchanged.
            if (null == NxSingleton<HHArchetypeDataManager>.instance.GetUserPortraitInfo(UserInfo.PortraitBoard))
            {
                List<cgt_UserPortraitInfo> List = NxSingleton<HHArchetypeDataManager>.instance.GetUserPortraitInfo(UserPortraitType.PORTRAIT_BOARD);
                for(int i = 0, Size = List.Count; i < Size; ++i)
                {
                    if(List[i].LevelQualify == 1)
                    {
                        UserInfo.PortraitBoard = List[i].UID;
                        break;
                    }
                }
            }

            // The ad counters are read from top-level fields of the response, not from a nested
            // section.
            RemainingDailyADCount = resUserInfo.ToInt("RemainingDailyADCount");
            RemainingPurchaseADCount = resUserInfo.ToInt("RemainingPurchaseADCount");
        }

        /// <summary>
        /// Points the current stage at a stage table row and resets per-run data; a null row gives
        /// boss CID 0 and stage type 0, and the grid map and entry consumables are cleared either
        /// way.
        /// </summary>
        public void SetCurrentStage(cgt_StageInfo targetStageInfo)
        {
            if (null == CurrentStage)
            {
                return;
            }
            CurrentStage.StageInfo = targetStageInfo;
            CurrentStage.LevelBossCID = null == targetStageInfo ? 0 : targetStageInfo.BossCID;
            CurrentStage.CurrentStageType = (StageType)(null == targetStageInfo ? 0 : targetStageInfo.StageType);
            CurrentStage.GridMapData = string.Empty;
            CurrentStage.EnterConsumableItem.Clear();
        }

        /// <summary>
        /// Replaces any previously registered handler; only the last one registered is called.
        /// </summary>
        public void AddUsePlayTicketDelegate(BoolDelegateMatchTypeInt func)
        {
            UsePlayTicketDelegate = func;
        }

        /// <summary>
        /// Spends tickets for the current stage using its table ticket type and TicketCount; false
        /// when no stage is set or no handler is registered, otherwise the handler's result.
        /// </summary>
        public bool UsePlayTicket()
        {
            if (null == CurrentStage ||
                null == CurrentStage.StageInfo)
            {
                return false;
            }

            if (null != UsePlayTicketDelegate)
            {
                return UsePlayTicketDelegate((PlayTicketType)CurrentStage.StageInfo.PlayTicketType, CurrentStage.StageInfo.TicketCount);
            }

            return false;
        }

        /// <summary>
        /// Same as the parameterless overload but with an explicit ticket type and count, and
        /// without needing a current stage.
        /// </summary>
        public bool UsePlayTicket(PlayTicketType type, int usePlayTicketCnt)
        {
            if (null != UsePlayTicketDelegate)
            {
                return UsePlayTicketDelegate(type, usePlayTicketCnt);
            }

            return false;
        }
        
        /// <summary>
        /// 보유 캐릭터 조회하는 함수
        /// </summary>
        public OwnedCharInfo GetOwnedCharacter(long OwnedCharInfoIdx)
        {
            // Linear search by owned index; null when not owned.
            for (int i = 0, iOwnedCharacterSize = OwnedCharacter.Count; i < iOwnedCharacterSize; ++i)
            {
                if (OwnedCharacter[i].OwnedCharInfoIdx == OwnedCharInfoIdx)
                {
                    return OwnedCharacter[i];
                }
            }

            return null;
        }

        /// <summary>
        /// 보유 캐릭터 삭제 하는 함수
        /// </summary>
        /// <param name="newOwnedCharInfo"></param>
        public bool RemoveOwnedCharacter(OwnedCharInfo newOwnedCharInfo)
        {
            // Null input returns false before any lookup.
            if (newOwnedCharInfo == null) { return false; }
            return RemoveOwnedCharacter(newOwnedCharInfo.OwnedCharInfoIdx);
        }

        /// <summary>
        /// 보유 캐릭터 삭제
        /// </summary>
        /// <param name="OwnedCharInfoIdx"></param>
        /// <returns></returns>
        public bool RemoveOwnedCharacter(long OwnedCharInfoIdx)
        {
            // Returns false without touching any expedition list when the character is not owned.
            var targetInfo = OwnedCharacter.GetOwnedCharByOwnedCharInfoIdx(OwnedCharInfoIdx);
            if (targetInfo == null) { return false; }

            var itr = _MyClientExpeditionInfos.GetEnumerator();
            while (itr.MoveNext())
            {
                List<ClientExpeditionInfo> Data = itr.Current.Value;

                for (int i = 0, Size = Data.Count; i < Size; ++i)
                {
                    if (Data[i].OwnedCharInfoIdx == targetInfo.OwnedCharInfoIdx)
                    {
                        // Removes only the first matching entry in each match type's list;
                        // breaking right away means the shift caused by RemoveAt never affects the
                        // loop.
                        itr.Current.Value.RemoveAt(i);
                        break;
                    }
                }
            }

            // The owned entry is removed last, after it has been dropped from every match type's
            // expedition list.
            OwnedCharacter.Remove(targetInfo);
            return true;
        }

        /// <summary>
        /// Unpacks crest slot data, then swaps the new object in for the owned entry with the same
        /// index and refreshes every expedition entry built from that character. Returns true for
        /// any non-null input, even when no owned entry matched.
        /// </summary>
        public bool UpdateOwnedCharInfo(OwnedCharInfo targetOwnedCharInfo)
        {
            if (targetOwnedCharInfo == null)
            {
                return false;
            }

            if (false == string.IsNullOrEmpty(targetOwnedCharInfo.CrestItemSlotIdxDicJson))
            {
                // The slot data arrives with escaped quotes, so \" is turned into " before
                // parsing; each key is a crest item index and each value is a list whose first
                // element is the slot index.
                JSON json = new JSON(targetOwnedCharInfo.CrestItemSlotIdxDicJson.Replace("\\\"", "\""));
                var itr = json.fields.GetEnumerator();

                int macthCount = 0;
                while( itr.MoveNext() )
                {
                    List<object> SlotIndex = itr.Current.Value as List<object>;
                    // The first four entries, in the parser's enumeration order, fill CrestItem1
                    // to CrestItem4 and later entries are ignored; for example
                    // {"501":[2],"777":[1]} sets CrestItem1 to 501 in slot 2 and CrestItem2 to 777
                    // in slot 1.
                    switch(macthCount)
                    {
                        case 0:
                            targetOwnedCharInfo.CrestItem1 = itr.Current.Key.ToInt64Ex();
                            targetOwnedCharInfo.CrestItem1SlotIdx = (int)(Int64)SlotIndex[0];
                            break;
                        case 1:
                            targetOwnedCharInfo.CrestItem2 = itr.Current.Key.ToInt64Ex();
                            targetOwnedCharInfo.CrestItem2SlotIdx = (int)(Int64)SlotIndex[0];
                            break;
                        case 2:
                            targetOwnedCharInfo.CrestItem3 = itr.Current.Key.ToInt64Ex();
                            targetOwnedCharInfo.CrestItem3SlotIdx = (int)(Int64)SlotIndex[0];
                            break;
                        case 3:
                            targetOwnedCharInfo.CrestItem4 = itr.Current.Key.ToInt64Ex();
                            targetOwnedCharInfo.CrestItem4SlotIdx = (int)(Int64)SlotIndex[0];
                            break;
                    }
                    ++macthCount;
                }

                // Clearing the JSON after unpacking means a second call with the same object skips
                // the parse and keeps the values already set.
                targetOwnedCharInfo.CrestItemSlotIdxDicJson = String.Empty;
            }

            for (int i = 0, iOwnedCharacterSize = OwnedCharacter.Count; i < iOwnedCharacterSize; ++i)
            {
                if (targetOwnedCharInfo.OwnedCharInfoIdx == OwnedCharacter[i].OwnedCharInfoIdx)
                {
                    // The list slot now holds the caller's object, so later edits to that object
                    // show up in OwnedCharacter.
                    OwnedCharacter[i] = targetOwnedCharInfo;
                    break;
                }
            }

            foreach (var data in _MyClientExpeditionInfos)
            {
                List<ClientExpeditionInfo> Data = data.Value;

                for (int i = 0, Size = Data.Count; i < Size; ++i)
                {
                    if (Data[i].OwnedCharInfoIdx == targetOwnedCharInfo.OwnedCharInfoIdx)
                    {
                        // Unlike the owned-list update, every matching entry in each match type's
                        // list is refreshed, not just the first.
                        Data[i] = Data[i].Set(targetOwnedCharInfo);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Appends a newly owned character after unpacking its crest slot data; returns false for
        /// null input and for an index already owned.
        /// </summary>
        public bool AddOwnedCharacter(OwnedCharInfo targetOwnedCharInfo)
        {
            if (targetOwnedCharInfo == null)
            {
                return false;
            }


            for (int i = 0, iOwnedCharacterSize = OwnedCharacter.Count; i < iOwnedCharacterSize; ++i)
            {
                if (targetOwnedCharInfo.OwnedCharInfoIdx == OwnedCharacter[i].OwnedCharInfoIdx)
                {
                    // An already-owned index is routed to UpdateOwnedCharInfo, so the data is
                    // still applied, but false is returned to signal that nothing was added.
                    UpdateOwnedCharInfo(targetOwnedCharInfo);
                    return false;
                }
            }

            // Same crest unpacking as UpdateOwnedCharInfo: the first four entries fill CrestItem1
            // to CrestItem4, and the JSON is emptied afterwards.
            if (false == string.IsNullOrEmpty(targetOwnedCharInfo.CrestItemSlotIdxDicJson))
            {
                JSON json = new JSON(targetOwnedCharInfo.CrestItemSlotIdxDicJson.Replace("\\\"", "\""));
                var itr = json.fields.GetEnumerator();

                int macthCount = 0;
                while (itr.MoveNext())
                {
                    List<object> SlotIndex = itr.Current.Value as List<object>;
                    switch (macthCount)
                    {
                        case 0:
                            targetOwnedCharInfo.CrestItem1 = itr.Current.Key.ToInt64Ex();
                            targetOwnedCharInfo.CrestItem1SlotIdx = (int)(Int64)SlotIndex[0];
                            break;
                        case 1:
                            targetOwnedCharInfo.CrestItem2 = itr.Current.Key.ToInt64Ex();
                            targetOwnedCharInfo.CrestItem2SlotIdx = (int)(Int64)SlotIndex[0];
                            break;
                        case 2:
                            targetOwnedCharInfo.CrestItem3 = itr.Current.Key.ToInt64Ex();
                            targetOwnedCharInfo.CrestItem3SlotIdx = (int)(Int64)SlotIndex[0];
                            break;
                        case 3:
                            targetOwnedCharInfo.CrestItem4 = itr.Current.Key.ToInt64Ex();
                            targetOwnedCharInfo.CrestItem4SlotIdx = (int)(Int64)SlotIndex[0];
                            break;
                    }
                    ++macthCount;
                }

                targetOwnedCharInfo.CrestItemSlotIdxDicJson = String.Empty;
            }

            // New characters are not placed into any expedition list here.
            OwnedCharacter.Add(targetOwnedCharInfo);

            return true;
        }

        /// <summary>
        /// 이미 플레이 한 Stage인지 확인
        /// </summary>
        /// <returns></returns>
        public bool IsAlreadyPlayedStage()
        {
            // Reads CurrentStage.StageInfo and leaves the check to
            // HHGameHUDHelper.IsOpenedScenarioStage.
            return HHGameHUDHelper.IsOpenedScenarioStage(CurrentStage.StageInfo);
        }

        /// <summary>
        /// Applies a scenario result in two steps, progress first and then per-stage play state;
        /// stages of other match types and a null stage are ignored.
        /// </summary>
        public void UpdateScenarioGameInfo(cgt_StageInfo StageInfo, int ClearGrade)
        {
            if (null == StageInfo ||
                StageInfo.MatchType != (int)MatchType.SCENARIO)
            {
                return;
            }

            UpdateScenarioGameStatusInfo(StageInfo, ClearGrade);
            UpdateScenarioGameClearGrade(StageInfo, ClearGrade);

        }

        /// <summary>
        /// ScenarioGamePlayStatus 갱신
        /// </summary>
        /// <param name="StageInfo"></param>
        /// <param name="ClearGrade"></param>
        public void UpdateScenarioGameStatusInfo(cgt_StageInfo StageInfo, int ClearGrade)
        {
            // A clear grade of 0 or below does not advance progress.
            if (ClearGrade <= 0)
            {
                return;
            }

            // GameDifficulty 1, 2 and 3 select the normal, hard and master records; any other
            // value changes nothing.
            if (StageInfo.GameDifficulty == 1)
            {
                // Progress moves forward only, comparing stage type first and sequence second; for
                // example from (2, 5), clearing (2, 7) moves to (2, 7), while clearing (1, 9)
                // changes nothing.
                if (GamePlayInfo.ScenarioNormalStageInfo.ProgressStageType < StageInfo.StageType ||
                    GamePlayInfo.ScenarioNormalStageInfo.ProgressStageType == StageInfo.StageType &&
                    GamePlayInfo.ScenarioNormalStageInfo.ProgressStageSeq < StageInfo.StageSeq)
                {
                    GamePlayInfo.ScenarioNormalStageInfo.ProgressStageType = StageInfo.StageType;
                    GamePlayInfo.ScenarioNormalStageInfo.ProgressStageSeq = StageInfo.StageSeq;
                }
            }
            else if (StageInfo.GameDifficulty == 2)
            {
                if (GamePlayInfo.ScenarioHardStageInfo.ProgressStageType < StageInfo.StageType ||
                    GamePlayInfo.ScenarioHardStageInfo.ProgressStageType == StageInfo.StageType &&
                    GamePlayInfo.ScenarioHardStageInfo.ProgressStageSeq < StageInfo.StageSeq)
                {
                    GamePlayInfo.ScenarioHardStageInfo.ProgressStageType = StageInfo.StageType;
                    GamePlayInfo.ScenarioHardStageInfo.ProgressStageSeq = StageInfo.StageSeq;
                }
            }
            else if (StageInfo.GameDifficulty == 3)
            {
                if (GamePlayInfo.ScenarioMasterStageInfo.ProgressStageType < StageInfo.StageType ||
                    GamePlayInfo.ScenarioMasterStageInfo.ProgressStageType == StageInfo.StageType &&
                    GamePlayInfo.ScenarioMasterStageInfo.ProgressStageSeq < StageInfo.StageSeq)
                {
                    GamePlayInfo.ScenarioMasterStageInfo.ProgressStageType = StageInfo.StageType;
                    GamePlayInfo.ScenarioMasterStageInfo.ProgressStageSeq = StageInfo.StageSeq;
                }
            }
        }

        /// <summary>
        /// Tracks per-stage clear grade and remaining plays, but only for stages whose division is
        /// GAMBIT. It does not skip a clear grade of 0, so every reported play is counted.
        /// </summary>
        public void UpdateScenarioGameClearGrade(cgt_StageInfo StageInfo, int ClearGrade)
        {
            // Other divisions keep no per-stage entry at all.
            if (StageInfo.StageDivision != (int)StageDivision.GAMBIT)
            {
                return;
            }

            //GamePlayStatusInfo ScenarioGamePlayStatesdata 배열에 스테이지 정보가 있는지 없는지 확인 후
            //있으면 ClearGrade 등급에 따라 갱신
            //없으면 배열에 추가한다.
            int ScenarioGamePlayStatesCount = GamePlayInfo.ScenarioGamePlayStates.Count;
            int iScenarioGamePlayStatesCount = 0;
            for (iScenarioGamePlayStatesCount = 0; iScenarioGamePlayStatesCount < ScenarioGamePlayStatesCount; ++iScenarioGamePlayStatesCount)
            {
                if (GamePlayInfo.ScenarioGamePlayStates[iScenarioGamePlayStatesCount].StageType == StageInfo.StageType &&
                    GamePlayInfo.ScenarioGamePlayStates[iScenarioGamePlayStatesCount].StageSeq == StageInfo.StageSeq 
                    && GamePlayInfo.ScenarioGamePlayStates[iScenarioGamePlayStatesCount].StageDifficulty == StageInfo.GameDifficulty)
                {
                    // An existing entry loses one remaining play and keeps the higher of the
                    // stored and new grades; for example grade 2 with 3 plays left, reported with
                    // grade 1, becomes grade 2 with 2 plays left.
                    --GamePlayInfo.ScenarioGamePlayStates[iScenarioGamePlayStatesCount].PossiblePlayCount;
                    if (GamePlayInfo.ScenarioGamePlayStates[iScenarioGamePlayStatesCount].StageClearGrade < ClearGrade)
                    {
                        GamePlayInfo.ScenarioGamePlayStates[iScenarioGamePlayStatesCount].StageClearGrade = ClearGrade;
                    }
                    return;
                }
            }

            // A first play creates the entry with one play already used; for example a PlayLimit
            // of 3 gives PossiblePlayCount 2.
            ScenarioGamePlayStateData scenarioState = new ScenarioGamePlayStateData();
            scenarioState.StageType = StageInfo.StageType;
            scenarioState.StageSeq = StageInfo.StageSeq;
            scenarioState.StageDifficulty = StageInfo.GameDifficulty;
            scenarioState.StageClearGrade = ClearGrade;
            scenarioState.PossiblePlayCount = (int)(StageInfo.PlayLimit - 1);
            GamePlayInfo.ScenarioGamePlayStates.Add(scenarioState);
        }

        /// <summary>
        /// Restores each tracked stage's remaining plays to its table PlayLimit; entries whose
        /// stage is not found in the table keep their current count.
        /// </summary>
        public void ResetScenarioGamePlayCount()
        {
            int ScenarioGamePlayStatesCount = GamePlayInfo.ScenarioGamePlayStates.Count;
            int iScenarioGamePlayStatesCount = 0;
            for (iScenarioGamePlayStatesCount = 0; iScenarioGamePlayStatesCount < ScenarioGamePlayStatesCount; ++iScenarioGamePlayStatesCount)
            {
                ScenarioGamePlayStateData scenarioGamePlayState = GamePlayInfo.ScenarioGamePlayStates[iScenarioGamePlayStatesCount];
                cgt_StageInfo data = NxSingleton<HHArchetypeDataManager>.instance.GetStageInfo(MatchType.SCENARIO,
                    (StageType)scenarioGamePlayState.StageType, scenarioGamePlayState.StageSeq, scenarioGamePlayState.StageDifficulty);
                if (null != data)
                {
                    GamePlayInfo.ScenarioGamePlayStates[iScenarioGamePlayStatesCount].PossiblePlayCount = data.PlayLimit;
                }
            }
        }


        /// <summary>
        /// 유적 스테이지 오픈 여부 확인
        /// </summary>
        /// <param name="StageSeq"></param>
        public bool IsOpenedRuinStage(int StageSeq)
        {
            // A ruin stage is open up to one beyond the recorded progress; for example progress 4
            // opens sequences 5 and below but not 6, and any sequence of 1 or less is always open.
            GamePlayProgressStageInfo progressStageInfo = GamePlayInfo.RuinProgressStageInfo;
            if (progressStageInfo.ProgressStageSeq + 1 >= StageSeq)
            {
                return true;
            }

            return false;
        }

        public int GetRuinPlayCharHP(long OwnedCharInfoIdx)
        {
            // Returns -1 when no HP is recorded for the character; recorded values below 0 are
            // clamped, so a stored -20 reads as 0.
            int CharHP = -1;
            if(GamePlayInfo.RuinPlayCharStatus.TryGetValue(OwnedCharInfoIdx, out CharHP))
            {
                CharHP = Math.Max(0, CharHP);
            }
            return CharHP;
        }

        public void UpdateRuinPlayCharHP(long OwnedCharInfoIdx, int charHP )
        {
            // Overwrites an existing value or adds a new key; the stored value is not clamped.
            GamePlayInfo.RuinPlayCharStatus[OwnedCharInfoIdx] = charHP;
        }

        /// <summary>
        /// Passes sequence 0, which can never raise progress, so only the HP values are merged.
        /// </summary>
        public void UpdateRuinPlayCharHPs(Dictionary<long, int> CharHPs)
        {
            UpdateRuinPlayInfo(0, CharHPs);
        }

        /// <summary>
        /// Null or empty text changes nothing; otherwise the text is parsed with Newtonsoft.Json as
        /// a map of owned-character index to HP.
        /// </summary>
        public void UpdateRuinPlayCharHPs(string strCharHPs)
        {
            if (false == string.IsNullOrEmpty(strCharHPs))
            {
                var CharHPs = JsonConvert.DeserializeObject<Dictionary<long, int>>(strCharHPs);
                UpdateRuinPlayInfo(0, CharHPs);
            }
        }

        /// <summary>
        /// Merges a ruin result into the progress and HP state.
        /// </summary>
        public void UpdateRuinPlayInfo(int RuinStageSequence, Dictionary<long, int> CharHPs)
        {
            // Ruin progress only moves forward; a lower or equal sequence leaves it unchanged.
            if (GamePlayInfo.RuinProgressStageInfo.ProgressStageSeq < RuinStageSequence)
            {
                GamePlayInfo.RuinProgressStageInfo.ProgressStageSeq = RuinStageSequence;
            }

            // HP entries are merged key by key, so characters absent from CharHPs keep their
            // earlier values.
            var itr = CharHPs.GetEnumerator();
            while (itr.MoveNext())
            {
                GamePlayInfo.RuinPlayCharStatus[itr.Current.Key] = itr.Current.Value;
            }
        }



        #region Exit Process.
        /// <summary>
        /// Resets the session state for the next login; the dictionaries are rebuilt with the same
        /// keys and squad sizes as OnAwake so later lookups keep finding them.
        /// </summary>
        public void Clear()
        {

            // CurrentStage is reset to a fresh stage object here, so SetCurrentStage and
            // IsAlreadyPlayedStage keep working for the next login.
            CurrentStage = new HHStageInfo();

            UserInfo = null;
            PlayerInfo = new PlayerInfoData();

            // The item and friend lists are emptied in place rather than replaced, so references
            // held elsewhere see them empty.
            OwnedCharacter.Clear();
            OwnedCrestItem.Clear();
            EquippedCrestItem.Clear();
            OwnedInventoryItems.Clear();

            PlatformAppFriendsinfo.Clear();
            PlatformFriendsInfo.Clear();
            RecommendFriendData.Clear();
            InviteFriendsData.Clear();
            GameFriendsData.Clear();

            // Written through the shared singleton instance rather than through this object
            // directly.
            NxSingleton<HHNetworkPlayer>.instance.FrontendReturnScene = GAMEHUD_SCENE.NONE;

            GamePlayInfo = new GamePlayStatusInfo();

            // The four expedition keys are recreated with new, empty lists.
            _MyClientExpeditionInfos.Clear();
            _MyClientExpeditionInfos.Add(MatchType.SCENARIO, new List<ClientExpeditionInfo>());
            _MyClientExpeditionInfos.Add(MatchType.COOP, new List<ClientExpeditionInfo>());
            _MyClientExpeditionInfos.Add(MatchType.ARENA, new List<ClientExpeditionInfo>());
            _MyClientExpeditionInfos.Add(MatchType.LADDER, new List<ClientExpeditionInfo>());

            // Fresh squads of three, three, five and three empty members, matching OnAwake.
            _MainSquads.Clear();
            _MainSquads.Add(MatchType.SCENARIO, new SquadMemberInfo[3] { new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo() });
            _MainSquads.Add(MatchType.COOP, new SquadMemberInfo[3] { new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo() });
            _MainSquads.Add(MatchType.ARENA, new SquadMemberInfo[5] { new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo() });
            _MainSquads.Add(MatchType.LADDER, new SquadMemberInfo[3] { new SquadMemberInfo(), new SquadMemberInfo(), new SquadMemberInfo() });
        }
        #endregion

        /// <summary>
        /// Adds a reward to the first item with the same code, or else appends a new persistent
        /// item; the comparison is an exact, case-sensitive string match.
        /// </summary>
        public void UpdateOwnedInventoryItem(TreasureBoxRewardItemData RewardItemData)
        {
            // Here i holds the item count and Seq walks the indices.
            for (int i = OwnedInventoryItems.Count, Seq = 0; Seq < i; ++Seq)
            {
                if (string.Equals(OwnedInventoryItems[Seq].ItemCode, RewardItemData.RewardItemCode))
                {
                    OwnedInventoryItems[Seq].AccumulateCount += RewardItemData.RewardAmount;
                    return;
                }
            }

            OwnedPersistentItemInfo newInfo = new OwnedPersistentItemInfo();
            newInfo.OwnedPersistentItemInfoIdx = RewardItemData.OwnedItemInfoIdx;
            newInfo.ItemCode = RewardItemData.RewardItemCode;
            newInfo.AccumulateCount = RewardItemData.RewardAmount;

            // Only the EQUIP_COST, SUMMON_COST, GOLD and COIN reward types are copied into
            // ItemType; any other type leaves the new item's ItemType at its default.
            if (RewardItemData.RewardItemType == (int)InvenItemType.EQUIP_COST)
            {
                newInfo.ItemType = (int)InvenItemType.EQUIP_COST;
            }
            else if (RewardItemData.RewardItemType == (int)InvenItemType.SUMMON_COST)
            {
                newInfo.ItemType = (int)InvenItemType.SUMMON_COST;
            }
            else if (RewardItemData.RewardItemType == (int)InvenItemType.GOLD)
            {
                newInfo.ItemType = (int)InvenItemType.GOLD;
            }
            else if (RewardItemData.RewardItemType == (int)InvenItemType.COIN)
            {
                newInfo.ItemType = (int)InvenItemType.COIN;
            }


            OwnedInventoryItems.Add(newInfo);
        }

        /// <summary>
        /// Adds Count to the matching item's accumulated count, or else appends a base-type item
        /// built from the given values.
        /// </summary>
        public void UpdateOwnedInventoryItem(string ItemCode, long OwnedIdx, int ItemType, int Count)
        {
            for (int i = OwnedInventoryItems.Count, Seq = 0; Seq < i; ++Seq)
            {
                if (string.Equals(OwnedInventoryItems[Seq].ItemCode, ItemCode))
                {
                    OwnedInventoryItems[Seq].AccumulateCount += Count;
                    return;
                }
            }

            OwnedInventoryItemInfo newInfo = new OwnedInventoryItemInfo();
            newInfo.OwnedItemInfoIdx = OwnedIdx;
            newInfo.ItemType = ItemType;
            newInfo.ItemCode = ItemCode;
            newInfo.AccumulateCount = Count;

            OwnedInventoryItems.Add(newInfo);
        }

        /// <summary>
        /// Unlike the other two overloads, a matching item has its accumulated and used counts
        /// replaced, not added to; with no match, the given object itself is appended.
        /// </summary>
        public void UpdateOwnedInventoryItem(OwnedInventoryItemInfo newInventoryItem)
        {
            for (int i = OwnedInventoryItems.Count, Seq = 0; Seq < i; ++Seq)
            {
                if (string.Equals(OwnedInventoryItems[Seq].ItemCode, newInventoryItem.ItemCode))
                {
                    // Only the two counts are copied; the matching item's other fields keep their
                    // existing values.
                    OwnedInventoryItems[Seq].AccumulateCount = newInventoryItem.AccumulateCount;
                    OwnedInventoryItems[Seq].UsedCount = newInventoryItem.UsedCount;
                    return;
                }
            }

            OwnedInventoryItems.Add(newInventoryItem);
        }

        /// <summary>
        /// Adds to the used count of the first item with this code; an unknown code is ignored, and
        /// nothing checks the used count against the accumulated count.
        /// </summary>
        public void UsedOwnedInventoryItem(string ItemCode, int UsedCount)
        {
            for (int i = OwnedInventoryItems.Count, Seq = 0; Seq < i; ++Seq)
            {
                if (string.Equals(OwnedInventoryItems[Seq].ItemCode, ItemCode))
                {
                    OwnedInventoryItems[Seq].UsedCount += UsedCount;
                    return;
                }
            }
        }

        /// <summary>
        /// ShopInfo Set
        /// </summary>
        /// <param name="resShopInfo"></param>
        public void SetShopItemInfo(JSON resShopInfo)
        {
            // Rebuilds the shop listing from a response; the list object is reused across calls
            // once it has been created.
            if (null == ShopItemInfoData)
            {
                ShopItemInfoData = new List<LimitedShopItemInfoData>();
            }
            else
            {
                ShopItemInfoData.Clear();
            }

            // With no LimitedShopItemInfo key the list stays empty, while the period end date is
            // still read below.
            List<object> objs = resShopInfo["LimitedShopItemInfo"] as List<object>;
            if (null != objs)
            {
                for (int i = 0, size = objs.Count; i < size; ++i)
                {
                    JSON json = objs[i] as JSON;

                    LimitedShopItemInfoData tmpData = new LimitedShopItemInfoData()
                    {
                        ItemIdx = json.ToInt("ItemIdx"),
                        ViewCategory = json.ToInt("ViewCategory"),
                        ViewState = json.ToInt("ViewState"),
                        ViewOrder = json.ToInt("ViewOrder"),
                        ItemCode = json.ToString("ItemCode"),
                        RefCode = json.ToString("RefCode"),
                        ItemName = json.ToString("ItemName"),
                        CurrencyType = json.ToInt("CurrencyType"),
                        Price = json.ToInt("Price"),
                        PurchasingLimit = json.ToInt("PurchasingLimit") as int?,
                        PurchaseRewardItemType = json.ToInt("PurchaseRewardItemType"),
                        RewardAmount = json.ToInt("RewardAmount"),
                        ThumbImg = json.ToString("ThumbImg"),
                        Descriptions = json.ToString("Descriptions"),
                        IsPurchasable = json.ToBoolean("IsPurchasable")
                    };
                    ShopItemInfoData.Add(tmpData);
                }
            }

            // Any failure to read or convert PeriodEndDate, a missing field included, leaves the
            // end date at DateTime.MinValue instead of throwing.
            try
            {
                ShopItemPeriodEndDate = resShopInfo.ToString("PeriodEndDate").FromTimestamp();
            }
            catch
            {
                ShopItemPeriodEndDate = DateTime.MinValue;
            }
        }

        /// <summary>
        /// 상점 구매가능한 아이템 정보 리턴
        /// </summary>
        /// <param name="viewCategory"></param>
        /// <returns></returns>
        public List<LimitedShopItemInfoData> GetShopItemInfo(ViewCategory viewCategory)
        {
            // A category of 0 or below returns null; any other category returns a new list, which
            // is empty when nothing matches or no shop data is loaded.
            if ((int)viewCategory <= 0)
                return null;

            List<LimitedShopItemInfoData> tmpList = new List<LimitedShopItemInfoData>();

            // A null shop list is treated as empty, so the loop runs zero times.
            for (int i = 0, size = ShopItemInfoData == null ? 0 : ShopItemInfoData.Count; i < size; ++i)
            {
                if (ShopItemInfoData[i].ViewCategory == (int)viewCategory)
                {
                    tmpList.Add(ShopItemInfoData[i]);
                }
            }

            return tmpList;
        }

        /// <summary>
        /// 판매 ItemCode로 해당 정보 리턴
        /// </summary>
        /// <param name="ItemCode"></param>
        /// <returns></returns>
        public LimitedShopItemInfoData GetShopItemInfo(string ItemCode)
        {
            // Null or empty codes return null before searching; otherwise the first listing with
            // an exactly equal ItemCode is returned.
            if (string.IsNullOrEmpty(ItemCode))
                return null;

            for (int i = 0, size = ShopItemInfoData == null ? 0 : ShopItemInfoData.Count; i < size; ++i)
            {
                if (ShopItemInfoData[i].ItemCode.Equals(ItemCode))
                {
                    return ShopItemInfoData[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 판매 아이템 리스트 갱신
        /// </summary>
        /// <param name="LimitedShopItemInfo"></param>
        public void UpdateShopItemInfo(LimitedShopItemInfoData LimitedShopItemInfo)
        {
            // Replaces the first listing with the same ItemIdx; a listing whose ItemIdx is not
            // present is not added.
            for (int i = 0, size = ShopItemInfoData == null ? 0 : ShopItemInfoData.Count; i < size; ++i)
            {
                if (ShopItemInfoData[i].ItemIdx == LimitedShopItemInfo.ItemIdx)
                {
                    ShopItemInfoData[i] = LimitedShopItemInfo;
                    break;
                }
            }
        }
        #endregion
    }
}
