// Stands in for the game server's account and player APIs (key exchange, guest/Facebook login, nickname, session, notices, data tables, user and player info, play tickets).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HiddenHeartServer
{
	public partial class GameServer
	{
		static readonly string[] s_bannedWords = { "admin", "gm", "운영자", "관리자" };

		void RegisterAccountApis()
		{
			m_apis["Auth"] = Auth;
			m_apis["JoinGuest"] = JoinGuest;
			m_apis["LoginInternal"] = LoginInternal;
			m_apis["LoginExternal"] = LoginExternal;
			m_apis["LoginExternalGuest"] = LoginExternalGuest;
			m_apis["Logout"] = Logout;
			m_apis["CreateNickName"] = CreateNickName;
			m_apis["RefreshSessionInternal"] = RefreshSession;
			m_apis["RefreshSessionExternal"] = RefreshSession;
			m_apis["UnsuspendAccountInternal"] = UnsuspendAccount;
			m_apis["UnsuspendAccountExternal"] = UnsuspendAccount;
			m_apis["DivertAccount"] = DivertAccount;
			m_apis["Notice"] = Notice;
			m_apis["ConstData"] = ConstData;
			m_apis["UserInfo"] = UserInfo;
			m_apis["PlayerInfo"] = PlayerInfo;
			m_apis["StageClearInfo"] = StageClearInfo;
			m_apis["RefreshPlayTicket"] = RefreshPlayTicket;
			m_apis["UpdateTutorialStatus"] = UpdateTutorialStatus;
		}

		/// <summary>
		/// The account as a new guest finds it: the first three heroes of CharacterInfo in every
		/// squad, two crests (and three for the refinery), a few items (and form change stones), the
		/// welcome mails and three other players; at level HH_PLAYER_LEVEL when that is set (a played
		/// account, to which the modes of a higher level are open).
		/// </summary>
		GameServerState NewAccountState()
		{
			GameServerState s = new GameServerState() { RemainingDailyAD = Data.Fixed("DailyADCount", 5) };
			s.PlayerLevel = int.Parse(Environment.GetEnvironmentVariable("HH_PLAYER_LEVEL") ?? "1");
			List<JObject> heroes = Data.Rows("CharacterInfo").Where(r => GameServerData.Int(r, "Type") == 0).ToList();
			foreach (JObject hero in heroes.Take(3))
			{
				GameServerState.OwnedChar c = AddCharacter(s, GameServerData.Int(hero, "CID"));
				foreach (int matchType in new[] { 1, 2, 3 })
				{
					SortedDictionary<int, long> squad = s.Expedition(matchType);
					squad[squad.Count + 1] = c.Idx;
				}
			}

			List<JObject> crests = Data.Rows("CrestItemInfo");
			foreach (JObject crest in crests.Where(r => GameServerData.Int(r, "CrestItemType", 1) == 1).Take(2))
			{
				AddCrest(s, GameServerData.Str(crest, "ItemCode"));
			}
			JObject potion = Data.Rows("PlayConsumableItemInfo").FirstOrDefault();
			if (potion != null)
			{
				AddItem(s, 14, GameServerData.Str(potion, "ItemCode"), 5, true);
			}
			JObject soulStone = Data.Rows("PlayPersistentItemInfo").FirstOrDefault();
			if (soulStone != null)
			{
				AddItem(s, 12, GameServerData.Str(soulStone, "ItemCode"), 20, false);
			}

			s.Mails.Add(new GameServerState.Mail() { Idx = s.NextIdx(), Sender = "CYRATIA", Category = 1, Title = "Welcome", Message = "A gift for your first steps.", ItemType = 2, ItemCode = "CRYSTAL", ItemCount = 100, ExpDate = DateTime.UtcNow.AddDays(30) });
			s.Mails.Add(new GameServerState.Mail() { Idx = s.NextIdx(), Sender = "CYRATIA", Category = 2, Title = "Play tickets", Message = "Five play tickets.", ItemType = 3, ItemCode = "SHOES", ItemCount = 5, ExpDate = DateTime.UtcNow.AddDays(30) });
			if (crests.Count > 0)
			{
				s.Mails.Add(new GameServerState.Mail() { Idx = s.NextIdx(), Sender = "CYRATIA", Category = 3, Title = "A crest", Message = "A crest to wear.", ItemType = 8, ItemCode = GameServerData.Str(crests[crests.Count > 2 ? 2 : 0], "ItemCode"), ItemCount = 1, ExpDate = DateTime.UtcNow.AddDays(30) });
			}

			// Ari (the arena's opponent) plays an archer, a gunner and a mage at level 1; Bora and Chan
			// (the co-op partners) three heroes each at levels 5 and 7.
			string[] names = { "Ari", "Bora", "Chan" };
			int[] levels = { 1, 5, 7 };
			int[] firstHeroes = { 2, 1, 2 };
			for (int i = 0; i < names.Length; i++)
			{
				GameServerState.OtherUser other = new GameServerState.OtherUser() { UserInfoIdx = 200001 + i, NickName = names[i], Level = levels[i], RankPoint = 950 + i * 60 };
				foreach (JObject hero in heroes.Skip(firstHeroes[i]).Take(3))
				{
					other.Squad.Add(new GameServerState.OwnedChar() { Idx = 900000 + i * 10 + other.Squad.Count, CID = GameServerData.Int(hero, "CID"), Class = GameServerData.Int(hero, "Class"), Grade = GameServerData.Int(hero, "Grade"), Level = other.Level });
				}
				other.CID = other.Squad.Count > 0 ? other.Squad[0].CID : 0;
				s.Others.Add(other);
			}
			// One of them has already asked to be friends.
			if (s.Others.Count > 2)
			{
				s.Others[2].FriendshipState = 1;
				s.Others[2].InviteIdx = s.NextIdx();
			}
			// For the refinery: two crests of the first kind already fully enchanted (to combine), one
			// of a kind that has another form of its grade (to change its form), and form change stones.
			int maxLevel = Data.Fixed("CrestReinforce_MaxLevel", 10);
			if (crests.Count > 2)
			{
				JObject first = crests[0];
				JObject maxRow = EnchantRow(first, maxLevel);
				for (int i = 0; i < 2; i++)
				{
					s.Crests.Add(new GameServerState.OwnedCrest() { Idx = s.NextIdx(), ItemCode = GameServerData.Str(first, "ItemCode"), LevelLimit = GameServerData.Int(first, "LevelLimit", 1),
						EnchantLv = maxLevel, EnchantPoint = GameServerData.Int(maxRow, "EnchantAccumulatePoint"), MainStatValue = 10 * GameServerData.Int(first, "ItemGrade", 1), SubStatValue = 0.01f });
				}
				JObject other = crests[2];
				s.Crests.Add(new GameServerState.OwnedCrest() { Idx = s.NextIdx(), ItemCode = GameServerData.Str(other, "ItemCode"), LevelLimit = GameServerData.Int(other, "LevelLimit", 1),
					MainStatValue = 10 * GameServerData.Int(other, "ItemGrade", 1), SubStatValue = 0.01f });
			}
			foreach (JObject stone in Data.Rows("PlayPersistentItemInfo").Where(r => GameServerData.Int(r, "EtcType") == 2))
			{
				AddItem(s, 13, GameServerData.Str(stone, "ItemCode"), 2, false);
			}
			if (soulStone != null)
			{
				s.Mails.Add(new GameServerState.Mail() { Idx = s.NextIdx(), Sender = "CYRATIA", Category = 3, Title = "Soul stones", Message = "Soul stones for a promotion.", ItemType = 12, ItemCode = GameServerData.Str(soulStone, "ItemCode"), ItemCount = 5, ExpDate = DateTime.UtcNow.AddDays(30) });
			}
			return s;
		}

		GameServerState.OwnedChar AddCharacter(GameServerState s, int cid)
		{
			JObject info = Data.Character(cid);
			GameServerState.OwnedChar c = new GameServerState.OwnedChar()
			{
				Idx = s.NextIdx(),
				CID = cid,
				Class = GameServerData.Int(info, "Class"),
				Grade = GameServerData.Int(info, "Grade", 1),
				Level = Math.Max(1, GameServerData.Int(info, "Level", 1)),
			};
			s.Characters.Add(c);
			return c;
		}

		GameServerState.OwnedCrest AddCrest(GameServerState s, string itemCode)
		{
			JObject info = Data.Crest(itemCode);
			if (info == null)
			{
				// A crest box: the server draws one of the crests.
				var crests = Data.Rows("CrestItemInfo");
				info = crests[m_random.Next(crests.Count)];
				itemCode = GameServerData.Str(info, "ItemCode");
			}
			int grade = Math.Max(1, GameServerData.Int(info, "ItemGrade", 1));
			GameServerState.OwnedCrest crest = new GameServerState.OwnedCrest()
			{
				Idx = s.NextIdx(),
				ItemCode = itemCode,
				LevelLimit = GameServerData.Int(info, "LevelLimit", 1),
				MainStatValue = grade * 10 + m_random.Next(0, 5),
				SubStatValue = (float)Math.Round(0.01 * grade + m_random.NextDouble() * 0.01, 4),
			};
			s.Crests.Add(crest);
			return crest;
		}

		static GameServerState.OwnedItem AddItem(GameServerState s, int itemType, string itemCode, int count, bool consumable)
		{
			GameServerState.OwnedItem item = s.ItemByCode(itemCode);
			if (item == null)
			{
				item = new GameServerState.OwnedItem() { Idx = s.NextIdx(), ItemType = itemType, ItemCode = itemCode, Consumable = consumable };
				s.Items.Add(item);
			}
			item.Accumulate += count;
			return item;
		}

		/// <summary>What Grant gave: the owned index and, for a crest, the crest.</summary>
		class Granted
		{
			public long OwnedIdx;
			public GameServerState.OwnedCrest Crest;
			public int ItemType;
			public string ItemCode;
			public int Amount;
		}

		/// <summary>
		/// Gives the account amount of an item: Gold (1), Crystal (2), scenario (3) or arena (4)
		/// tickets, crests (8-11; the code's crest, or one the server draws), or else the item of that
		/// code (a consumable when PlayConsumableItemInfo has it, a persistent item otherwise).
		/// </summary>
		Granted Grant(int itemType, string itemCode, int amount)
		{
			GameServerState s = State;
			Granted granted = new Granted() { ItemType = itemType, ItemCode = itemCode, Amount = amount };
			if (!string.IsNullOrEmpty(itemCode) && (itemType < 1 || itemType > 4))
			{
				if (Data.Crest(itemCode) != null)
				{
					itemType = 8;
				}
				else if (Data.ConsumableItem(itemCode) != null)
				{
					itemType = 14;
				}
			}
			switch (itemType)
			{
				case 1:
					s.GameMoney = Math.Min(s.GameMoney + amount, Data.Fixed("Max_Gold", int.MaxValue));
					break;
				case 2:
					s.GameCash = Math.Min(s.GameCash + amount, Data.Fixed("Max_Crystal", int.MaxValue));
					break;
				case 3:
					s.ShoesTicket += amount;
					break;
				case 4:
					s.MedalTicket += amount;
					break;
				case 8:
				case 9:
				case 10:
				case 11:
					for (int i = 0; i < Math.Max(1, amount); i++)
					{
						granted.Crest = AddCrest(s, itemCode);
					}
					granted.OwnedIdx = granted.Crest.Idx;
					granted.ItemCode = granted.Crest.ItemCode;
					break;
				default:
					bool consumable = Data.ConsumableItem(itemCode) != null;
					GameServerState.OwnedItem item = AddItem(s, itemType != 0 ? itemType : (consumable ? 14 : GameServerData.Int(Data.PersistentItem(itemCode), "EtcType") == 1 ? 12 : 17), itemCode, amount, consumable);
					granted.OwnedIdx = item.Idx;
					itemType = item.ItemType;
					break;
			}
			granted.ItemType = itemType;
			return granted;
		}

		/// <summary>Takes a price in a currency (ItemCurrencyType: 1 gold, 2 crystal, 4 friendship, 7 arena points).</summary>
		void Pay(int currencyType, long price)
		{
			GameServerState s = State;
			switch (currencyType)
			{
				case 1:
					if (s.GameMoney < price) throw new ApiFault(FaultCode.NotEnoughCurrency, "Not enough gold.");
					s.GameMoney -= price;
					break;
				case 2:
					if (s.GameCash < price) throw new ApiFault(FaultCode.NotEnoughCurrency, "Not enough crystals.");
					s.GameCash -= price;
					break;
				case 4:
					if (s.Friendship < price) throw new ApiFault(FaultCode.NotEnoughCurrency, "Not enough friendship points.");
					s.Friendship -= (int)price;
					break;
				case 7:
					if (s.ArenaPoint < price) throw new ApiFault(FaultCode.NotEnoughCurrency, "Not enough arena points.");
					s.ArenaPoint -= (int)price;
					break;
				case 6:
					if (s.RemainingPurchaseAD <= 0) throw new ApiFault(FaultCode.NotAllowed, "No more ad purchases today.");
					s.RemainingPurchaseAD--;
					break;
				case 0:
					break;
				default:
					throw new ApiFault(FaultCode.NotAllowed, "This item is not sold for that currency here.");
			}
		}

		/// <summary>Scenario tickets charge one each ScenarioPlayTicketChargeTime minutes up to the level's MaxTicket.</summary>
		void ChargeTickets()
		{
			GameServerState s = State;
			TimeSpan interval = TimeSpan.FromMinutes(Math.Max(1, Data.Fixed("ScenarioPlayTicketChargeTime", 10)));
			int max = Data.MaxScenarioTickets(s.PlayerLevel);
			DateTime now = Clock();
			if (s.ShoesTicket < max)
			{
				if (s.ShoesNextCharge == DateTime.MinValue)
				{
					s.ShoesNextCharge = now + interval;
				}
				while (s.ShoesTicket < max && now >= s.ShoesNextCharge)
				{
					s.ShoesTicket++;
					s.ShoesNextCharge += interval;
				}
			}
			if (s.ShoesTicket >= max)
			{
				s.ShoesNextCharge = now + interval;
			}
		}

		void StartSession()
		{
			GameServerState s = State;
			s.SessionID = 1000000L + m_random.Next(1, int.MaxValue);
			s.SessionUsed = Clock();
			DateTime today = DateTime.UtcNow.Date;
			s.IsDailyFirstLogin = s.LastAttendDay < today;
		}

		JObject LoginReply()
		{
			JObject reply = Ok();
			reply["SessionID"] = State.SessionID;
			reply["TutorialStatus"] = State.TutorialStatus;
			return reply;
		}

		JObject Auth(JObject request)
		{
			long exp = L(request, "Exp");
			if (exp <= 0 || exp >= GameServerCodec.SharedP)
			{
				throw new ApiFault(FaultCode.BadRequest, "Exp is outside 1..P-1.");
			}
			JObject reply = Ok();
			reply["ServerExp"] = m_codec.AgreeSessionKey(exp);
			reply["ClientVer"] = ClientVersion;
			reply["PatchVer"] = "0";
			reply["PatchURL"] = string.Empty;
			return reply;
		}

		JObject JoinGuest(JObject request)
		{
			GameServerState s = State;
			if (string.IsNullOrEmpty(s.GuestID))
			{
				s.GuestID = "G" + Guid.NewGuid().ToString("N").Substring(0, 16);
			}
			s.DeviceUID = S(request, "DeviceUID");
			JObject reply = Ok();
			reply["GuestID"] = s.GuestID;
			return reply;
		}

		JObject LoginInternal(JObject request)
		{
			GameServerState s = State;
			string id = S(request, "ID");
			if (string.IsNullOrEmpty(id) || (id != s.GuestID && id != s.ExternalID) || S(request, "PWD") != id)
			{
				throw new ApiFault(FaultCode.NotOwned, "Unknown ID or password.");
			}
			StartSession();
			return LoginReply();
		}

		JObject LoginExternal(JObject request)
		{
			GameServerState s = State;
			string external = S(request, "ExternalID");
			if (string.IsNullOrEmpty(external))
			{
				throw new ApiFault(FaultCode.BadRequest, "No external ID.");
			}
			s.ExternalID = external;
			s.SocialPlatformType = I(request, "SocialPlatformType");
			s.DeviceUID = S(request, "DeviceUID");
			StartSession();
			return LoginReply();
		}

		JObject LoginExternalGuest(JObject request)
		{
			GameServerState s = State;
			string id = S(request, "ID");
			if (string.IsNullOrEmpty(id) || id != s.GuestID)
			{
				throw new ApiFault(FaultCode.NotOwned, "This guest account does not exist.");
			}
			s.DeviceUID = S(request, "DeviceUID");
			StartSession();
			return LoginReply();
		}

		JObject Logout(JObject request)
		{
			long session = L(request, "SessionID");
			if (session == State.SessionID)
			{
				State.SessionID = 0;
			}
			JObject reply = Ok();
			reply["SessionID"] = session;
			return reply;
		}

		JObject CreateNickName(JObject request)
		{
			RequireSession(request);
			string name = S(request, "NickName").Trim();
			int status = 0;
			if (name.Length < 2) status = 1;
			else if (name.Length > 12) status = 2;
			else if (s_bannedWords.Any(w => name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)) status = 3;
			else if (!name.All(ch => char.IsLetterOrDigit(ch))) status = 4;
			else if (State.Others.Any(o => string.Equals(o.NickName, name, StringComparison.OrdinalIgnoreCase))) status = 5;

			if (status == 0)
			{
				State.NickName = name;
				if (State.TutorialStatus == 0)
				{
					State.TutorialStatus = 1;
				}
			}
			JObject reply = Ok();
			reply["ValidateNickNameStatus"] = status;
			return reply;
		}

		JObject RefreshSession(JObject request)
		{
			RequireSession(request);
			JObject reply = Ok();
			reply["SessionID"] = State.SessionID;
			return reply;
		}

		JObject UnsuspendAccount(JObject request)
		{
			RequireSession(request);
			// The account is withdrawn: the player, its IDs and its session are gone.
			State = NewAccountState();
			JObject reply = Ok();
			reply["Unsuspended"] = true;
			return reply;
		}

		JObject DivertAccount(JObject request)
		{
			GameServerState s = State;
			if (string.IsNullOrEmpty(s.GuestID) || S(request, "GuestID") != s.GuestID)
			{
				throw new ApiFault(FaultCode.NotOwned, "This guest account does not exist.");
			}
			if (string.IsNullOrEmpty(S(request, "ExternalID")))
			{
				throw new ApiFault(FaultCode.BadRequest, "No external ID.");
			}
			s.ExternalID = S(request, "ExternalID");
			s.SocialPlatformType = I(request, "SocialPlatformType");
			return Ok();
		}

		// The notices: a title and a text each, the newest first, one a day.
		static readonly string[][] s_notices =
		{
			new[] { "Welcome to CYRATIA", "This server runs on this computer; your progress lasts while it runs." },
			new[] { "Daily attendance", "Check in every day in the mission room for a reward." },
			new[] { "Arena season", "The arena's ranking is counted from your best score." },
			new[] { "Play tickets", "A spent play ticket comes back after ten minutes." },
		};

		JObject Notice(JObject request)
		{
			JArray notices = new JArray();
			for (int i = 0; i < s_notices.Length; i++)
			{
				notices.Add(new JObject(
					new JProperty("Idx", i + 1),
					new JProperty("NoticeType", 1),
					new JProperty("Title", s_notices[i][0]),
					new JProperty("Descriptions", s_notices[i][1]),
					new JProperty("URL", string.Empty),
					new JProperty("RegDate", Unix(DateTime.UtcNow.Date.AddDays(-i)))));
			}
			JObject reply = Ok();
			reply["NoticeInfoData"] = new JObject(new JProperty("1", notices));
			return reply;
		}

		JObject ConstData(JObject request)
		{
			JObject tables = new JObject();
			foreach (string name in Data.TableNames)
			{
				tables[name] = Data.Table(name);
			}
			JObject reply = Ok();
			reply["ConstData"] = tables;
			return reply;
		}

		JObject UserInfo(JObject request)
		{
			RequireSession(request);
			GameServerState s = State;
			JObject reply = Ok();
			reply["UserInfo"] = new JObject(
				new JProperty("UserInfoIdx", s.UserInfoIdx),
				new JProperty("NickName", s.NickName),
				new JProperty("TutorialStatus", s.TutorialStatus),
				new JProperty("AttendType", s.AttendType),
				new JProperty("Portrait", s.Portrait),
				new JProperty("PortraitBoard", s.PortraitBoard));
			reply["PlayerInfo"] = PlayerInfoJson(true);
			reply["OwnedCharacter"] = new JArray(s.Characters.Select(OwnedCharJson));
			reply["ScenarioExpedition"] = ExpeditionInfoJson(1);
			reply["COOPExpedition"] = ExpeditionInfoJson(2);
			reply["ArenaExpedition"] = ExpeditionInfoJson(3);
			reply["ScenarioGamePlayStatusInfo"] = ScenarioStatusJson();
			reply["RuinGamePlayStatusInfo"] = RuinStatusJson();
			reply["OwnedCrestItemInfo"] = new JArray(s.Crests.Select(CrestJson));
			reply["OwnedPersistentItem"] = new JArray(s.Items.Where(i => !i.Consumable).Select(ItemJson));
			reply["OwnedConsumableItem"] = new JArray(s.Items.Where(i => i.Consumable).Select(ItemJson));
			reply["AttendInfoData"] = new JObject(
				new JProperty("IsDailyFirstLogin", s.IsDailyFirstLogin),
				new JProperty("AttendType", s.AttendType),
				new JProperty("MonthlyAttendCount", s.MonthlyAttendCount));
			reply["RemainingDailyADCount"] = s.RemainingDailyAD;
			reply["RemainingPurchaseADCount"] = s.RemainingPurchaseAD;
			return reply;
		}

		JArray ExpeditionInfoJson(int matchType)
		{
			JArray list = new JArray();
			foreach (KeyValuePair<int, long> slot in State.Expedition(matchType))
			{
				GameServerState.OwnedChar c = State.Char(slot.Value);
				if (c != null)
				{
					list.Add(new JObject(new JProperty("OwnedCharInfoIdx", c.Idx), new JProperty("EquipSlotIdx", slot.Key), new JProperty("CID", c.CID)));
				}
			}
			return list;
		}

		JObject ScenarioStatusJson()
		{
			GameServerState s = State;
			JArray states = new JArray();
			foreach (JObject stage in Data.Rows("StageInfo").Where(r => GameServerData.Int(r, "MatchType") == 1))
			{
				GameServerState.ScenarioClear clear = FindClear(GameServerData.Int(stage, "StageType"), GameServerData.Int(stage, "StageSeq"), GameServerData.Int(stage, "GameDifficulty"));
				int limit = GameServerData.Int(stage, "PlayLimit");
				states.Add(new JObject(
					new JProperty("StageType", GameServerData.Int(stage, "StageType")),
					new JProperty("StageSeq", GameServerData.Int(stage, "StageSeq")),
					new JProperty("StageDifficulty", GameServerData.Int(stage, "GameDifficulty")),
					new JProperty("StageClearGrade", clear != null ? clear.ClearGrade : 0),
					new JProperty("PossiblePlayCount", limit > 0 ? Math.Max(0, limit - (clear != null ? clear.PlayCount : 0)) : 99)));
			}
			JObject stateJson = new JObject(new JProperty("ScenarioGamePlayState", states));
			JObject first = Data.Rows("StageInfo").FirstOrDefault(r => GameServerData.Int(r, "MatchType") == 1);
			int firstType = first != null ? GameServerData.Int(first, "StageType") : 1;
			return new JObject(
				new JProperty("ProgressNormalStageType", s.ProgressType[1] != 0 ? s.ProgressType[1] : firstType),
				new JProperty("ProgressNormalStageSeq", s.ProgressSeq[1]),
				new JProperty("ProgressHardStageType", s.ProgressType[2] != 0 ? s.ProgressType[2] : firstType),
				new JProperty("ProgressHardStageSeq", s.ProgressSeq[2]),
				new JProperty("ProgressMasterStageType", s.ProgressType[3] != 0 ? s.ProgressType[3] : firstType),
				new JProperty("ProgressMasterStageSeq", s.ProgressSeq[3]),
				new JProperty("GamePlayStateJson", stateJson.ToString(Formatting.None)));
		}

		GameServerState.ScenarioClear FindClear(int stageType, int stageSeq, int difficulty)
		{
			return State.ScenarioClears.Find(c => c.StageType == stageType && c.StageSeq == stageSeq && c.Difficulty == difficulty);
		}

		/// <summary>The ruin stages: StageInfo rows of StageType RUIN (12), in order.</summary>
		List<JObject> RuinStages()
		{
			return Data.Rows("StageInfo").Where(r => GameServerData.Int(r, "StageType") == 12).OrderBy(r => GameServerData.Int(r, "StageSeq")).ToList();
		}

		JObject RuinStatusJson()
		{
			GameServerState s = State;
			JArray stages = new JArray();
			int sequence = 0;
			foreach (JObject stage in RuinStages())
			{
				stages.Add(new JObject(new JProperty("Sequence", ++sequence), new JProperty("StageType", GameServerData.Int(stage, "StageType")), new JProperty("StageSeq", GameServerData.Int(stage, "StageSeq"))));
			}
			return new JObject(
				new JProperty("IsDailyFirstPlay", s.RuinPlayDay < DateTime.UtcNow.Date),
				new JProperty("RuinGamePlayStageInfoJson", stages.ToString(Formatting.None)),
				new JProperty("ProgressStageType", s.RuinProgressType != 0 ? s.RuinProgressType : 12),
				new JProperty("ProgressStageSeq", s.RuinProgressSeq),
				new JProperty("GamePlayStateJson", s.RuinStateJson ?? string.Empty));
		}

		JObject PlayerInfo(JObject request)
		{
			RequireSession(request);
			JObject reply = Ok();
			reply["PlayerInfo"] = PlayerInfoJson(true);
			return reply;
		}

		JObject StageClearInfo(JObject request)
		{
			RequireSession(request);
			int stageType = I(request, "StageType");
			JArray results = new JArray();
			foreach (GameServerState.ScenarioClear clear in State.ScenarioClears.Where(c => c.StageType == stageType))
			{
				results.Add(new JObject(new JProperty("StageSeq", clear.StageSeq), new JProperty("MatchResultGrader", clear.ClearGrade), new JProperty("MatchResultTime", 0)));
			}
			JObject reply = Ok();
			reply["StageMatchResult"] = results;
			return reply;
		}

		JObject RefreshPlayTicket(JObject request)
		{
			RequireSession(request);
			ChargeTickets();
			JObject reply = Ok();
			reply["ShoesPlayTicket"] = State.ShoesTicket;
			reply["ShoesTicketNextChargeDate"] = Unix(State.ShoesNextCharge);
			reply["MedalPlayTicket"] = State.MedalTicket;
			return reply;
		}

		JObject UpdateTutorialStatus(JObject request)
		{
			RequireSession(request);
			State.TutorialStatus = Math.Max(State.TutorialStatus, I(request, "TutorialStatus"));
			return Ok();
		}
	}
}
