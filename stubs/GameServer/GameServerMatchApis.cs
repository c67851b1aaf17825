// Stands in for the game server's squad and match APIs (expeditions, matchmaking, arena ranks, Enter/Start/End/Leave of every mode and their rewards).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HiddenHeartServer
{
	public partial class GameServer
	{
		void RegisterMatchApis()
		{
			m_apis["OrganizeExpedition"] = OrganizeExpedition;
			m_apis["OrganizePunitiveExpedition"] = OrganizePunitiveExpedition;
			m_apis["GetExpeditionInfo"] = GetExpeditionInfo;
			m_apis["MatchExpedition"] = MatchExpedition;
			m_apis["NotifyEnterGame"] = NotifyEnterGame;
			m_apis["StandbyArenaGame"] = StandbyArenaGame;

			m_apis["EnterScenarioGame"] = r => EnterGame(r, "Scenario", 1, "ScenarioGame");
			m_apis["EnterCOOPSkirmishGame"] = r => EnterGame(r, "COOPSkirmish", 2, "COOPSkirmishGame");
			m_apis["EnterRuinGame"] = r => EnterGame(r, "Ruin", 1, "RuinGame");
			m_apis["EnterArenaGame"] = r => EnterGame(r, "Arena", 3, "ArenaGame");
			m_apis["EnterTutorialGame"] = r => EnterGame(r, "Tutorial", 1, "TutorialGame");
			foreach (string mode in new[] { "Scenario", "COOPSkirmish", "Ruin", "Arena", "Tutorial" })
			{
				string m = mode;
				m_apis["Start" + m + "Match"] = r => StartMatch(r, m);
				m_apis["End" + m + "Match"] = r => EndMatch(r, m);
				m_apis["Leave" + m + "Game"] = r => LeaveGame(r, m);
			}
			m_apis["RetryEnterScenarioGame"] = RetryEnterScenarioGame;
		}

		/// <summary>
		/// The game that the world map's stages are played in (the GameClass of the EnterScenarioGame
		/// replies: RuinGame, WaveGame ...); null or empty: ScenarioGame.
		/// </summary>
		public string ScenarioGameClass { get; set; }

		/// <summary>The squad kept for a match type; a new one takes the first three characters.</summary>
		List<KeyValuePair<int, GameServerState.OwnedChar>> Squad(int matchType)
		{
			SortedDictionary<int, long> slots = State.Expedition(matchType);
			List<KeyValuePair<int, GameServerState.OwnedChar>> squad = new List<KeyValuePair<int, GameServerState.OwnedChar>>();
			foreach (KeyValuePair<int, long> slot in slots)
			{
				GameServerState.OwnedChar c = State.Char(slot.Value);
				if (c != null)
				{
					squad.Add(new KeyValuePair<int, GameServerState.OwnedChar>(slot.Key, c));
				}
			}
			if (squad.Count == 0)
			{
				foreach (GameServerState.OwnedChar c in State.Characters.Take(3))
				{
					squad.Add(new KeyValuePair<int, GameServerState.OwnedChar>(squad.Count + 1, c));
				}
			}
			return squad;
		}

		JObject OrganizeExpedition(JObject request)
		{
			RequireSession(request);
			SortedDictionary<int, long> squad = State.Expedition(1);
			JArray moves = request["OrganizeExpeditionInfo"] as JArray ?? new JArray();
			foreach (JObject move in moves.OfType<JObject>())
			{
				long idx = L(move, "OwnedCharInfoIdx");
				if (State.Char(idx) == null)
				{
					throw new ApiFault(FaultCode.NotOwned, "That character is not yours.");
				}
				int before = I(move, "BeforeEquipSlotIdx");
				int after = I(move, "AfterEquipSlotIdx");
				long there;
				if (before > 0 && squad.TryGetValue(before, out there) && there == idx)
				{
					squad.Remove(before);
				}
				if (after > 0)
				{
					foreach (int slot in squad.Where(p => p.Value == idx).Select(p => p.Key).ToList())
					{
						squad.Remove(slot);
					}
					squad[after] = idx;
				}
			}
			JObject reply = Ok();
			reply["IsEquiped"] = true;
			return reply;
		}

		JObject OrganizePunitiveExpedition(JObject request)
		{
			RequireSession(request);
			int matchType = I(request, "MatchType");
			SortedDictionary<int, long> squad = new SortedDictionary<int, long>();
			JArray members = request["OrganizeExpeditionInfo"] as JArray ?? new JArray();
			foreach (JObject member in members.OfType<JObject>())
			{
				long idx = L(member, "OwnedCharInfoIdx");
				if (State.Char(idx) == null)
				{
					throw new ApiFault(FaultCode.NotOwned, "That character is not yours.");
				}
				squad[Math.Max(1, I(member, "EquipSlotIdx"))] = idx;
			}
			State.Expeditions[matchType] = squad;
			JObject reply = Ok();
			reply["MatchType"] = matchType;
			reply["IsEquiped"] = true;
			return reply;
		}

		JObject GetExpeditionInfo(JObject request)
		{
			RequireSession(request);
			int matchType = I(request, "MatchType");
			JObject party = new JObject();
			SortedDictionary<int, long> squad = State.Expedition(matchType);
			for (int slot = 1; slot <= 5; slot++)
			{
				long idx;
				party["OwnedCharInfoIdx" + slot] = squad.TryGetValue(slot, out idx) ? idx : 0;
			}
			JObject reply = Ok();
			reply["MatchType"] = matchType;
			reply["OrganizeExpeditionInfo"] = party;
			return reply;
		}

		JObject OtherUserJson(GameServerState.OtherUser other)
		{
			JArray chars = new JArray();
			for (int i = 0; i < other.Squad.Count; i++)
			{
				chars.Add(ExpeditionCharJson(other.Squad[i], i + 1));
			}
			return new JObject(new JProperty("UserInfoIdx", other.UserInfoIdx), new JProperty("NickName", other.NickName), new JProperty("ExpeditionChars", chars));
		}

		JObject MatchExpedition(JObject request)
		{
			RequireSession(request);
			const int pageSize = 10;
			int page = Math.Max(1, I(request, "RequestPageIdx"));
			JObject reply = Ok();
			reply["TotalCount"] = State.Others.Count;
			reply["MatchSet"] = new JArray(State.Others.Skip((page - 1) * pageSize).Take(pageSize).Select(OtherUserJson));
			return reply;
		}

		JObject NotifyEnterGame(JObject request)
		{
			RequireSession(request);
			JArray notes = new JArray();
			if (Squad(I(request, "MatchType")).Count == 0)
			{
				notes.Add(new JObject(new JProperty("NotifyEnterGameCode", 1), new JProperty("NotifyEnterGameMessage", "Your squad is empty.")));
			}
			JObject reply = Ok();
			reply["NotifyEnterGameData"] = notes;
			return reply;
		}

		int CombatPower(IEnumerable<GameServerState.OwnedChar> squad)
		{
			int power = 0;
			foreach (GameServerState.OwnedChar c in squad)
			{
				JObject stats = CharStats(c);
				power += (int)stats["ATK"] + (int)stats["HP"] / 10;
			}
			return power;
		}

		JObject StandbyArenaGame(JObject request)
		{
			RequireSession(request);
			GameServerState s = State;
			var everyone = s.Others.Select(o => new { Name = o.NickName, Portrait = o.CID, Level = o.Level, Power = CombatPower(o.Squad), Points = o.RankPoint })
				.Concat(new[] { new { Name = s.NickName, Portrait = s.Portrait, Level = s.PlayerLevel, Power = CombatPower(Squad(3).Select(p => p.Value)), Points = s.RankPoint } })
				.OrderByDescending(e => e.Points).ToList();
			JArray ranks = new JArray();
			int playerRank = 0;
			for (int i = 0; i < everyone.Count; i++)
			{
				if (everyone[i].Name == s.NickName && everyone[i].Points == s.RankPoint)
				{
					playerRank = i + 1;
				}
				ranks.Add(new JObject(
					new JProperty("NickName", everyone[i].Name), new JProperty("Portrait", everyone[i].Portrait), new JProperty("Level", everyone[i].Level),
					new JProperty("CombatPower", everyone[i].Power), new JProperty("Leage", 1), new JProperty("Ranking", i + 1), new JProperty("RankPoint", everyone[i].Points)));
			}
			float higher = everyone.Count > 0 ? 100f * playerRank / everyone.Count : 100f;
			JObject player = (JObject)ranks[playerRank - 1].DeepClone();
			player["LeageRanking"] = playerRank;
			player["LeageHigherPercentage"] = higher;
			player["TotalRanking"] = playerRank;
			player["TotalHigherPercentage"] = higher;
			player["WinningStreak"] = s.WinningStreak;
			player["ArenaPoint"] = s.ArenaPoint;
			JObject reply = Ok();
			reply["PlayerRank"] = player;
			reply["LeageRank"] = ranks;
			reply["TotalRank"] = ranks.DeepClone();
			return reply;
		}

		/// <summary>Takes a stage's play tickets (PlayTicketType 1: scenario, 2: arena).</summary>
		void TakeTickets(JObject stage)
		{
			ChargeTickets();
			int type = GameServerData.Int(stage, "PlayTicketType");
			int count = GameServerData.Int(stage, "TicketCount");
			if (type == 1)
			{
				if (State.ShoesTicket < count) throw new ApiFault(FaultCode.NotEnoughTickets, "Not enough play tickets.");
				State.ShoesTicket -= count;
			}
			else if (type == 2)
			{
				if (State.MedalTicket < count) throw new ApiFault(FaultCode.NotEnoughTickets, "Not enough arena tickets.");
				State.MedalTicket -= count;
			}
		}

		JObject EnterGame(JObject request, string mode, int matchType, string gameClass)
		{
			RequireSession(request);
			JObject stage = Data.Stage(I(request, "StageInfoIdx"), I(request, "StageType"), I(request, "StageSeq"), I(request, "GameDifficulty"));
			// A player who has not been through the tutorial plays it in place of the first stage entered;
			// else the stage is played in the game that ScenarioGameClass names (the ruin has APIs of its own).
			if (mode == "Scenario" && State.TutorialStatus < 2)
			{
				mode = "Tutorial";
				gameClass = "TutorialGame";
			}
			else if (mode == "Scenario" && !string.IsNullOrEmpty(ScenarioGameClass))
			{
				gameClass = ScenarioGameClass;
				mode = gameClass == "RuinGame" ? "Ruin" : mode;
			}
			if (stage == null)
			{
				if (mode != "Tutorial")
				{
					throw new ApiFault(FaultCode.UnknownData, "This stage does not exist.");
				}
				stage = new JObject(new JProperty("Idx", I(request, "StageInfoIdx")), new JProperty("StageType", I(request, "StageType")), new JProperty("StageSeq", Math.Max(1, I(request, "StageSeq"))), new JProperty("GameDifficulty", 1));
			}

			int limit = GameServerData.Int(stage, "PlayLimit");
			GameServerState.ScenarioClear clear = FindClear(GameServerData.Int(stage, "StageType"), GameServerData.Int(stage, "StageSeq"), GameServerData.Int(stage, "GameDifficulty"));
			if (mode == "Scenario" && limit > 0 && clear != null && clear.PlayCount >= limit)
			{
				throw new ApiFault(FaultCode.NotAllowed, "No more plays of this stage today.");
			}
			List<KeyValuePair<int, GameServerState.OwnedChar>> squad = Squad(matchType);
			if (squad.Count == 0)
			{
				throw new ApiFault(FaultCode.NotAllowed, "Your squad is empty.");
			}
			if (mode != "Tutorial")
			{
				TakeTickets(stage);
			}

			// The entry items: one of each owned consumable named is used.
			JArray used = new JArray();
			JArray entry = request["EnterPurchaseItem"] as JArray ?? new JArray();
			foreach (JObject item in entry.OfType<JObject>())
			{
				GameServerState.OwnedItem owned = State.ItemByCode(S(item, "ItemCode"));
				if (owned != null && owned.Left > 0)
				{
					owned.Used++;
					used.Add(owned.ItemCode);
				}
			}

			GameServerState.Match match = new GameServerState.Match()
			{
				Token = State.NextIdx() * 1000 + m_random.Next(1, 999),
				Mode = mode,
				MatchType = matchType,
				StageIdx = GameServerData.Int(stage, "Idx"),
				StageType = GameServerData.Int(stage, "StageType"),
				StageSeq = GameServerData.Int(stage, "StageSeq"),
				Difficulty = GameServerData.Int(stage, "GameDifficulty"),
			};
			match.SquadIdx.AddRange(squad.Select(p => p.Value.Idx));

			// The other players of the match: the ones the client chose, else the made-up users.
			JArray users = request["ExpeditionUsers"] as JArray ?? new JArray();
			List<GameServerState.OwnedChar> opponents = new List<GameServerState.OwnedChar>();
			foreach (JObject user in users.OfType<JObject>())
			{
				foreach (JObject c in (user["ExpeditionChars"] as JArray ?? new JArray()).OfType<JObject>())
				{
					opponents.Add(new GameServerState.OwnedChar() { Idx = L(c, "OwnedCharInfoIdx"), CID = I(c, "CID"), Class = I(c, "Class"), Grade = I(c, "Grade"), Level = Math.Max(1, I(c, "Level")) });
				}
			}
			if (mode == "Arena" && opponents.Count == 0 && State.Others.Count > 0)
			{
				opponents.AddRange(State.Others[0].Squad);
				users.Add(OtherUserJson(State.Others[0]));
			}

			JObject map = BuildLevelMap(match, stage, opponents);
			State.CurrentMatch = match;

			JObject reply = Ok();
			reply["EnterGameToken"] = match.Token;
			reply["GridMapData"] = map;
			reply["OpenendedVariable"] = "?GameClass=" + gameClass;
			// A stage with a time limit (the co-op raids) ends on it: the game reads TimeLimit from the options.
			if (GameServerData.Int(stage, "TimeLimit") > 0)
			{
				reply["OpenendedVariable"] += "?TimeLimit=" + GameServerData.Int(stage, "TimeLimit");
			}
			// The wave defense is won on its goal score: every enemy of the map beaten.
			if (gameClass == "WaveGame")
			{
				reply["OpenendedVariable"] += "?GoalScore=" + map["BattleZoneInfos"].Sum(zone => zone["GamePawns"].Count());
			}
			reply["ExpeditionCharData"] = new JArray(squad.Select(p => ExpeditionCharJson(p.Value, p.Key)));
			// The ruin's crew goes on with the HP that its last play ended with (the crew HP list that LeaveRuinGame kept).
			JObject crewHP = mode == "Ruin" && !string.IsNullOrEmpty(State.RuinStateJson) ? JObject.Parse(State.RuinStateJson) : new JObject();
			foreach (JObject member in reply["ExpeditionCharData"])
			{
				if (crewHP[member["OwnedCharInfoIdx"].ToString()] != null)
				{
					member["HP"] = crewHP[member["OwnedCharInfoIdx"].ToString()];
				}
			}
			reply["EnterPurchaseItem"] = used;
			if (mode == "COOPSkirmish" || mode == "Arena" || mode == "Tutorial" || mode == "Ruin")
			{
				reply["FriendExpeditionUserData"] = users;
			}
			if (mode == "COOPSkirmish")
			{
				reply["stageBossInfo"] = BossJson(match, stage);
			}
			if (mode == "Ruin")
			{
				reply["GamePlayStateJson"] = State.RuinStateJson ?? string.Empty;
			}
			return reply;
		}

		JObject BossJson(GameServerState.Match match, JObject stage)
		{
			int cid = GameServerData.Int(stage, "BossCID");
			JObject info = Data.Character(cid);
			int level = Math.Max(1, GameServerData.Int(stage, "StageSeq", 1)) + 5;
			return new JObject(
				new JProperty("BossCharToken", match.Token * 10 + 1),
				new JProperty("CID", cid),
				new JProperty("Level", level),
				new JProperty("HP", GameServerData.Int(info, "HP", 5000) + GameServerData.Int(info, "AddHP") * (level - 1)),
				new JProperty("ATK", (int)(GameServerData.Float(info, "ATK", 200f) + GameServerData.Float(info, "AddATK") * (level - 1))),
				new JProperty("PDEF", GameServerData.Int(info, "PDEF")),
				new JProperty("MDEF", GameServerData.Int(info, "MDEF")),
				new JProperty("CDMG", GameServerData.Float(info, "CDMG")),
				new JProperty("CRI", GameServerData.Float(info, "CRI")),
				new JProperty("AGI", GameServerData.Float(info, "AGI")),
				new JProperty("ImmuneKnockdownRate", 50),
				new JProperty("ImmuneKnockbackRate", 50),
				new JProperty("ImmuneStunRate", 50),
				new JProperty("ImmunePowerdownRate", 50),
				new JProperty("TreasureBoxUIDs", new JArray(match.TreasureBoxes)),
				new JProperty("AdditionalInventory", new JArray()));
		}

		GameServerState.Match MatchOf(JObject request, string mode)
		{
			RequireSession(request);
			GameServerState.Match match = State.CurrentMatch;
			if (match == null || match.Token != L(request, "EnterGameToken") || match.Mode != mode)
			{
				throw new ApiFault(FaultCode.BadMatchToken, "This game was not entered.");
			}
			return match;
		}

		JObject StartMatch(JObject request, string mode)
		{
			GameServerState.Match match = MatchOf(request, mode);
			if (match.Started)
			{
				throw new ApiFault(FaultCode.BadMatchToken, "This match has already started.");
			}
			match.Started = true;
			JObject reply = Ok();
			reply["EnterGameToken"] = match.Token;
			return reply;
		}

		JObject EndMatch(JObject request, string mode)
		{
			GameServerState.Match match = MatchOf(request, mode);
			if (!match.Started || match.Ended)
			{
				throw new ApiFault(FaultCode.BadMatchToken, "This match is not being played.");
			}
			match.Ended = true;
			JObject reply = Ok();
			reply["EnterGameToken"] = match.Token;
			return reply;
		}

		/// <summary>
		/// Re-enters the current scenario stage after a defeat (the revival popup's): one revival item
		/// (PID2001, the item that the popup looks for) is used up and the stage's tickets are taken again.
		/// </summary>
		JObject RetryEnterScenarioGame(JObject request)
		{
			GameServerState.Match match = MatchOf(request, "Scenario");
			GameServerState.OwnedItem revival = State.ItemByCode("PID2001");
			if (revival == null || revival.Left <= 0)
			{
				throw new ApiFault(FaultCode.NotOwned, "You have no revival item.");
			}
			revival.Used++;
			JObject stage = Data.Stage(match.StageIdx, match.StageType, match.StageSeq, match.Difficulty);
			if (stage != null)
			{
				TakeTickets(stage);
			}
			match.Started = true;
			match.Ended = false;
			return Ok();
		}

		static bool IsWin(int matchResultType)
		{
			return matchResultType >= 1 && matchResultType <= 3;
		}

		/// <summary>Adds experience to a character and levels it (CharacterExp of GamePlayLevelExp).</summary>
		void GiveCharExp(GameServerState.OwnedChar c, int exp)
		{
			c.Exp += exp;
			int need;
			while ((need = Data.ExpToNextLevel(c.Level, "CharacterExp")) > 0 && c.Exp >= need)
			{
				c.Exp -= need;
				c.Level++;
			}
		}

		void GivePlayerExp(int exp)
		{
			GameServerState s = State;
			s.PlayerExp += exp;
			int need;
			while ((need = Data.ExpToNextLevel(s.PlayerLevel, "PlayerExp")) > 0 && s.PlayerExp >= need)
			{
				s.PlayerExp -= need;
				s.PlayerLevel++;
			}
		}

		JObject LeaveGame(JObject request, string mode)
		{
			GameServerState.Match match = MatchOf(request, mode);
			GameServerState s = State;
			JObject stage = Data.Stage(match.StageIdx, match.StageType, match.StageSeq, match.Difficulty) ?? new JObject();
			int resultType = I(request, "MatchResultType");
			bool win = IsWin(resultType) && match.Started;
			int seq = Math.Max(1, match.StageSeq);
			int difficulty = Math.Max(1, match.Difficulty);

			int gold = win ? 100 * seq * difficulty : 0;
			int charExp = win ? 30 * seq * difficulty : 0;
			int playerExp = win ? 20 * Math.Max(1, GameServerData.Int(stage, "TicketCount", 1)) * seq : 0;
			int grade = 0;
			if (win)
			{
				grade = mode == "Scenario" ? Math.Max(1, 3 - Math.Min(2, I(request, "DeadPawnCount"))) : 3;
			}
			s.GameMoney += gold;
			GivePlayerExp(playerExp);

			// The opened treasure boxes of a won match pay the stage's RewardList in turn (a lost match's are lost).
			JArray boxes = new JArray();
			JObject acquired = new JObject();
			string[] rewards = GameServerData.Str(stage, "RewardList").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			int n = 0;
			foreach (long uid in Longs(request, "TreasureBoxUIDData").Distinct())
			{
				if (!win || !match.TreasureBoxes.Remove(uid))
				{
					continue;
				}
				string reward = rewards.Length > 0 ? rewards[n++ % rewards.Length].Trim() : "GOLD";
				Granted granted = reward == "GOLD" ? Grant(1, "GOLD", 50 * seq) : Grant(0, reward, 1);
				if (granted.Crest != null)
				{
					acquired[granted.Crest.Idx.ToString()] = CrestJson(granted.Crest);
				}
				boxes.Add(new JObject(
					new JProperty("TreasureBoxUID", uid),
					new JProperty("RewardItemType", granted.ItemType),
					new JProperty("RewardItemCode", granted.ItemCode ?? string.Empty),
					new JProperty("RewardAmount", granted.Amount),
					new JProperty("OwnedItemInfoIdx", granted.OwnedIdx)));
			}

			JArray results = new JArray();
			foreach (long idx in match.SquadIdx)
			{
				GameServerState.OwnedChar c = s.Char(idx);
				if (c == null)
				{
					continue;
				}
				GiveCharExp(c, charExp);
				JObject stats = CharStats(c);
				results.Add(new JObject(
					new JProperty("OwnedCharInfoIdx", c.Idx),
					new JProperty("PlayRewardExp", charExp),
					new JProperty("ReflectExp", c.Exp),
					new JProperty("ReflectLevel", c.Level),
					new JProperty("ReflectHP", stats["HP"]),
					new JProperty("ReflectSTR", stats["STR"]),
					new JProperty("ReflectDEX", stats["DEX"]),
					new JProperty("ReflectWIS", stats["WIS"]),
					new JProperty("ReflectPDEF", stats["PDEF"]),
					new JProperty("ReflectMDEF", stats["MDEF"]),
					new JProperty("ReflectCRI", stats["CRI"]),
					new JProperty("ReflectRESI", stats["RESI"]),
					new JProperty("ReflectATK", stats["ATK"])));
			}

			JObject reply = Ok();
			switch (mode)
			{
				case "Scenario":
					RecordScenario(match, win, grade);
					break;
				case "Ruin":
					RecordRuin(match, win, S(request, "GamePlayStateJson"));
					break;
				case "Tutorial":
					s.TutorialStatus = 2;
					break;
				case "Arena":
					// A draw (MatchResultType 8, the arena's Draw) neither gains nor loses rank points.
					int rankPoint = win ? 10 + 2 * s.WinningStreak : resultType == 8 ? 0 : -5;
					int arenaPoint = win ? 5 : 1;
					s.WinningStreak = win ? s.WinningStreak + 1 : 0;
					s.RankPoint = Math.Max(0, s.RankPoint + rankPoint);
					s.ArenaPoint += arenaPoint;
					reply["ConsecutiveVictories"] = s.WinningStreak;
					reply["AcquireRankPoint"] = rankPoint;
					reply["AcquireArenaPoint"] = arenaPoint;
					break;
			}

			match.Left = true;
			s.LastLeftMatch = match;
			s.CurrentMatch = null;

			reply["ClearGrade"] = grade;
			reply["ClearExp"] = playerExp;
			reply["ClearGold"] = gold;
			reply["TreasureBoxRewardItem"] = boxes;
			reply["AcquiredCreateItemData"] = acquired;
			reply["MatchResult"] = results;
			reply["PlayerInfo"] = PlayerInfoJson(true);
			return reply;
		}

		void RecordScenario(GameServerState.Match match, bool win, int grade)
		{
			GameServerState s = State;
			GameServerState.ScenarioClear clear = FindClear(match.StageType, match.StageSeq, match.Difficulty);
			if (clear == null)
			{
				clear = new GameServerState.ScenarioClear() { StageType = match.StageType, StageSeq = match.StageSeq, Difficulty = match.Difficulty };
				s.ScenarioClears.Add(clear);
			}
			clear.PlayCount++;
			if (win)
			{
				clear.ClearGrade = Math.Max(clear.ClearGrade, grade);
				int d = Math.Min(3, Math.Max(1, match.Difficulty));
				if (match.StageType > s.ProgressType[d] || (match.StageType == s.ProgressType[d] && match.StageSeq > s.ProgressSeq[d]))
				{
					s.ProgressType[d] = match.StageType;
					s.ProgressSeq[d] = match.StageSeq;
				}
			}
		}

		void RecordRuin(GameServerState.Match match, bool win, string gamePlayStateJson)
		{
			GameServerState s = State;
			if (s.RuinPlayDay < DateTime.UtcNow.Date)
			{
				s.RuinProgressSeq = 0;
			}
			s.RuinPlayDay = DateTime.UtcNow.Date;
			// A lost play ends the crew's run: the next one starts with the crew's full HP.
			if (!win)
			{
				s.RuinStateJson = string.Empty;
			}
			else if (!string.IsNullOrEmpty(gamePlayStateJson))
			{
				try
				{
					JObject.Parse(gamePlayStateJson);
					s.RuinStateJson = gamePlayStateJson;
				}
				catch (JsonException)
				{
				}
			}
			if (win)
			{
				s.RuinProgressType = match.StageType;
				s.RuinProgressSeq = Math.Max(s.RuinProgressSeq, match.StageSeq);
			}
		}
	}
}
