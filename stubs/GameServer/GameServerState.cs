// Stands in for the game server's database: the one account it keeps in memory (guest login, player, characters, squads, items, crests, mail, friends, progress).
using System;
using System.Collections.Generic;

namespace HiddenHeartServer
{
	/// <summary>
	/// Everything the server keeps about its one account, plainly, in memory. The APIs read and
	/// change it under the server's lock.
	/// </summary>
	public class GameServerState
	{
		public class OwnedChar
		{
			public long Idx;
			public int CID;
			public int Class;
			public int Grade;
			public int Level = 1;
			public int Exp;
		}

		public class OwnedCrest
		{
			public long Idx;
			public string ItemCode;
			public int LevelLimit;
			public int EnchantLv;
			public int EnchantPoint;
			public int MainStatValue;
			public float SubStatValue;
			public int D_PDEF;
			public int D_MDEF;
			/// <summary>The character that wears it (0: none) and its slot there.</summary>
			public long EquippedOn;
			public int EquippedSlot;
			/// <summary>In a form change slot (ExceptOwnedItemState 7 while it changes).</summary>
			public bool InFormChange;
		}

		/// <summary>A persistent (kept) or consumable (used up) item stack.</summary>
		public class OwnedItem
		{
			public long Idx;
			public int ItemType;
			public string ItemCode;
			public int Accumulate;
			public int Used;
			public bool Consumable;
			public int Left { get { return Accumulate - Used; } }
		}

		public class Mail
		{
			public long Idx;
			public string Sender;
			public int Category;
			public string Title;
			public string Message;
			public int ItemType;
			public string ItemCode;
			public int ItemCount;
			public DateTime ExpDate;
		}

		/// <summary>Another player: the server's few made-up users, for friends, co-op and arena.</summary>
		public class OtherUser
		{
			public long UserInfoIdx;
			public string NickName;
			public int CID;
			public int Level;
			public int Reinforce;
			public int RankPoint;
			/// <summary>0 none, 1 invited (by or to the player), 2 friends.</summary>
			public int FriendshipState;
			public long InviteIdx;
			public bool InvitedByPlayer;
			public List<OwnedChar> Squad = new List<OwnedChar>();
		}

		public class Match
		{
			public long Token;
			public string Mode;
			public int MatchType;
			public int StageIdx;
			public int StageType;
			public int StageSeq;
			public int Difficulty;
			public bool Started;
			public bool Ended;
			public bool Left;
			public List<long> TreasureBoxes = new List<long>();
			public List<long> SquadIdx = new List<long>();
		}

		public class FormChangeSlot
		{
			public int SlotIdx;
			public long CrestIdx;
			public long ItemIdx;
			public DateTime Start;
			public DateTime End;
		}

		public class ScenarioClear
		{
			public int StageType;
			public int StageSeq;
			public int Difficulty;
			public int ClearGrade;
			public int PlayCount;
		}

		// Account
		public string GuestID = string.Empty;
		public string ExternalID = string.Empty;
		public int SocialPlatformType;
		public string DeviceUID = string.Empty;
		public long SessionID;
		public DateTime SessionUsed;
		public long UserInfoIdx = 100001;
		public string NickName = string.Empty;
		public int TutorialStatus;
		public int AttendType;
		public int Portrait;
		public int PortraitBoard;

		// Player
		public int PlayerLevel = 1;
		public int PlayerExp;
		public long GameMoney = 5000;
		public long GameCash = 100;
		public int ShoesTicket = 30;
		public DateTime ShoesNextCharge = DateTime.MinValue;
		public int MedalTicket = 5;
		public int CrestSlots = 40;
		public int CrestSlotPacks;
		public int Friendship = 100;
		public int ArenaPoint;
		public int RankPoint = 1000;
		public int WinningStreak;

		public readonly List<OwnedChar> Characters = new List<OwnedChar>();
		/// <summary>Squads by match type: slot (1-based) to owned character index.</summary>
		public readonly Dictionary<int, SortedDictionary<int, long>> Expeditions = new Dictionary<int, SortedDictionary<int, long>>();
		public readonly List<OwnedCrest> Crests = new List<OwnedCrest>();
		public readonly List<OwnedItem> Items = new List<OwnedItem>();
		public readonly List<Mail> Mails = new List<Mail>();
		public readonly List<OtherUser> Others = new List<OtherUser>();
		public readonly List<ScenarioClear> ScenarioClears = new List<ScenarioClear>();
		public readonly List<FormChangeSlot> FormChanges = new List<FormChangeSlot>();
		public readonly Dictionary<long, int> PendingPurchases = new Dictionary<long, int>();
		public readonly HashSet<long> PendingAds = new HashSet<long>();

		// Attendance
		public DateTime LastAttendDay = DateTime.MinValue;
		public int MonthlyAttendCount;
		public bool AttendRewardPending;
		public bool IsDailyFirstLogin;

		// Ads
		public int RemainingDailyAD;
		public int RemainingPurchaseAD = 5;
		public DateTime NextAdTime = DateTime.MinValue;

		// The shop: what was bought of each limited row (by ItemIdx) in the refresh period that starts at ShopPeriod.
		public DateTime ShopPeriod = DateTime.MinValue;
		public readonly Dictionary<int, int> ShopBought = new Dictionary<int, int>();

		// Ruin
		public int RuinProgressType;
		public int RuinProgressSeq;
		public string RuinStateJson = string.Empty;
		public DateTime RuinPlayDay = DateTime.MinValue;

		// Scenario progress per difficulty (1 normal, 2 hard, 3 master): the furthest stage cleared.
		public readonly int[] ProgressType = new int[4];
		public readonly int[] ProgressSeq = new int[4];

		public Match CurrentMatch;
		public Match LastLeftMatch;

		long m_nextIdx = 1000;
		public long NextIdx() { return ++m_nextIdx; }

		public OwnedChar Char(long idx) { return Characters.Find(c => c.Idx == idx); }
		public OwnedChar CharByCID(int cid) { return Characters.Find(c => c.CID == cid); }
		public OwnedCrest Crest(long idx) { return Crests.Find(c => c.Idx == idx); }
		public OwnedItem Item(long idx) { return Items.Find(i => i.Idx == idx); }
		public OwnedItem ItemByCode(string code) { return Items.Find(i => i.ItemCode == code); }

		public SortedDictionary<int, long> Expedition(int matchType)
		{
			SortedDictionary<int, long> squad;
			if (!Expeditions.TryGetValue(matchType, out squad))
			{
				squad = new SortedDictionary<int, long>();
				Expeditions[matchType] = squad;
			}
			return squad;
		}
	}
}
