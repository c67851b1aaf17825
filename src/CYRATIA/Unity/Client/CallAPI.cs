/*
 * Declares string constants for client calls, grouped under an Auth heading and a Game heading,
 * and holds no state or logic. Each value matches its identifier exactly, including case, so the
 * text of a constant is the same as its name. Because the members are const, C# copies their
 * values into any code that reads them when that code is compiled, so changing a value only takes
 * effect in callers that are rebuilt.
 */
using Telnolor.Helper;

namespace CYRATIA.Unity.Client
{
    /// <summary>
    /// Sealed, so no class can derive from it; every member shown is a public const string.
    /// </summary>
    public sealed class CallAPI
    {
        // Auth
        public const string None = "None";

        /// <summary>
        /// Auth and JoinGuest sit apart from the Login group below, but all of them are plain
        /// distinct strings with nothing tying them together in code.
        /// </summary>
        public const string Auth = "Auth";
        public const string JoinGuest = "JoinGuest";

        /// <summary>
        /// The Internal and External suffixes give separate values, so LoginInternal, LoginExternal
        /// and LoginExternalGuest never compare equal to each other.
        /// </summary>
        public const string LoginInternal = "LoginInternal";
        public const string LoginExternal = "LoginExternal";
        public const string LoginExternalGuest = "LoginExternalGuest";

        public const string CreateNickName = "CreateNickName";

        public const string Logout = "Logout";

        /// <summary>
        /// Same Internal/External split as the login constants, so each session refresh variant has
        /// its own value.
        /// </summary>
        public const string RefreshSessionInternal = "RefreshSessionInternal";
        public const string RefreshSessionExternal = "RefreshSessionExternal";

        /// <summary>
        /// Another Internal/External pair, kept distinct in the same way.
        /// </summary>
        public const string UnsuspendAccountInternal = "UnsuspendAccountInternal";
        public const string UnsuspendAccountExternal = "UnsuspendAccountExternal";

        public const string DivertAccount = "DivertAccount";

        public const string Notice = "Notice";

        // Game
        public const string ConstData = "ConstData";

        /// <summary>
        /// The three info names are separate keys even though all of them describe player-side
        /// data.
        /// </summary>
        public const string UserInfo = "UserInfo";
        public const string StageClearInfo = "StageClearInfo";
        public const string PlayerInfo = "PlayerInfo";

        public const string RefreshPlayTicket = "RefreshPlayTicket";

        public const string OrganizeExpedition = "OrganizeExpedition";

        /// <summary>
        /// Purchase and Verify are separate values for in-app purchases, apart from
        /// ShopItemPurchase below.
        /// </summary>
        public const string ShopIAPItemPurchase = "ShopIAPItemPurchase";
        public const string ShopIAPItemVerify = "ShopIAPItemVerify";

        public const string ShopItemPurchase = "ShopItemPurchase";
        public const string SellOwnedItem = "SellOwnedItem";
        public const string ShopInventoryPurchase = "ShopInventoryPurchase";

        public const string LimitedShopItemInfo = "LimitedShopItemInfo";

        public const string GetExpeditionInfo = "GetExpeditionInfo";
        public const string MatchExpedition = "MatchExpedition";

        public const string NotifyEnterGame = "NotifyEnterGame";

        /// <summary>
        /// Scenario mode uses an Enter, Start, End, Leave naming set. COOPSkirmish, Ruin, Arena and
        /// Tutorial repeat the same four-name pattern below.
        /// </summary>
        public const string EnterScenarioGame = "EnterScenarioGame";
        public const string StartScenarioMatch = "StartScenarioMatch";
        public const string EndScenarioMatch = "EndScenarioMatch";
        public const string LeaveScenarioGame = "LeaveScenarioGame";

        /// <summary>
        /// RetryEnterScenarioGame is a separate value, not a variant of EnterScenarioGame.
        /// </summary>
        public const string RetryEnterScenarioGame = "RetryEnterScenarioGame";

        public const string EnterCOOPSkirmishGame = "EnterCOOPSkirmishGame";
        public const string StartCOOPSkirmishMatch = "StartCOOPSkirmishMatch";
        public const string EndCOOPSkirmishMatch = "EndCOOPSkirmishMatch";
        public const string LeaveCOOPSkirmishGame = "LeaveCOOPSkirmishGame";

        public const string EnterRuinGame = "EnterRuinGame";
        public const string StartRuinMatch = "StartRuinMatch";
        public const string EndRuinMatch = "EndRuinMatch";
        public const string LeaveRuinGame = "LeaveRuinGame";

        /// <summary>
        /// StandbyArenaGame is an extra name only in the Arena group, outside its four-name set.
        /// </summary>
        public const string StandbyArenaGame = "StandbyArenaGame";

        public const string EnterArenaGame = "EnterArenaGame";
        public const string StartArenaMatch = "StartArenaMatch";
        public const string EndArenaMatch = "EndArenaMatch";
        public const string LeaveArenaGame = "LeaveArenaGame";

        public const string OrganizePunitiveExpedition = "OrganizePunitiveExpedition";

        public const string EnterTutorialGame = "EnterTutorialGame";
        public const string StartTutorialMatch = "StartTutorialMatch";
        public const string EndTutorialMatch = "EndTutorialMatch";
        public const string LeaveTutorialGame = "LeaveTutorialGame";
        /// <summary>
        /// UpdateTutorialStatus is the extra name only in the Tutorial group.
        /// </summary>
        public const string UpdateTutorialStatus = "UpdateTutorialStatus";

        /// <summary>
        /// MailBox is followed by single receive, receive-all and delete variants, each with its
        /// own value.
        /// </summary>
        public const string MailBox = "MailBox";
        public const string ReceiveMailBoxItem = "ReceiveMailBoxItem";
        public const string ReceiveAllMailBoxItem = "ReceiveAllMailBoxItem";
        public const string DeleteMailBoxItem = "DeleteMailBoxItem";

        public const string UpgradeOwnedCharacter = "UpgradeOwnedCharacter";

        public const string PlatformFriends = "PlatformFriends";
        public const string RecommendFriends = "RecommendFriends";
        public const string InviteFriend = "InviteFriend";
        public const string AcceptFriend = "AcceptFriend";
        public const string RejectFriend = "RejectFriend";

        public const string GameFriends = "GameFriends";

        public const string NotifyDataRequest = "NotifyDataRequest";

        public const string DailyAttend = "DailyAttend";
        public const string ReceiveDailyAttendItem = "ReceiveDailyAttendItem";

        public const string SellOwnedCrestItem = "SellOwnedCrestItem";
        public const string EnchantOwnedCrestItem = "EnchantOwnedCrestItem";
        public const string CompoundOwnedCrestItem = "CompoundOwnedCrestItem";

        public const string EquipItem = "EquipItem";
        public const string UnEquipItem = "UnEquipItem";

        /// <summary>
        /// Form change on crest items has four names: Progress, Start, Cancel and Receipt.
        /// </summary>
        public const string ProgressFormChangeOwnedCrestItem = "ProgressFormChangeOwnedCrestItem";
        public const string StartFormChangeOwnedCrestItem = "StartFormChangeOwnedCrestItem";
        public const string CancelFormChangeOwnedCrestItem = "CancelFormChangeOwnedCrestItem";
        public const string ReceiptFormChangeOwnedCrestItem = "ReceiptFormChangeOwnedCrestItem";

        /// <summary>
        /// The ads pair is the last group in the class.
        /// </summary>
        public const string PreviewAds = "PreviewAds";
        public const string ReceiptAdsItem = "ReceiptAdsItem";
    }
}
