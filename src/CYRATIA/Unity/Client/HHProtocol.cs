/*
 * Request and response shapes for each call between the game client and its server, all nested
 * inside one container class. The shapes hold no logic, only data. A call starts with a login,
 * which returns a long SessionID. Most later requests carry that SessionID back. Every response
 * type derives from APIResponse, so every reply can carry a Fault. Each game mode follows enter,
 * start, end and leave steps, tied together by the EnterGameToken that the enter reply returns and
 * that the later requests of that mode carry.
 */
using System;
using System.Collections.Generic;
using CYRATIA.Managed;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;


//======================================================================================================
// (주의) 본 소스코드는 [서버-클라이언트 동기화를 위해] 서버-클라이언트에 동일하게 들어가는 부분 입니다.
//======================================================================================================
namespace CYRATIA.Unity.Client
{
    /// <summary>
    /// A container only: it declares nothing but nested types and one enum. Outside code names them
    /// as HHProtocol.X, so renaming or moving a nested type changes that name for every user on
    /// both ends of the connection.
    /// </summary>
    public class HHProtocol
    {
        //=======================
        //     Dedicated
        //=======================
        [Serializable] public class APIResponse
        {
            /// <summary>
            /// Every type in this class whose name ends in Response inherits this field, either
            /// directly or through LeaveGameResponse. Code that handles any reply can therefore
            /// read Fault without knowing the reply's concrete type. FaultData is declared
            /// elsewhere.
            /// </summary>
            public FaultData    Fault;
        }

        /// <summary>
        /// Hardware and platform details of the device, sent inside the join and login requests.
        /// JoinGuestRequest and LoginExternalRequest also carry DeviceUID and PlatformType at their
        /// top level. Those requests therefore send both values twice, once here and once beside
        /// this object.
        /// </summary>
        public class DeviceInfoData
        {
            public string   DeviceUID { get; set; }
            public int      PlatformType { get; set; }
            public string   Carrier { get; set; }
            public string   SimSN { get; set; }
            public string   IMEI { get; set; }
            public string   IMSI { get; set; }
            public string   DeviceID { get; set; }
            public string   DeviceSN { get; set; }
            public string   Brand { get; set; }
            public string   DeviceModel { get; set; }
            public string   OperatingSystem { get; set; }
            public string   Cpu { get; set; }
            public string   ProcessorType { get; set; }
            /// <summary>
            /// The int? members (memory sizes, shader level, SDK build) can arrive as null. Null is
            /// a different value from 0, so a reader must not treat a missing value as zero.
            /// </summary>
            public int?     SystemMemorySize { get; set; }
            public string   GraphicsDeviceName { get; set; }
            public string   GraphicsDeviceVersion { get; set; }
            public int?     GraphicsMemorySize { get; set; }
            public int?     GraphicsShaderLevel { get; set; }
            public int?     BuildVerSDK { get; set; }
        }


        //=================================================================
        //	(템플릿 - 변경 금지)
        //=================================================================
        [Serializable] public class TemplateAPIRequest
        {
            /// <summary>
            /// The fields cover one of each kind of member used in the messages below: int, long,
            /// double, string, DateTime, a list and an int-keyed dictionary.
            /// </summary>
            public int iFiled;
            public long i64Field;
            public double dField;
            public string strField;
            public DateTime dtField;
            public List<string> listField;
            public Dictionary<int, string> dicField;
        }

        /// <summary>
        /// Mirrors TemplateAPIRequest field for field and adds the inherited Fault. The reply side
        /// of the template therefore shows how a response wraps the same data kinds.
        /// </summary>
        [Serializable] public class TemplateAPIResponse : APIResponse
        {
            public int iFiled;
            public long i64Field;
            public double dField;
            public string strField;
            public DateTime dtField;
            public List<string> listField;
            public Dictionary<int, string> dicField;
        }


        /// <summary>
        /// The only parameter, Exp, is declared as Int64, which is the same type as the long used
        /// for ServerExp in AuthResponse.
        /// </summary>
        [Serializable] public class AuthRequest
        {
            //=============================================================
            //	(컨텐츠 요청 파라미터)
            //=============================================================
            public Int64 Exp;
        }

        [Serializable] public class AuthResponse : APIResponse
        {
            /// <summary>
            /// ServerExp is a long, like the Exp the request sends. The version strings and
            /// PatchURL that follow are plain text that the receiver reads as it is.
            /// </summary>
            public long     ServerExp { get; set; }
            public string   ClientVer { get; set; }
            public string   PatchVer { get; set; }
            public string   PatchURL { get; set; }
        }

        /// <summary>
        /// Asks for a guest account. There is no SessionID yet, so the device identity is the only
        /// input. The GuestID it returns is the value DivertAccountRequest takes later.
        /// </summary>
        public class JoinGuestRequest
        {
            public DeviceInfoData   DeviceInfo { get; set; }
            public string           DeviceUID { get; set; }
            public int              PlatformType { get; set; }
        }

        public class JoinGuestResponse : APIResponse
        {
            /// <summary>
            /// A string identifier, unlike the long SessionID that login returns. A guest join
            /// alone gives no session; a login call still has to follow.
            /// </summary>
            public string GuestID { get; set; }
        }


        //==============================================================================================
		// (SecretKey 및 SessionID 필요없음)
		//==============================================================================================
        [Serializable] public class LoginInternalRequest
        {
            /// <summary>
            /// ID and PWD travel as plain string properties of the request object. This type has no
            /// PlatformType, unlike JoinGuestRequest and LoginExternalRequest.
            /// </summary>
            public string           ID { get; set; }
            public string           PWD { get; set; }
            public string           DeviceUID { get; set; }
            public DeviceInfoData   DeviceInfo { get; set; }
        }

        [Serializable] public class LoginInternalResponse : APIResponse
        {
            /// <summary>
            /// The session value that later requests send back in their own SessionID field.
            /// TutorialStatus comes back with it, so the client learns both from one reply.
            /// </summary>
            public long SessionID { get; set; }
            public int TutorialStatus { get; set; }
        }

        /// <summary>
        /// External login sends an ExternalID together with SocialPlatformType and JoinType, all as
        /// ints or strings whose meaning is set elsewhere. The reply has the same two members as
        /// LoginInternalResponse.
        /// </summary>
        public class LoginExternalRequest
        {
            public DeviceInfoData   DeviceInfo { get; set; }
            public string           DeviceUID { get; set; }
            public int              PlatformType { get; set; }
            public int              SocialPlatformType { get; set; }
            public string           ExternalID { get; set; }
            public int              JoinType { get; set; }
        }

        public class LoginExternalResponse : APIResponse
        {
            public long SessionID { get; set; }
            public int TutorialStatus { get; set; }
        }

        /// <summary>
        /// Has exactly the same four members as LoginInternalRequest, and its reply has the same
        /// members as the other login replies. Only the type itself tells the two calls apart.
        /// </summary>
        public class LoginExternalGuestRequest
        {
            public string           ID { get; set; }
            public string           PWD { get; set; }
            public string           DeviceUID { get; set; }
            public DeviceInfoData   DeviceInfo { get; set; }
        }

        [Serializable] public class LoginExternalGuestResponse : APIResponse
        {
            public long SessionID { get; set; }
            public int TutorialStatus { get; set; }
        }
        
        [Serializable] public class LogoutRequest
        {
            /// <summary>
            /// The session to close. The reply repeats a SessionID, so the caller can match the
            /// reply against the session it asked to end.
            /// </summary>
            public long SessionID { get; set; }
        }

        [Serializable] public class LogoutResponse : APIResponse
        {
            public long SessionID { get; set; }
        }
        
        /// <summary>
        /// The internal and external versions of this call carry identical members on both sides: a
        /// SessionID in, a bool Unsuspended out.
        /// </summary>
        public class UnsuspendAccountInternalRequest
        {
            public long SessionID { get; set; }
        }

        public class UnsuspendAccountInternalResponse : APIResponse
        {
            public bool Unsuspended { get; set; }
        }

        public class UnsuspendAccountExternalRequest
        {
            public long SessionID { get; set; }
        }
        
        public class UnsuspendAccountExternalResponse : APIResponse
        {
            public bool Unsuspended { get; set; }
        }

        public class CreateNickNameRequest
        {
            public long SessionID { get; set; }
            public string NickName { get; set; }
        }
        
        /// <summary>
        /// The nickname check result comes back as an int status code, not a bool. A caller must
        /// compare it against the codes the server defines rather than test it for truth.
        /// </summary>
        public class CreateNickNameResponse : APIResponse
        {
            public int ValidateNickNameStatus { get; set; }
        }

        /// <summary>
        /// The internal and external refresh calls have the same shape. Each takes the current
        /// SessionID and returns a SessionID, which the caller should use in later requests in
        /// place of the old one.
        /// </summary>
        public class RefreshSessionInternalRequest
        {
            public long SessionID { get; set; }
        }
        
        public class RefreshSessionInternalResponse : APIResponse
        {
            public long SessionID { get; set; }
        }
        
        public class RefreshSessionExternalRequest
        {
            public long SessionID { get; set; }
        }
        
        public class RefreshSessionExternalResponse : APIResponse
        {
            public long SessionID { get; set; }
        }

        /// <summary>
        /// Links a guest account, named by the GuestID from JoinGuestResponse, to an external
        /// identity. It sends no SessionID, and the reply carries nothing but Fault.
        /// </summary>
        public class DivertAccountRequest
        {
            public string GuestID { get; set; }
            public int SocialPlatformType { get; set; }
            public string ExternalID { get; set; }
        }

        public class DivertAccountResponse : APIResponse
        {
        }

        /// <summary>
        /// One of the few requests with no SessionID, so notices can be fetched before any login.
        /// </summary>
        [Serializable] public class NoticeRequest
        {
            //none
        }

        [Serializable] public class NoticeInfo
        {
            public long     Idx { get; set; }
            public int      NoticeType { get; set; }
            public string   Title { get; set; }
            public string   Descriptions { get; set; }
            public string   URL { get; set; }
            public DateTime RegDate { get; set; }
        }

        [Serializable] public class NoticeResponse : APIResponse
        {
            /// <summary>
            /// Notices come grouped as lists under int keys. Each NoticeInfo also carries its own
            /// NoticeType, so a reader can group by either one.
            /// </summary>
            public Dictionary<int, List<NoticeInfo>> NoticeInfoData;
        }

        /// <summary>
        /// Like NoticeRequest it has no members and no SessionID, so the static tables can be
        /// loaded before any login.
        /// </summary>
        [Serializable] public class ConstDataRequest
        {
            //none
        }

        /// <summary>
        /// Static game tables sent in one reply. Each list mirrors one data table, and both sides
        /// must agree on the element types in Telnolor.HiddenHeart.
        /// </summary>
        [Serializable] public class ConstDataData
        {
            /// <summary>
            /// Only one localized text list is declared, the one with the _KO suffix. Any other
            /// language would need its own property here on both ends.
            /// </summary>
            public List<cgt_LocalizedText>              LocalizedText_KO { get; set; }
            public List<cgt_CharacterInfo>              CharacterInfo { get; set; }
            public List<cgt_CharacterSkillInfo>         CharacterSkillInfo { get; set; }
            public List<cgt_ClientCharacterInfo>        ClientCharacterInfo { get; set; }
            public List<cgt_FamilyInfo>                 FamilyInfo { get; set; }
            public List<cgt_PawnSoundGroup>             PawnSoundGroup { get; set; }
            public List<cgt_WeaponInfo>                 WeaponInfo { get; set; }
            public List<cgt_ImpactEffect>               ImpactEffect { get; set; }
            public List<cgt_SkillInfo>                  SkillInfo { get; set; }
            public List<cgt_CuriousSkillClassMappingInfo> CuriousSkillClassMappingInfo { get; set; }
            public List<cgt_SkillSpecialMoveInfo>       SkillSpecialMoveInfo { get; set; }
            public List<cgt_ProjectileAssetInfo>        ProjectileAssetInfo { get; set; }
            public List<cgt_ProjectileArchetype>        ProjectileArchetype { get; set; }
            public List<cgt_ShopItemInfo>               ShopItemInfo { get; set; }
            public List<cgt_StageInfo>                  StageInfo { get; set; }
            public List<cgt_PremiumCharInfo>            PremiumCharInfo { get; set; }
            public List<cgt_CharacterLevelGrowthStat>   CharacterLevelGrowthStat { get; set; }
            public List<cgt_CrestEnchantInfo>           CrestEnchantInfo { get; set; }
            public List<cgt_CrestEnchantMiscInfo>       CrestEnchantMiscInfo { get; set; }
            public List<cgt_CrestCompoundInfo>          CrestCompoundInfo { get; set; }
            public List<cgt_CrestFormChangeInfo>        CrestFormChangeInfo { get; set; }
            public List<cgt_CharacterPromotionInfo>     CharacterPromotionInfo { get; set; }
            public List<cgt_ItemNavigationInfo>         ItemNavigationInfo { get; set; }
            public List<cgt_PlayPersistentItemInfo>     PlayPersistentItemInfo { get; set; }
            public List<cgt_PlayConsumableItemInfo>     PlayConsumableItemInfo { get; set; }
            public List<cgt_OpenGameTypeConstraint>     OpenGameTypeConstraint { get; set; }
            public List<cgt_ChargePlayTicketConstraint> ChargePlayTicketConstraint { get; set; }
            public List<cgt_GameFixedData>              GameFixedData { get; set; }
            public List<cgt_UserPortraitInfo>           CharacterPortraitInfo { get; set; }
            public List<cgt_GamePlayLevelExp>           GamePlayLevelExp { get; set; }
            public List<cgt_ArenaRewardInfo>            ArenaRewardInfo { get; set; }
        }

        [Serializable] public class ConstDataResponse : APIResponse
        {
            /// <summary>
            /// A public field rather than a property, like NoticeInfoData. Any serializer that
            /// handles only properties, or only fields, would treat it differently from the
            /// property-based members nearby.
            /// </summary>
            public ConstDataData ConstData;
        }

        [Serializable] public class UserInfoRequest
        {
            /// <summary>
            /// Also a public field, while most requests in this class declare SessionID as an
            /// auto-property.
            /// </summary>
            public long SessionID;
        }

        /// <summary>
        /// The account-level part of the user info reply. TutorialStatus also comes back in each
        /// login reply, so the two values should agree.
        /// </summary>
        [Serializable] public class UserInfoData
        {
            public long UserInfoIdx { get; set; }
            public string NickName { get; set; }
            public int TutorialStatus { get; set; }
            public int AttendType { get; set; }
            public int Portrait { get; set; }
            public int PortraitBoard { get; set; }
        }
        
        /// <summary>
        /// One owned character with its full stat line. Stats are ints except RESI, CRI, AGI and
        /// CDMG, which are floats. OwnedCharInfoIdx is the long key that expedition, equip and
        /// match-result messages use to refer to this character.
        /// </summary>
        [Serializable] public class OwnedCharInfo
        {
            public long OwnedCharInfoIdx { get; set; }
            public int CID { get; set; }
            public int Class { get; set; }
            public int Grade { get; set; }
            public int Level { get; set; }
            public int EXP { get; set; }
            public int HP { get; set; }
            public int HPA { get; set; }
            public int HPR { get; set; }
            public int STR { get; set; }
            public int DEX { get; set; }
            public int WIS { get; set; }
            public int PDEF { get; set; }
            public int MDEF { get; set; }
            public float RESI { get; set; }
            public float CRI { get; set; }
            public float AGI { get; set; }
            public int ASPD { get; set; }
            public float CDMG { get; set; }
            public int ATK { get; set; }
            public int CrestFrameType { get; set; }
            /// <summary>
            /// Kept as one string, so the outer serializer passes it through untouched. The
            /// receiver must decode it in a second step. ExpeditionChar carries the same string but
            /// not the four fixed crest slots below.
            /// </summary>
            public string CrestItemSlotIdxDicJson { get; set; }
            public int ExceptOwnedItemState { get; set; }
            /// <summary>
            /// Four fixed crest slots, each pairing a long item index with an int slot index. An
            /// unset slot arrives as 0 in both, because these are value types with no null.
            /// </summary>
            public long CrestItem1 { get; set; }
            public int CrestItem1SlotIdx { get; set; }
            public long CrestItem2 { get; set; }
            public int CrestItem2SlotIdx { get; set; }
            public long CrestItem3 { get; set; }
            public int CrestItem3SlotIdx { get; set; }
            public long CrestItem4 { get; set; }
            public int CrestItem4SlotIdx { get; set; }
        }

        /// <summary>
        /// The persistent item list and the consumable item list have the same five members; only
        /// the type and the name of the index member differ. Both record AccumulateCount and
        /// UsedCount as separate values rather than a single remaining count.
        /// </summary>
        [Serializable] public class OwnedPersistentItemInfo
        {
            public long   OwnedPersistentItemInfoIdx { get; set; }
            public int    ItemType { get; set; }
            public string ItemCode { get; set; }
            public int    AccumulateCount { get; set; }
            public int    UsedCount { get; set; }
        }

        public class OwnedConsumableItemInfo
        {
            public long   OwnedConsumableItemInfoIdx { get; set; }
            public int    ItemType { get; set; }
            public string ItemCode { get; set; }
            public int    AccumulateCount { get; set; }
            public int    UsedCount { get; set; }
        }

        /// <summary>
        /// Returned inside UserInfoResponse. AttendType also appears in UserInfoData and in
        /// DailyAttendResponse.
        /// </summary>
        public class AttendInfo
        {
            public bool IsDailyFirstLogin { get; set; }
            public int  AttendType { get; set; }
            public int  MonthlyAttendCount { get; set; }
        }

        /// <summary>
        /// Places one owned character (OwnedCharInfoIdx and CID) at an EquipSlotIdx.
        /// UserInfoResponse returns separate lists of these for the scenario, COOP and arena modes.
        /// </summary>
        public class ExpeditionInfoData
        {
            public long OwnedCharInfoIdx { get; set; }
            public int  EquipSlotIdx { get; set; }
            public int  CID { get; set; }
        }

        /// <summary>
        /// One step of a ruin sequence. RuinGamePlayStatusInfoData does not hold these as a typed
        /// list; it holds them in the string RuinGamePlayStageInfoJson, which the reader must
        /// decode itself.
        /// </summary>
        public class RuinGamePlayStageInfoData
        {
            public int Sequence { get; set; }
            public int StageType { get; set; }
            public int StageSeq { get; set; }
        }

        public class RuinGamePlayStatusInfoData
        {
            public bool   IsDailyFirstPlay { get; set; }
            /// <summary>
            /// Both this member and GamePlayStateJson are strings, so their inner structure is not
            /// checked when the message is read.
            /// </summary>
            public string RuinGamePlayStageInfoJson { get; set; }
            public int    ProgressStageType { get; set; }
            public int    ProgressStageSeq { get; set; }
            public string GamePlayStateJson { get; set; }
        }

        /// <summary>
        /// The progress of one scenario stage at one difficulty. ScenarioGamePlayStatus wraps a
        /// list of these, while the status info type below stores its state as a string instead.
        /// </summary>
        public class ScenarioGamePlayStateData
        {
            public int  StageType { get; set; }
            public int  StageSeq { get; set; }
            public int  StageDifficulty { get; set; }
            public int  StageClearGrade { get; set; }
            public int  PossiblePlayCount { get; set; }
        }

        public class ScenarioGamePlayStatus
        {
            public List<ScenarioGamePlayStateData> ScenarioGamePlayState { get; set; }
        }

        /// <summary>
        /// Keeps a separate StageType/StageSeq pair for each of three difficulties: Normal, Hard
        /// and Master. A maintainer adding a difficulty must add a pair here.
        /// </summary>
        public class ScenarioGamePlayStatusInfoData
        {
            public int    ProgressNormalStageType { get; set; }
            public int    ProgressNormalStageSeq { get; set; }
            public int    ProgressHardStageType { get; set; }
            public int    ProgressHardStageSeq { get; set; }
            public int    ProgressMasterStageType { get; set; }
            public int    ProgressMasterStageSeq { get; set; }
            public string GamePlayStateJson { get; set; }
        }

        /// <summary>
        /// The main snapshot after login: account, player, characters, three expedition lists,
        /// scenario progress, crest items, persistent and consumable items, attendance and two
        /// remaining-ad counters.
        /// </summary>
        [Serializable] public class UserInfoResponse : APIResponse
        {
            public UserInfoData                  UserInfo { get; set; }
            public PlayerInfoData                PlayerInfo { get; set; }
            public List<OwnedCharInfo>           OwnedCharacter { get; set; }
            public List<ExpeditionInfoData>      ScenarioExpedition { get; set; }
            public List<ExpeditionInfoData>      COOPExpedition { get; set; }
            public List<ExpeditionInfoData>      ArenaExpedition { get; set; }
            public ScenarioGamePlayStatusInfoData    ScenarioGamePlayStatusInfo { get; set; }
            public List<OwnedCrestItemInfoData>  OwnedCrestItemInfo { get; set; }
            public List<OwnedPersistentItemInfo> OwnedPersistentItem { get; set; }
            public List<OwnedConsumableItemInfo> OwnedConsumableItem { get; set; }
            public AttendInfo                    AttendInfoData { get; set; }
            public int                           RemainingDailyADCount { get; set; }
            public int                           RemainingPurchaseADCount { get; set; }
        }
        
        /// <summary>
        /// Currencies and ticket state for the player. GameMoney and GameCash are long; the other
        /// counts are int. Many purchase, sell and reward replies return a fresh copy of this
        /// object so the client can replace what it shows in one step.
        /// </summary>
        public class PlayerInfoData
        {
            public int      PlayerLevel { get; set; }
            public int      PlayerExp { get; set; }
            public long     GameMoney { get; set; }
            public long     GameCash { get; set; }
            public int      ShoesPlayTicket { get; set; }
            /// <summary>
            /// When no date is set, a DateTime member holds DateTime.MinValue, since the type
            /// cannot be null. The same holds for every DateTime member in this class.
            /// </summary>
            public DateTime ShoesTicketNextChargeDate { get; set; }
            public int      MedalPlayTicket { get; set; }
            public int      CrestItemInventorySlots { get; set; }
            public int      Friendship { get; set; }
            public int      ArenaPoint { get; set; }
        }

        public class PlayerInfoRequest
        {
            public long SessionID { get; set; }
        }

        public class PlayerInfoResponse : APIResponse
        {
            /// <summary>
            /// A public field, while the other replies that carry PlayerInfo declare it as a
            /// property.
            /// </summary>
            public PlayerInfoData PlayerInfo;
        }


        public class StageClearResultData
        {
            private int StageSeq { get; set; }
            private int MatchResultGrader { get; set; }
            private int MatchResultTime { get; set; }
        }

        /// <summary>
        /// Asks for clear results filtered by the int MatchType and StageType. The reply lists
        /// StageClearResultData entries.
        /// </summary>
        public class StageClearInfoRequest
        {
            public int  MatchType { get; set; }
            public int  StageType { get; set; }
            public long SessionID { get; set; }
        }

        public class StageClearInfoResponse : APIResponse
        {
            public List<StageClearResultData> StageMatchResult { get; set; }
        }
        
        /// <summary>
        /// Describes one character's slot move: BeforeEquipSlotIdx and AfterEquipSlotIdx are both
        /// given, along with the character's index, CID and Class.
        /// </summary>
        public class OrganizeExpeditionInfoData
        {
            public int  BeforeEquipSlotIdx { get; set; }
            public int  AfterEquipSlotIdx { get; set; }
            public long OwnedCharInfoIdx { get; set; }
            public int  CID { get; set; }
            public int  Class { get; set; }
        }
        
        /// <summary>
        /// Sends a list of moves in one request, and the reply gives back a single bool for the
        /// whole batch rather than one result per entry.
        /// </summary>
        public class OrganizeExpeditionRequest
        {
            public long SessionID { get; set; }
            public List<OrganizeExpeditionInfoData> OrganizeExpeditionInfo { get; set; }
        }

        public class OrganizeExpeditionResponse : APIResponse
        {
            public bool IsEquiped { get; set; }
        }
        
        /// <summary>
        /// The reply returns only the ticket members of PlayerInfoData: ShoesPlayTicket,
        /// ShoesTicketNextChargeDate and MedalPlayTicket. The caller has to merge them into the
        /// player data it already holds.
        /// </summary>
        [Serializable] public class RefreshPlayTicketRequest
        {
            public long SessionID { get; set; }
        }

        public class RefreshPlayTicketResponse : APIResponse
        {
            public int      ShoesPlayTicket { get; set; }
            public DateTime ShoesTicketNextChargeDate { get; set; }
            public int      MedalPlayTicket { get; set; }
        }

        /// <summary>
        /// The first step of an in-app purchase. The date goes out as a string, not a DateTime, so
        /// its format is whatever the sender writes.
        /// </summary>
        public class ShopIAPItemPurchaseRequest
        {
            public long   SessionID { get; set; }
            public int    MarketType { get; set; }
            public string ItemCode { get; set; }
            public string PurchaseDate { get; set; }
        }
        
        public class ShopIAPItemPurchaseResponse : APIResponse
        {
            /// <summary>
            /// The token that ShopIAPItemVerifyRequest.RequestPurchaseToken must carry back. It
            /// ties the verify step to this purchase request.
            /// </summary>
            public long RequestPurchaseToken { get; set; }
        }
        
        /// <summary>
        /// The second step of an in-app purchase. It sends the token from the first step together
        /// with the purchase data and signature as opaque strings.
        /// </summary>
        public class ShopIAPItemVerifyRequest
        {
            public long   SessionID { get; set; }
            public int    MarketType { get; set; }
            public long RequestPurchaseToken { get; set; }
            public string IAPPurchaseData { get; set; }
            public string IAPPurchaseSignature { get; set; }
        }
        
        /// <summary>
        /// The reward shape shared by ShopItemPurchaseResponse and ReceiptAdsItemResponse: item
        /// type, code, amount, owned index, an optional crest object and the updated PlayerInfo.
        /// Keep the three in step if the shape changes.
        /// </summary>
        public class ShopIAPItemVerifyResponse : APIResponse
        {
            public int    ItemType { get; set; }
            public string ItemCode { get; set; }
            public int    Amount { get; set; }
            public long   OwnedInfoIdx { get; set; }
            public OwnedCrestItemInfoData OwnedCrestItemInfo { get; set; }
            public PlayerInfoData PlayerInfo { get; set; }
        }

        /// <summary>
        /// An in-game shop purchase. The item is named twice, by the int ItemIdx and by the string
        /// ItemCode, plus the ViewCategory it was shown under.
        /// </summary>
        public class ShopItemPurchaseRequest
        {
            public long   SessionID { get; set; }
            public int    ItemIdx { get; set; }
            public string ItemCode { get; set; }
            public int    ViewCategory { get; set; }
        }
        
        public class ShopItemPurchaseResponse : APIResponse
        {
            public int    ItemType { get; set; }
            public string ItemCode { get; set; }
            public int    Amount { get; set; }
            public long   OwnedInfoIdx { get; set; }
            public OwnedCrestItemInfoData OwnedCrestItemInfo { get; set; }
            public PlayerInfoData PlayerInfo { get; set; }
        }
        
        /// <summary>
        /// SellItemCount is sent beside the list of owned item indexes rather than being derived
        /// from the list's length.
        /// </summary>
        public class SellOwnedItemRequest
        {
            public long SessionID { get; set; }
            public int  SellItemType { get; set; }
            public int  SellItemCount { get; set; }
            public List<long> SellOwnedItemInfo { get; set; }
        }
        
        /// <summary>
        /// RewardAmount is an int, while PlayerInfo holds currencies as long, so a single sale
        /// reward is limited to the int range.
        /// </summary>
        public class SellOwnedItemResponse : APIResponse
        {
            public int ItemType { get; set; }
            public int RewardAmount { get; set; }
            public PlayerInfoData PlayerInfo { get; set; }
        }
        
        /// <summary>
        /// Buys more inventory space. The reply gives BeforeSlots and AfterSlots, so the caller can
        /// show the gain. For example, 30 before and 40 after means 10 slots were added.
        /// </summary>
        public class ShopInventoryPurchaseRequest
        {
            public long   SessionID { get; set; }
            public int    InventoryType { get; set; }
            public int    ItemIdx { get; set; }
            public string ItemCode { get; set; }
        }

        public class ShopInventoryPurchaseResponse : APIResponse
        {
            public int BeforeSlots { get; set; }
            public int AfterSlots { get; set; }
            public int CurrentSlotPack { get; set; }
            public PlayerInfoData PlayerInfo { get; set; }
        }
        
        /// <summary>
        /// One limited-time shop entry with its view placement, price, reward and purchase flag.
        /// </summary>
        public class LimitedShopItemInfoData
        {
            public int   ItemIdx { get; set; }
            public int   ViewCategory { get; set; }
            public int   ViewState { get; set; }
            public int   ViewOrder { get; set; }
            public string ItemCode { get; set; }
            public string RefCode { get; set; }
            public string ItemName { get; set; }
            public int   CurrencyType { get; set; }
            public int   Price { get; set; }
            /// <summary>
            /// Null and 0 are different values here, since the type is int?. A reader must not
            /// treat a missing limit as a limit of zero.
            /// </summary>
            public int?  PurchasingLimit { get; set; }
            public int   PurchaseRewardItemType { get; set; }
            public int   RewardAmount { get; set; }
            public string ThumbImg { get; set; }
            public string Descriptions { get; set; }
            public bool   IsPurchasable { get; set; }
        }

        public class LimitedShopItemInfoRequest
        {
            public long SessionID { get; set; }
        }

        public class LimitedShopItemInfoResponse : APIResponse
        {
            private List<LimitedShopItemInfoData> LimitedShopItemInfo { get; set; }
            /// <summary>
            /// The sale window as two DateTime values. Each is DateTime.MinValue when unset.
            /// </summary>
            public DateTime PeriodStartDate { get; set; }
            public DateTime PeriodEndDate { get; set; }
        }

        /// <summary>
        /// Five fixed character slots rather than a list. With three characters, OwnedCharInfoIdx4
        /// and OwnedCharInfoIdx5 stay 0.
        /// </summary>
        public class PunitiveExpeditionInfoData
        {
            public long OwnedCharInfoIdx1 { get; set; }
            public long OwnedCharInfoIdx2 { get; set; }
            public long OwnedCharInfoIdx3 { get; set; }
            public long OwnedCharInfoIdx4 { get; set; }
            public long OwnedCharInfoIdx5 { get; set; }
        }
        
        /// <summary>
        /// Fetches the five-slot lineup for one MatchType. The reply repeats MatchType, so the
        /// caller can match it to the request.
        /// </summary>
        public class GetExpeditionInfoRequest
        {
            public long SessionID { get; set; }
            public int  MatchType { get; set; }
        }

        public class GetExpeditionInfoResponse : APIResponse
        {
            public int MatchType { get; set; }
            public PunitiveExpeditionInfoData OrganizeExpeditionInfo { get; set; }
        }
        
        /// <summary>
        /// Page-based matchmaking: the request names a page index, and the reply gives a TotalCount
        /// beside that page's MatchSet of ExpeditionUser entries.
        /// </summary>
        public class MatchExpeditionRequest
        {
            public long SessionID { get; set; }
            public int  MatchType { get; set; }
            public int  RequestPageIdx { get; set; }
        }

        public class MatchExpeditionResponse : APIResponse
        {
            public int TotalCount { get; set; }
            public List<ExpeditionUser> MatchSet { get; set; }
        }

        /// <summary>
        /// Each notice pairs an int code with a message. The reply holds a list, so several notices
        /// can come back for one MatchType.
        /// </summary>
        public class NotifyEnterGameInfoData
        {
            public int NotifyEnterGameCode { get; set; }
            public string NotifyEnterGameMessage { get; set; }
        }

        public class NotifyEnterGameRequest
        {
            public long SessionID { get; set; }
            public int  MatchType { get; set; }
        }

        public class NotifyEnterGameResponse : APIResponse
        {
            public List<NotifyEnterGameInfoData> NotifyEnterGameData { get; set; }
        }

        /// <summary>
        /// A character as sent into a match. It has the same stat members as OwnedCharInfo plus
        /// EquipSlotIdx, but not the four fixed crest slots or ExceptOwnedItemState.
        /// </summary>
        public class ExpeditionChar
        {
            public long OwnedCharInfoIdx { get; set; }
            public int  EquipSlotIdx { get; set; }
            public int  CID { get; set; }
            public int  Class { get; set; }
            public int  Grade { get; set; }
            public int  Level { get; set; }
            public int  EXP { get; set; }
            public int  HP { get; set; }
            public int  STR { get; set; }
            public int  DEX { get; set; }
            public int  WIS { get; set; }
            public int  PDEF { get; set; }
            public int  MDEF { get; set; }
            public float RESI { get; set; }
            public float CRI { get; set; }
            public float AGI { get; set; }
            public int  ASPD { get; set; }
            public float CDMG { get; set; }
            public int  ATK { get; set; }
            public int  HPA { get; set; }
            public int  HPR { get; set; }
            public int  CrestFrameType { get; set; }
            public string  CrestItemSlotIdxDicJson { get; set; }
        }

        /// <summary>
        /// One user's lineup: user index and nickname plus their ExpeditionChar list. The COOP,
        /// arena and tutorial enter requests send lists of these, and matchmaking and several enter
        /// replies return them.
        /// </summary>
        public class ExpeditionUser
        {
            public long UserInfoIdx { get; set; }
            public string NickName { get; set; }
            public List<ExpeditionChar> ExpeditionChars { get; set; }
        }

        /// <summary>
        /// Names one item bought on entry by both ItemIdx and ItemCode. The enter replies return
        /// the bought entries as a plain list of strings instead.
        /// </summary>
        public class EnterPurchaseItemData
        {
            public int    ItemIdx { get; set; }
            public string ItemCode { get; set; }
        }

        /// <summary>
        /// Enter is the first of the four scenario steps. It names the stage by StageInfoIdx as
        /// well as by StageType and StageSeq.
        /// </summary>
        [Serializable] public class EnterScenarioGameRequest
        {
            public long         SessionID { get; set; }
            public int          StageInfoIdx { get; set; }
            public int          StageType { get; set; }
            public int          StageSeq { get; set; }
            public int          GameDifficulty { get; set; }
            public List<EnterPurchaseItemData> EnterPurchaseItem { get; set; }
        }

        [Serializable] public class EnterScenarioGameResponse : APIResponse
        {
            /// <summary>
            /// The token each later scenario request carries in its own EnterGameToken field:
            /// start, end, leave and retry.
            /// </summary>
            public long                 EnterGameToken { get; set; }
            public HHGridMapData2       GridMapData { get; set; }
            public string               OpenendedVariable { get; set; }
            public List<ExpeditionChar> ExpeditionCharData { get; set; }
            public List<string> EnterPurchaseItem { get; set; }
        }

        /// <summary>
        /// Carries only the session and the token from the enter reply. Like the other start and
        /// end requests, both are public fields rather than properties.
        /// </summary>
        [Serializable]
		public class StartScenarioMatchRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long    SessionID;
            public long    EnterGameToken;
		}

		/// <summary>
		/// Only Fault comes back, unlike the ruin and arena start replies, which also return
		/// EnterGameToken.
		/// </summary>
		[Serializable]
		public class StartScenarioMatchResponse : APIResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
		}
		
        /// <summary>
        /// Sends the same two values as the start request, again as public fields.
        /// </summary>
        [Serializable]
		public class EndScenarioMatchRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long    SessionID;
            public long    EnterGameToken;
		}

		[Serializable]
		public class EndScenarioMatchResponse : APIResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
		}

        /// <summary>
        /// The per-character outcome of a match. PlayRewardExp is the gain, and the Reflect members
        /// carry the resulting level, exp and stats, matched to the character by OwnedCharInfoIdx.
        /// </summary>
        public class MatchResultData
        {
			public long OwnedCharInfoIdx { get; set; }
			public int  PlayRewardExp { get; set; }
			public int  ReflectExp { get; set; }
			public int  ReflectLevel { get; set; }
			public int  ReflectHP { get; set; }
			public int  ReflectSTR { get; set; }
			public int  ReflectDEX { get; set; }
			public int  ReflectWIS { get; set; }
			public int  ReflectPDEF { get; set; }
			public int  ReflectMDEF { get; set; }
			public float ReflectCRI { get; set; }
			public float ReflectRESI { get; set; }
			public int  ReflectATK { get; set; }
        }

        /// <summary>
        /// One reward from one treasure box, keyed by the box's long UID. The leave requests send
        /// their box UIDs back as List of long in TreasureBoxUIDData.
        /// </summary>
        public class TreasureBoxRewardItemData
        {
            public long TreasureBoxUID { get; set; }
            public int RewardItemType { get; set; }
            public string RewardItemCode { get; set; }
            public int RewardAmount { get; set; }
            public long OwnedItemInfoIdx { get; set; }
        }
        
        /// <summary>
        /// The common reply of every leave call: clear grade, exp and gold, box rewards, crest
        /// items gained, per-character results and fresh PlayerInfo. The scenario, COOP, ruin,
        /// tutorial and arena leave replies derive from it.
        /// </summary>
        public class LeaveGameResponse : APIResponse
        {
            public int               ClearGrade { get; set; }
            public int              ClearExp { get; set; }
            public int              ClearGold { get; set; }
            public List<TreasureBoxRewardItemData> TreasureBoxRewardItem { get; set; }
            /// <summary>
            /// Gained crest items come as a dictionary keyed by long, not as a list, so each key
            /// appears at most once.
            /// </summary>
            public Dictionary<long, OwnedCrestItemInfoData> AcquiredCreateItemData { get; set; }
            public List<MatchResultData> MatchResult { get; set; }
            public PlayerInfoData PlayerInfo { get; set; }
        }

		/// <summary>
		/// The last scenario step. It reports times, the result type, the treasure boxes opened
		/// and, only here, DeadPawnCount.
		/// </summary>
		[Serializable]
		public class LeaveScenarioGameRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long  SessionID { get; set; }
            public long  EnterGameToken { get; set; }
            public int   PlayTime { get; set; }
            public int   HoldTime { get; set; }
            public int   DeadPawnCount { get; set; }
            public int  MatchResultType { get; set; }
            public List<long> TreasureBoxUIDData { get; set; }
		}

		/// <summary>
		/// Adds nothing to LeaveGameResponse. The class exists so the scenario leave call has its
		/// own reply type.
		/// </summary>
		[Serializable]
		public class LeaveScenarioGameResponse : LeaveGameResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================

		}
		
		/// <summary>
		/// Needs the EnterGameToken from an earlier scenario enter, and returns only Fault.
		/// </summary>
		public class RetryEnterScenarioGameRequest
		{
            public long SessionID { get; set; }
            public long EnterGameToken { get; set; }
		}
		
		public class RetryEnterScenarioGameResponse : APIResponse
		{
		}
		
		/// <summary>
		/// The stats and drops of the stage boss in COOP mode. Crit and speed values are floats and
		/// the immune rates are ints; boxes are long UIDs and extra inventory is a list of strings.
		/// </summary>
		[Serializable] public class COOPStageBossChar
		{
            public long BossCharToken { get; set; }
            public int CID { get; set; }
			public int  Level { get; set; }
			public int  HP { get; set; }
			public int  ATK { get; set; }
			public int  PDEF { get; set; }
			public int  MDEF { get; set; }
			public float  CDMG { get; set; }
			public float  CRI { get; set; }
			public float  AGI { get; set; }
			public int  ImmuneKnockdownRate { get; set; }
			public int  ImmuneKnockbackRate { get; set; }
			public int  ImmuneStunRate { get; set; }
			public int  ImmunePowerdownRate { get; set; }
            public List<long> TreasureBoxUIDs { get; set; }
            public List<string> AdditionalInventory { get; set; }
		}

        /// <summary>
        /// Unlike the scenario enter request, this one sends ExpeditionUsers, so the caller
        /// supplies the lineups that take part.
        /// </summary>
        [Serializable]
		public class EnterCOOPSkirmishGameRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long         SessionID { get; set; }
            public int          StageInfoIdx { get; set; }
            public int          StageType { get; set; }
            public int          StageSeq { get; set; }
            public int          GameDifficulty { get; set; }
            public List<ExpeditionUser> ExpeditionUsers { get; set; }
		}

        /// <summary>
        /// Adds FriendExpeditionUserData and stageBossInfo to the fields a scenario enter reply
        /// has. It has no EnterPurchaseItem list.
        /// </summary>
        [Serializable]
		public class EnterCOOPSkirmishGameResponse : APIResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
            public long                 EnterGameToken { get; set; }
            public HHGridMapData2       GridMapData { get; set; }
            public string               OpenendedVariable { get; set; }
            public List<ExpeditionChar> ExpeditionCharData { get; set; }
            public List<ExpeditionUser> FriendExpeditionUserData { get; set; }
			public COOPStageBossChar stageBossInfo { get; set; }
		}
		
		/// <summary>
		/// The same two public fields as the scenario start request, keyed by the COOP enter token.
		/// </summary>
		[Serializable]
		public class StartCOOPSkirmishMatchRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long    SessionID;
            public long    EnterGameToken;
		}

		/// <summary>
		/// Only Fault comes back, as in the scenario flow.
		/// </summary>
		[Serializable]
		public class StartCOOPSkirmishMatchResponse : APIResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
		}
		
		/// <summary>
		/// Carries the session and the COOP token as public fields.
		/// </summary>
		[Serializable]
		public class EndCOOPSkirmishMatchRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long    SessionID;
            public long    EnterGameToken;
		}

		/// <summary>
		/// Only Fault comes back.
		/// </summary>
		[Serializable]
		public class EndCOOPSkirmishMatchResponse : APIResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
		}

		/// <summary>
		/// Matches the scenario leave request except that it has no DeadPawnCount.
		/// </summary>
		[Serializable]
		public class LeaveCOOPSkirmishGameRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long  SessionID { get; set; }
            public long  EnterGameToken { get; set; }
            public int   PlayTime { get; set; }
            public int   HoldTime { get; set; }
            public int  MatchResultType { get; set; }
            public List<long> TreasureBoxUIDData { get; set; }
		}

		/// <summary>
		/// Adds nothing to LeaveGameResponse.
		/// </summary>
		[Serializable]
		public class LeaveCOOPSkirmishGameResponse : LeaveGameResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================

		}

        /// <summary>
        /// Same stage parameters as the scenario enter request, but with no purchase list and no
        /// lineups.
        /// </summary>
        [Serializable]
		public class EnterRuinGameRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long         SessionID { get; set; }
            public int          StageInfoIdx { get; set; }
            public int          StageType { get; set; }
            public int          StageSeq { get; set; }
            public int          GameDifficulty { get; set; }
        }

		/// <summary>
		/// Returns GamePlayStateJson as a string. The matching leave request sends a string of the
		/// same name back, so the ruin state makes a round trip through the client.
		/// </summary>
		[Serializable]
		public class EnterRuinGameResponse : APIResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
            public long                 EnterGameToken { get; set; }
            public HHGridMapData2       GridMapData { get; set; }
            public List<ExpeditionChar> ExpeditionCharData { get; set; }
            public List<ExpeditionUser> FriendExpeditionUserData { get; set; }
            public List<string> EnterPurchaseItem { get; set; }
            public string               OpenendedVariable { get; set; }
            public string GamePlayStateJson { get; set; }
		}

        /// <summary>
        /// Unlike the scenario and COOP start requests, these two members are properties rather
        /// than public fields.
        /// </summary>
        [Serializable]
		public class StartRuinMatchRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long    SessionID { get; set; }
            public long    EnterGameToken { get; set; }
		}

		/// <summary>
		/// Echoes EnterGameToken back, so the caller can check that it matches the token it sent.
		/// </summary>
		[Serializable]
		public class StartRuinMatchResponse : APIResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
            public long    EnterGameToken { get; set; }
		}
		
		/// <summary>
		/// Carries the same two properties as the start request.
		/// </summary>
		[Serializable]
		public class EndRuinMatchRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long    SessionID { get; set; }
            public long    EnterGameToken { get; set; }
		}

		/// <summary>
		/// Also echoes the token.
		/// </summary>
		[Serializable]
		public class EndRuinMatchResponse : APIResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
            public long    EnterGameToken { get; set; }
		}

		/// <summary>
		/// Adds the updated GamePlayStateJson string to the usual leave members.
		/// </summary>
		[Serializable]
		public class LeaveRuinGameRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long  SessionID { get; set; }
            public long  EnterGameToken { get; set; }
            public int   PlayTime { get; set; }
            public int   HoldTime { get; set; }
            public List<long> TreasureBoxUIDData { get; set; }
            public int  MatchResultType { get; set; }
            public string GamePlayStateJson { get; set; }
		}

		/// <summary>
		/// Adds nothing to LeaveGameResponse.
		/// </summary>
		[Serializable]
		public class LeaveRuinGameResponse : LeaveGameResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
		}

        /// <summary>
        /// One row of a ranking table. All ranks and points are ints.
        /// </summary>
        public class RankInfo
        {
            public string NickName { get; set; }
            public int    Portrait { get; set; }
            public int    Level { get; set; }
            public int    CombatPower { get; set; }
            public int    Leage { get; set; }
            public int    Ranking { get; set; }
            public int    RankPoint { get; set; }
        }

        /// <summary>
        /// The player's own row. It adds league and total rankings, the two percentages as floats,
        /// the winning streak and ArenaPoint.
        /// </summary>
        public class PlayerRankInfo : RankInfo
        {
            public int    LeageRanking { get; set; }
            public float  LeageHigherPercentage { get; set; }
            public int    TotalRanking { get; set; }
            public float  TotalHigherPercentage { get; set; }
            public int    WinningStreak { get; set; }
            public int    ArenaPoint { get; set; }
        }

        /// <summary>
        /// Called before the arena flow starts. The reply has the player's row plus separate league
        /// and total lists of RankInfo.
        /// </summary>
        public class StandbyArenaGameRequest
        {
            public long SessionID { get; set; }
        }

        public class StandbyArenaGameResponse : APIResponse
        {
            public PlayerRankInfo PlayerRank { get; set; }
            public List<RankInfo> LeageRank { get; set; }
            public List<RankInfo> TotalRank { get; set; }
        }

        /// <summary>
        /// Has the same members as EnterCOOPSkirmishGameRequest, ExpeditionUsers included.
        /// </summary>
        [Serializable]
		public class EnterArenaGameRequest
		{
            public long         SessionID { get; set; }
            public int          StageInfoIdx { get; set; }
            public int          StageType { get; set; }
            public int          StageSeq { get; set; }
            public int          GameDifficulty { get; set; }
            public List<ExpeditionUser> ExpeditionUsers { get; set; }
        }

        /// <summary>
        /// Like the ruin enter reply but without GamePlayStateJson.
        /// </summary>
        [Serializable]
		public class EnterArenaGameResponse : APIResponse
		{
            public long                 EnterGameToken { get; set; }
            public HHGridMapData2       GridMapData { get; set; }
            public List<ExpeditionChar> ExpeditionCharData { get; set; }
            public List<ExpeditionUser> FriendExpeditionUserData { get; set; }
            public List<string> EnterPurchaseItem { get; set; }
            public string               OpenendedVariable { get; set; }
        }

        /// <summary>
        /// The session and the arena token, as properties.
        /// </summary>
        [Serializable]
		public class StartArenaMatchRequest
		{
            public long    SessionID { get; set; }
            public long    EnterGameToken { get; set; }
		}

		/// <summary>
		/// Echoes the token, as the ruin start reply does.
		/// </summary>
		[Serializable]
		public class StartArenaMatchResponse : APIResponse
		{
            public long    EnterGameToken { get; set; }
		}
		
		/// <summary>
		/// The same two properties as the start request.
		/// </summary>
		[Serializable]
		public class EndArenaMatchRequest
		{
            public long    SessionID { get; set; }
            public long    EnterGameToken { get; set; }
		}

		/// <summary>
		/// Echoes the token.
		/// </summary>
		[Serializable]
		public class EndArenaMatchResponse : APIResponse
		{
            public long    EnterGameToken { get; set; }
		}

		/// <summary>
		/// Has the same members as the ruin leave request except GamePlayStateJson.
		/// </summary>
		[Serializable]
		public class LeaveArenaGameRequest
		{
			//=============================================================
			//	(컨텐츠 요청 파라미터)
			//=============================================================
            public long  SessionID { get; set; }
            public long  EnterGameToken { get; set; }
            public int   PlayTime { get; set; }
            public int   HoldTime { get; set; }
            public List<long> TreasureBoxUIDData { get; set; }
            public int  MatchResultType { get; set; }
		}

		/// <summary>
		/// Named without "Game", unlike its request. On top of the common leave data it returns
		/// ConsecutiveVictories, AcquireRankPoint and AcquireArenaPoint.
		/// </summary>
		[Serializable]
		public class LeaveArenaResponse : LeaveGameResponse
		{
			//=============================================================
			//	(컨텐츠 응답 파라미터)
			//=============================================================
            public int  ConsecutiveVictories { get; set; }
            public int  AcquireRankPoint { get; set; }
            public int  AcquireArenaPoint { get; set; }
		}

        /// <summary>
        /// One slot assignment in a lineup set for a single MatchType. Unlike
        /// OrganizeExpeditionInfoData it gives only the target slot, not a before and after pair.
        /// </summary>
        public class OrganizePunitiveExpeditionInfoData
        {
            public int  EquipSlotIdx { get; set; }
            public long OwnedCharInfoIdx { get; set; }
            public int  CID { get; set; }
            public int  Class { get; set; }
        }
        
        /// <summary>
        /// Sets a list of slot assignments for one MatchType. The reply repeats MatchType and gives
        /// a single IsEquiped bool.
        /// </summary>
        public class OrganizePunitiveExpeditionRequest
        {
            public long SessionID { get; set; }
            public int  MatchType { get; set; }
            public List<OrganizePunitiveExpeditionInfoData> OrganizeExpeditionInfo { get; set; }
        }

        public class OrganizePunitiveExpeditionResponse : APIResponse
        {
            public int  MatchType { get; set; }
            public bool IsEquiped { get; set; }
        }
        
        /// <summary>
        /// Sends lineups and a purchase list but no GameDifficulty.
        /// </summary>
        public class EnterTutorialGameRequest
        {
            public long SessionID { get; set; }
            public int StageInfoIdx { get; set; }
            public int StageType { get; set; }
            public int StageSeq { get; set; }
            public List<ExpeditionUser> ExpeditionUsers { get; set; }
            public List<EnterPurchaseItemData> EnterPurchaseItem { get; set; }
        }

		/// <summary>
		/// Has the same members as the COOP enter reply minus stageBossInfo, plus
		/// EnterPurchaseItem.
		/// </summary>
		public class EnterTutorialGameResponse : APIResponse
		{
            public long                 EnterGameToken { get; set; }
            public HHGridMapData2       GridMapData { get; set; }
            public string               OpenendedVariable { get; set; }
            public List<ExpeditionChar> ExpeditionCharData { get; set; }
            public List<ExpeditionUser> FriendExpeditionUserData { get; set; }
            public List<string> EnterPurchaseItem { get; set; }
		}

		/// <summary>
		/// The tutorial start and end requests hold public fields, as the scenario ones do, but
		/// they are not marked [Serializable].
		/// </summary>
		public class StartTutorialMatchRequest
		{
            public long    SessionID;
            public long    EnterGameToken;
		}

		/// <summary>
		/// Only Fault comes back.
		/// </summary>
		public class StartTutorialMatchResponse : APIResponse
		{
		}
		
		/// <summary>
		/// Carries the session and the tutorial enter token.
		/// </summary>
		public class EndTutorialMatchRequest
		{
            public long    SessionID;
            public long    EnterGameToken;
		}

		public class EndTutorialMatchResponse : APIResponse
		{
		}
		
		/// <summary>
		/// Has the same members as the COOP leave request.
		/// </summary>
		public class LeaveTutorialGameRequest
		{
            public long  SessionID { get; set; }
            public long  EnterGameToken { get; set; }
            public int   PlayTime { get; set; }
            public int   HoldTime { get; set; }
            public int  MatchResultType { get; set; }
            public List<long> TreasureBoxUIDData { get; set; }
		}

		/// <summary>
		/// Adds nothing to LeaveGameResponse.
		/// </summary>
		public class LeaveTutorialGameResponse : LeaveGameResponse
		{
		}
		
        /// <summary>
        /// Carries a separate long EnterTutorialToken beside SessionID and the new int
        /// TutorialStatus.
        /// </summary>
        public class UpdateTutorialStatusRequest
        {
            public long    SessionID { get; set; }
            public long    EnterTutorialToken { get; set; }
            public int     TutorialStatus { get; set; }
        }

		public class UpdateTutorialStatusResponse : APIResponse
		{
		}

        /// <summary>
        /// One mail with an optional item attachment (code and count) and an expiry date. The long
        /// MailBoxIdx is the key that the receive and delete requests use.
        /// </summary>
        public class MailMessageInfoData
        {
            public long     MailBoxIdx { get; set; }
            public string   SenderNickName { get; set; }
            public int      MailCategory { get; set; }
            public string   Title { get; set; }
            public string   Message { get; set; }
            public string   ItemCode { get; set; }
            public int      ItemCount { get; set; }
            public string   ThumbImgName { get; set; }
            public DateTime ExpDate { get; set; }
        }

        /// <summary>
        /// Needs only the session. The reply is the full list of MailMessageInfoData.
        /// </summary>
        public class MailBoxRequest
        {
            public long SessionID { get; set; }
        }
        
        public class MailBoxResponse : APIResponse
        {
            public List<MailMessageInfoData> MailMessages { get; set; }
        }
        
        /// <summary>
        /// One received attachment. OwnedCrestItemInfo is a reference member and can be null.
        /// </summary>
        public class ReceiveMailItemData
        {
            public long   ItemIdx { get; set; }
            public string ItemCode { get; set; }
            public int    ItemType { get; set; }
            public int    Count { get; set; }
            public OwnedCrestItemInfoData OwnedCrestItemInfo { get; set; }
        }

        /// <summary>
        /// Receives one mail's attachment by MailBoxIdx. The reply gives a bool status and the item
        /// data.
        /// </summary>
        public class ReceiveMailBoxItemRequest
        {
            public long SessionID { get; set; }
            public long MailBoxIdx { get; set; }
        }

        public class ReceiveMailBoxItemResponse : APIResponse
        {
            public bool ReceiveStatus { get; set; }
            public ReceiveMailItemData ReceiveMailItem { get; set; }
        }

        /// <summary>
        /// Used on both sides of the receive-all call. The request list can carry ReceiveStatus and
        /// ReceiveMailItem as well as MailBoxIdx, and the reply list fills them in per mail.
        /// </summary>
        public class ReceiveMailBoxItemInfo
        {
            public long MailBoxIdx { get; set; }
            public bool ReceiveStatus { get; set; }
            public ReceiveMailItemData ReceiveMailItem { get; set; }
        }
        
        /// <summary>
        /// Sends the list of mails to receive in one call.
        /// </summary>
        public class ReceiveAllMailBoxItemRequest
        {
            public long SessionID { get; set; }
            public List<ReceiveMailBoxItemInfo> ReceiveMailBoxItem { get; set; }
        }
        
        /// <summary>
        /// Returns one ReceiveMailBoxItemInfo entry per mail, each with its own status, rather than
        /// a single status for the batch.
        /// </summary>
        public class ReceiveAllMailBoxItemResponse : APIResponse
        {
            public List<ReceiveMailBoxItemInfo> ReceiveMailBoxItem { get; set; }
        }

        /// <summary>
        /// Deletes one mail by MailBoxIdx. The reply holds a bool DeleteStatus.
        /// </summary>
        public class DeleteMailBoxItemRequest
        {
            public long SessionID { get; set; }
            public long MailBoxIdx { get; set; }
        }
        
        public class DeleteMailBoxItemResponse : APIResponse
        {
            public bool DeleteStatus { get; set; }
        }

        /// <summary>
        /// Names the character to upgrade by its int OwnedCharCID, not by the long OwnedCharInfoIdx
        /// that other calls use.
        /// </summary>
        public class UpgradeOwnedCharacterRequest
        {
            public long SessionID { get; set; }
            public int  OwnedCharCID { get; set; }

        }
        
        /// <summary>
        /// Returns a bool result and the upgraded character as a full OwnedCharInfo.
        /// </summary>
        public class UpgradeOwnedCharacterResponse : APIResponse
        {
            public bool         RetUpgrade { get; set; }
            public OwnedCharInfo UpgradeCharInfo { get; set; }
        }
        
        /// <summary>
        /// Uses snake_case member names, unlike the rest of this class. Any serializer that maps
        /// names exactly will therefore expect those lower-case keys.
        /// </summary>
        public class LocalUser
        {
            public int    status { get; set; }
            public string message { get; set; }
            public string user_id { get; set; }
            public string nickname { get; set; }
            public string profile_image_url { get; set; }
            public string hashed_talk_user_id { get; set; }
            public bool message_blocked { get; set; }
        }
        
        /// <summary>
        /// AppFriendInfo and FriendInfo declare the same six members in a different order. Friends
        /// keeps them in two separate lists.
        /// </summary>
        public class AppFriendInfo
        {
            public string user_id { get; set; }
            public string nickname { get; set; }
            public string profile_image_url { get; set; }
            public string friend_nickname { get; set; }
            public bool message_blocked { get; set; }
            public string hashed_talk_user_id { get; set; }
        }
        
        /// <summary>
        /// The same members as AppFriendInfo.
        /// </summary>
        public class FriendInfo
        {
            public string user_id { get; set; }
            public string nickname { get; set; }
            public string profile_image_url { get; set; }
            public string friend_nickname { get; set; }
            public bool message_blocked { get; set; }
            public string hashed_talk_user_id { get; set; }
        }
        
        /// <summary>
        /// A status, a message, a count and two friend lists. friends_count is a plain int sent
        /// beside the lists, not derived from their length.
        /// </summary>
        public class Friends
        {
            public int status { get; set; }
            public string message { get; set; }
            public int friends_count { get; set; }
            public List<AppFriendInfo> app_friends_info { get; set; }
            public List<FriendInfo> friends_info { get; set; }
        }

        /// <summary>
        /// Values 0 to 2. FriendshipInfoData stores a member of the same name as a plain int, so
        /// converting between the two needs an explicit cast.
        /// </summary>
        public enum FriendshipState
        {
            None = 0,
            Invite = 1,
            Accept = 2
        }
        
        /// <summary>
        /// One friend or candidate. InviteFriendInfoIdx is the key that the accept and reject
        /// requests send back.
        /// </summary>
        public class FriendshipInfoData
        {
            public long InviteFriendInfoIdx { get; set; }
            public long UserInfoIdx { get; set; }
            public string NickName { get; set; }
            public int FriendshipState { get; set; }
            public int CID { get; set; }
            public int Level { get; set; }
            public int Reinforce { get; set; }
        }

        /// <summary>
        /// Needs only the session. The reply wraps the platform friend data in Friends.
        /// </summary>
        public class PlatformFriendsRequest
        {
            public long SessionID { get; set; }
        }

        public class PlatformFriendsResponse : APIResponse
        {
            public Friends FriendsInfo { get; set; }
        }
        
        /// <summary>
        /// Returns two lists of FriendshipInfoData: recommended friends and pending invites.
        /// </summary>
        public class RecommendFriendsRequest
        {
            public long SessionID { get; set; }
        }

        public class RecommendFriendsResponse : APIResponse
        {
            public List<FriendshipInfoData> RecommendFriendsInfo { get; set; }
            public List<FriendshipInfoData> InviteFriendsInfo { get; set; }
        }
        
        /// <summary>
        /// Sends the sender's own nickname, CID, level and reinforce next to the same four values
        /// for the friend.
        /// </summary>
        public class InviteFriendRequest
        {
            public long   SessionID { get; set; }
            public string NickName { get; set; }
            public int    CID { get; set; }
            public int    Level { get; set; }
            public int    Reinforce { get; set; }
            public long   FriendUserInfoIdx { get; set; }
            public string FriendNickName { get; set; }
            public int    FriendCID { get; set; }
            public int    FriendLevel { get; set; }
            public int    FriendReinforce { get; set; }
        }

        /// <summary>
        /// Accept and reject send the same members: the invite index plus the other user's details.
        /// Each reply returns the updated FriendshipInfoData.
        /// </summary>
        public class AcceptFriendRequest
        {
            public long   SessionID { get; set; }
            public long   InviteFriendInfoIdx { get; set; }
            public long   UserInfoIdx { get; set; }
            public string NickName { get; set; }
            public int    CID { get; set; }
            public int    Level { get; set; }
            public int    Reinforce { get; set; }
        }
        
        public class AcceptFriendResponse : APIResponse
        {
            public FriendshipInfoData FriendshipInfo { get; set; }
        }

        /// <summary>
        /// The same shape as AcceptFriendRequest.
        /// </summary>
        public class RejectFriendRequest
        {
            public long   SessionID { get; set; }
            public long   InviteFriendInfoIdx { get; set; }
            public long   UserInfoIdx { get; set; }
            public string NickName { get; set; }
            public int    CID { get; set; }
            public int    Level { get; set; }
            public int    Reinforce { get; set; }
        }
        
        public class RejectFriendResponse : APIResponse
        {
            public FriendshipInfoData FriendshipInfo { get; set; }
        }
        
        /// <summary>
        /// Returns the game-side friend list, separate from the platform list in
        /// PlatformFriendsResponse.
        /// </summary>
        public class GameFriendsRequest
        {
            public long SessionID { get; set; }
        }

        public class GameFriendsResponse : APIResponse
        {
            public List<FriendshipInfoData> FriendshipInfo { get; set; }
        }

        /// <summary>
        /// Sends the session, and the reply carries only Fault.
        /// </summary>
        public class NotifyDataRequest
        {
            public long SessionID { get; set; }
        }
        
        public class NotifyDataResponse : APIResponse
        {
        }
        
        /// <summary>
        /// One day's attendance reward. RewardItem is an int here, while other reward types name
        /// items by a string code.
        /// </summary>
        public class AttendRewardItemData
        {
            public int Day { get; set; }
            public int RewardItemType { get; set; }
            public int RewardItem { get; set; }
            public int RewardAmount { get; set; }
            public long OwnedItemInfoIdx { get; set; }
        }

        /// <summary>
        /// A wrapper holding a list of day rewards, returned as AttendInfo in DailyAttendResponse.
        /// </summary>
        public class AttendRewardItem
        {
            public List<AttendRewardItemData> AttendRewardInfo { get; set; }
        }
        
        public class DailyAttendRequest
        {
            public long SessionID { get; set; }
        }
        
        /// <summary>
        /// Returns the AttendType together with the reward table.
        /// </summary>
        public class DailyAttendResponse : APIResponse
        {
            public int AttendType { get; set; }
            public AttendRewardItem AttendInfo { get; set; }
        }
        
        public class ReceiveDailyAttendItemRequest
        {
            public long SessionID { get; set; }
        }

        /// <summary>
        /// Returns one bool, IsSent, and no item data.
        /// </summary>
        public class ReceiveDailyAttendItemResponse : APIResponse
        {
            public bool IsSent { get; set; }
        }
        
        /// <summary>
        /// One owned crest item. EnchantLv and EnchantAccumulatePoint are ints, and
        /// SubStatTypeValue is a float while MainStatTypeValue is an int. OwnedCrestItemInfoIdx is
        /// the key the sell, enchant, compound, equip and form change requests use.
        /// </summary>
        public class OwnedCrestItemInfoData
        {
            public long   OwnedCrestItemInfoIdx { get; set; }
            public string ItemCode { get; set; }
            public int    LevelLimit { get; set; }
            public int    EnchantLv { get; set; }
            public int    EnchantAccumulatePoint { get; set; }
            public int    MainStatTypeValue { get; set; }
            public float  SubStatTypeValue { get; set; }
            public int    D_PDEF { get; set; }
            public int    D_MDEF { get; set; }
            public int    ExceptOwnedItemState { get; set; }
        }

        /// <summary>
        /// Sells one crest item, named by both its index and its ItemCode.
        /// </summary>
        public class SellOwnedCrestItemRequest
        {
            public long   SessionID { get; set; }
            public long   OwnedCrestItemInfoIdx { get; set; }
            public string ItemCode { get; set; }
        }

        public class SellOwnedCrestItemResponse : APIResponse
        {
            public int             RewardType { get; set; }
            public int             RewardAmount { get; set; }
            public PlayerInfoData  PlayerInfo { get; set; }
        }

        /// <summary>
        /// Enchants one target crest item and takes a list of other crest indexes as the material.
        /// The reply holds the updated item and PlayerInfo.
        /// </summary>
        public class EnchantOwnedCrestItemRequest
        {
            public long   SessionID { get; set; }
            public long   OwnedCrestItemInfoIdx { get; set; }
            public string ItemCode { get; set; }
            public List<long> DestOwnedCrestItemInfoIdxList { get; set; }
        }

        public class EnchantOwnedCrestItemResponse : APIResponse
        {
            public OwnedCrestItemInfoData EnchantOwnedCrestItemInfo { get; set; }
            public PlayerInfoData         PlayerInfo { get; set; }
        }

        /// <summary>
        /// Combines exactly two crest items, each named by an index and a code. The reply member's
        /// name starts with a lower-case letter, unlike the others.
        /// </summary>
        public class CompoundOwnedCrestItemRequest
        {
            public long   SessionID { get; set; }
            public long   OwnedCrestItemInfoIdx1 { get; set; }
            public string ItemCode1 { get; set; }
            public long   OwnedCrestItemInfoIdx2 { get; set; }
            public string ItemCode2 { get; set; }
        }

        public class CompoundOwnedCrestItemResponse : APIResponse
        {
            public OwnedCrestItemInfoData compoundOwnedCrestItemInfo { get; set; }
            public PlayerInfoData         PlayerInfo { get; set; }
        }

        /// <summary>
        /// Equips one item on one character at a list of int slot indexes, so a single item can
        /// name more than one slot.
        /// </summary>
        public class EquipItemRequest
        {
            public long SessionID { get; set; }
            public long OwnedCharInfoIdx { get; set; }
            public long OwnedItemInfoIdx { get; set; }
            public List<int> EquipSlotIndex { get; set; }
        }

        public class EquipItemResponse : APIResponse
        {
            //None
        }

        /// <summary>
        /// Names only the character and the item, with no slot index.
        /// </summary>
        public class UnEquipItemRequest
        {
            public long SessionID { get; set; }
            public long OwnedCharInfoIdx { get; set; }
            public long OwnedItemInfoIdx { get; set; }
        }

        public class UnEquipItemResponse : APIResponse
        {
            //None
        }
        
        /// <summary>
        /// One form change slot. StartTime and EndTime are strings, not DateTime, so their format
        /// is whatever the sender writes.
        /// </summary>
        public class CrestFormChangeSlotInfo
        {
            public int    SlotIdx { get; set; }
            public OwnedCrestItemInfoData OwnedCrestItemInfo { get; set; }
            public long   OwnedConsumableItemInfoIdx { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
        }

        /// <summary>
        /// Needs only the session. The reply lists all slots with their current progress.
        /// </summary>
        public class ProgressFormChangeOwnedCrestItemRequest
        {
            public long SessionID { get; set; }
        }

        public class ProgressFormChangeOwnedCrestItemResponse : APIResponse
        {
            public List<CrestFormChangeSlotInfo> FormChangeProgressInfo { get; set; }
        }

        /// <summary>
        /// Starts a form change in SlotIdx for one crest item. It passes an
        /// OwnedPersistentItemInfoIdx, while the slot info stores an OwnedConsumableItemInfoIdx.
        /// </summary>
        public class StartFormChangeOwnedCrestItemRequest
        {
            public long SessionID { get; set; }
            public int  SlotIdx { get; set; }
            public long OwnedCrestItemInfoIdx { get; set; }
            public long OwnedPersistentItemInfoIdx { get; set; }
        }

        public class StartFormChangeOwnedCrestItemResponse : APIResponse
        {
            public CrestFormChangeSlotInfo FormChangeCompletionInfo { get; set; }
            public PlayerInfoData          PlayerInfo { get; set; }
        }
        
        /// <summary>
        /// Cancels by crest item index and returns a bool.
        /// </summary>
        public class CancelFormChangeOwnedCrestItemRequest
        {
            public long SessionID { get; set; }
            public long OwnedCrestItemInfoIdx { get; set; }
        }
        
        public class CancelFormChangeOwnedCrestItemResponse : APIResponse
        {
            public bool IsCanceled { get; set; }
        }
        
        /// <summary>
        /// Collects the result for one crest item. The reply holds the item's new data.
        /// </summary>
        public class ReceiptFormChangeOwnedCrestItemRequest
        {
            public long SessionID { get; set; }
            public long OwnedCrestItemInfoIdx { get; set; }
        }

        public class ReceiptFormChangeOwnedCrestItemResponse : APIResponse
        {
            public OwnedCrestItemInfoData OwnedCrestItemInfo { get; set; }
        }

        /// <summary>
        /// The first step of an ad reward. The reply gives a token, the next allowed playback time
        /// and the remaining count.
        /// </summary>
        public class PreviewAdsRequest
        {
            public long SessionID { get; set; }
        }

        public class PreviewAdsResponse : APIResponse
        {
            public long PreviewAdsToken { get; set; } 
            public DateTime NextPlaybackTime { get; set; }
            public int RemainingCount { get; set; }
        }
        
        /// <summary>
        /// The second step: it sends back the PreviewAdsToken from the preview reply. The reply has
        /// the same shape as the other shop reward replies.
        /// </summary>
        public class ReceiptAdsItemRequest
        {
            public long SessionID { get; set; }
            public long PreviewAdsToken { get; set; } 
        }

        public class ReceiptAdsItemResponse : APIResponse
        {
            public int    ItemType { get; set; }
            public string ItemCode { get; set; }
            public int    Amount { get; set; }
            public long   OwnedInfoIdx { get; set; }
            public OwnedCrestItemInfoData OwnedCrestItemInfo { get; set; }
            public PlayerInfoData         PlayerInfo { get; set; }
        }
    }
}
