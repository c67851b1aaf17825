// Stands in for the game's server (the CYRATIA API server): an HTTP listener on 127.0.0.1 that speaks the client's protocol and answers every API of HHHttpClient from one in-memory account.
//======================================================================================================
// What it answers, and how (the protocol is the one at the top of the client's NetHttpClient.cs):
//   Every request: POST (or GET ?data=) {base}/{API}; the body is decrypted with the initial secret,
//   or with the agreed key named by X-CYRATIA-Session (an unknown pair: HTTP 401); the
//   X-CYRATIA-Signature HMAC is checked (a wrong one: HTTP 403); an undecodable body: HTTP 400. The
//   answer is the API's JSON with "Fault", encrypted with the secret that opened the request. An API
//   name it does not know: the plain text "UnknownAction". A bad SessionID, a missing thing or too
//   little currency/tickets: a Fault with HasError and a negative Code (see FaultCode). A session
//   expires after an hour of Clock time without a request (Fault ExpiredSession, which the client
//   answers by going back to its login).
//   Account (GameServerAccountApis.cs): Auth (Diffie-Hellman, P=83 G=8: ServerExp, versions),
//     JoinGuest (a new GuestID), LoginInternal / LoginExternal / LoginExternalGuest (a SessionID and
//     the TutorialStatus: 0 until CreateNickName), CreateNickName (length/character checks, then
//     TutorialStatus 1), Logout, RefreshSessionInternal/External, UnsuspendAccountInternal/External
//     (withdraws the account: the next guest login makes a new one),
//     DivertAccount (links the guest to the external ID), Notice, ConstData (every table file of the
//     data folder under its name, plus LocalizedText_KO), UserInfo (user, player, characters, the
//     three squads, crests, items, attendance, scenario and ruin progress, ad counts), PlayerInfo,
//     StageClearInfo, RefreshPlayTicket (tickets charge by Clock time, ScenarioPlayTicketChargeTime
//     minutes each, up to the level's MaxTicket), UpdateTutorialStatus.
//   Shop (GameServerShopApis.cs): ShopItemPurchase (pays the CurrencyType price of a ShopItemInfo
//     row, grants its reward), ShopIAPItemPurchase (a purchase token), ShopIAPItemVerify (the
//     receipt is never valid: Fault InvalidReceipt), SellOwnedItem, ShopInventoryPurchase (+crest
//     slots), LimitedShopItemInfo, PreviewAds / ReceiptAdsItem (daily count, a crystal reward).
//   Matches (GameServerMatchApis.cs): OrganizeExpedition, OrganizePunitiveExpedition,
//     GetExpeditionInfo, MatchExpedition (the made-up users' squads), NotifyEnterGame,
//     StandbyArenaGame (ranks), and Enter/Start/End/Leave of Scenario (also WaveDefense),
//     COOPSkirmish, Ruin, Arena and Tutorial, plus RetryEnterScenarioGame: Enter checks the stage and
//     takes its tickets (EnterScenarioGame of a player whose TutorialStatus is below 2 enters the
//     tutorial instead, ticket-free; leaving it sets 2), uses the entry items, and returns an EnterGameToken, the level map
//     (GridMapData, see GameServerLevelMap.cs), "?GameClass=..." in OpenendedVariable and the squad;
//     Start and End must follow with that token; Leave pays gold, experience (players and
//     characters level up), the opened treasure boxes' rewards, records clears and arena points.
//   Items (GameServerItemApis.cs): MailBox, ReceiveMailBoxItem, ReceiveAllMailBoxItem,
//     DeleteMailBoxItem, UpgradeOwnedCharacter (soul stones + gold: a new hero or a grade),
//     SellOwnedCrestItem, EnchantOwnedCrestItem, CompoundOwnedCrestItem, EquipItem, UnEquipItem,
//     Progress/Start/Cancel/ReceiptFormChangeOwnedCrestItem, DailyAttend, ReceiveDailyAttendItem.
//   Friends (GameServerFriendApis.cs): PlatformFriends, RecommendFriends, InviteFriend,
//     AcceptFriend, RejectFriend, GameFriends, NotifyDataRequest.
// Dates: the replies the client reads with MiniJson carry Unix seconds (FromTimestamp); the ones it
// reads with Newtonsoft into DateTime carry ISO 8601 text.
//======================================================================================================
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HiddenHeartServer
{
	/// <summary>
	/// The game's server stand-in. new GameServer(gameDataFolder).Start(0) listens on a free port of
	/// 127.0.0.1 and returns the base URL to give the client (CYRATIA_API_HOST); Stop() ends it.
	/// </summary>
	public partial class GameServer : IDisposable
	{
		/// <summary>The negative Fault codes the server answers with.</summary>
		public static class FaultCode
		{
			public const int ExpiredSession = -998;
			public const int NotEnoughCurrency = -101;
			public const int NotEnoughTickets = -102;
			public const int UnknownData = -103;
			public const int BadMatchToken = -104;
			public const int NotOwned = -105;
			public const int NotAllowed = -106;
			public const int BadRequest = -400;
			public const int ServerError = -500;
			public const int InvalidReceipt = -2001;
		}

		/// <summary>A refusal of an API: answered as its Fault.</summary>
		public class ApiFault : Exception
		{
			public int Code { get; private set; }
			public ApiFault(int code, string message) : base(message) { Code = code; }
		}

		public const string ApiPath = "API";
		public const string ClientVersion = "1.0";

		readonly object m_lock = new object();
		readonly GameServerCodec m_codec = new GameServerCodec();
		readonly Dictionary<string, Func<JObject, JObject>> m_apis = new Dictionary<string, Func<JObject, JObject>>(StringComparer.Ordinal);
		readonly Random m_random = new Random(1234);
		HttpListener m_listener;
		Thread m_thread;
		volatile bool m_running;

		public GameServerData Data { get; private set; }
		public GameServerState State { get; private set; }

		/// <summary>The request signature key and service secret the client signs with.</summary>
		public string HMacSecret { get; }
		public string SvcSecret { get; }
		public bool VerifySignature { get; }
		/// <summary>The server's clock for the play tickets' charge (default: the host's UTC clock).</summary>
		public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

		public int Port { get; private set; }
		/// <summary>The URL to point the client at: http://127.0.0.1:{port}/API.</summary>
		public string BaseUrl { get { return string.Format("http://127.0.0.1:{0}/{1}", Port, ApiPath); } }

		/// <summary>A server over the game tables of gameDataFolder (e.g. the program's Resources/GameData).</summary>
		public GameServer(string gameDataFolder)
		{
			Data = new GameServerData(gameDataFolder);
			State = NewAccountState();
			HMacSecret = "<HMAC_SECRET>";
			SvcSecret = "<SERVICE_SECRET>";
			VerifySignature = true;
			RegisterAccountApis();
			RegisterShopApis();
			RegisterMatchApis();
			RegisterItemApis();
			RegisterFriendApis();
		}

		/// <summary>
		/// Starts listening on 127.0.0.1:port (0: a free port) and returns the base URL.
		/// </summary>
		public string Start(int port)
		{
			if (m_running)
			{
				return BaseUrl;
			}
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			m_listener = new HttpListener();
			m_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			m_listener.Start();
			m_running = true;
			m_thread = new Thread(Listen) { IsBackground = true, Name = "GameServer" };
			m_thread.Start();
			return BaseUrl;
		}

		/// <summary>Stops listening; the state stays (Start again serves the same account).</summary>
		public void Stop()
		{
			if (!m_running)
			{
				return;
			}
			m_running = false;
			try
			{
				m_listener.Stop();
				m_listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
			if (m_thread != null && m_thread != Thread.CurrentThread)
			{
				m_thread.Join(2000);
			}
			m_thread = null;
			m_listener = null;
		}

		public void Dispose()
		{
			Stop();
		}

		void Listen()
		{
			while (m_running)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					break;
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			try
			{
				string api = ApiName(context.Request.Url.AbsolutePath);
				string body;
				if (context.Request.HttpMethod == "GET")
				{
					body = context.Request.QueryString["data"] ?? string.Empty;
				}
				else
				{
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					{
						body = reader.ReadToEnd();
					}
				}

				int status;
				string answer = Answer(api, body, context.Request.Headers["X-CYRATIA-Session"], context.Request.Headers["X-CYRATIA-Pad"], context.Request.Headers["X-CYRATIA-Signature"], out status);
				Reply(context, status, answer);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[GameServer] " + e);
				try { Reply(context, 500, "server error"); } catch (Exception) { }
			}
		}

		static void Reply(HttpListenerContext context, int status, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.OutputStream.Close();
		}

		static string ApiName(string path)
		{
			string trimmed = (path ?? string.Empty).Trim('/');
			int slash = trimmed.LastIndexOf('/');
			return slash >= 0 ? trimmed.Substring(slash + 1) : trimmed;
		}

		/// <summary>
		/// One request of the protocol, without the HTTP: the response body and its HTTP status
		/// (tests may call it directly).
		/// </summary>
		public string Answer(string api, string body, string sessionHeader, string pad, string signature, out int status)
		{
			Func<JObject, JObject> handler;
			if (!m_apis.TryGetValue(api ?? string.Empty, out handler))
			{
				status = 200;
				return "UnknownAction";
			}

			string secret = m_codec.SecretOfSession(sessionHeader);
			if (secret == null)
			{
				status = 401;
				return "unknown session";
			}
			if (VerifySignature && !string.Equals(signature, GameServerCodec.Sign(HMacSecret, SvcSecret, api, pad ?? string.Empty, body), StringComparison.Ordinal))
			{
				status = 403;
				return "bad signature";
			}

			string json = GameServerCodec.DecodeBody(body, secret);
			JObject request = null;
			try
			{
				request = json != null ? JObject.Parse(json) : null;
			}
			catch (JsonException)
			{
			}
			if (request == null)
			{
				status = 400;
				return "bad body";
			}

			JObject response;
			lock (m_lock)
			{
				try
				{
					response = handler(request) ?? new JObject();
					if (response["Fault"] == null)
					{
						response.AddFirst(new JProperty("Fault", Fault(false, 0, string.Empty)));
					}
				}
				catch (ApiFault fault)
				{
					response = new JObject(new JProperty("Fault", Fault(true, fault.Code, fault.Message)));
				}
				catch (Exception e) when (!(e is OutOfMemoryException))
				{
					Console.Error.WriteLine("[GameServer] {0}: {1}", api, e);
					response = new JObject(new JProperty("Fault", Fault(true, FaultCode.ServerError, api + " failed: " + e.Message)));
				}
			}

			string text = response.ToString(Formatting.None);
			status = 200;
			return GameServerCodec.EncodeBody(text, secret);
		}

		#region Helpers of the APIs

		static JObject Fault(bool hasError, int code, string message)
		{
			return new JObject(
				new JProperty("HasError", hasError),
				new JProperty("Code", code),
				new JProperty("Message", message ?? string.Empty),
				new JProperty("RedirectURL", string.Empty));
		}

		/// <summary>An empty successful response.</summary>
		static JObject Ok()
		{
			return new JObject(new JProperty("Fault", Fault(false, 0, string.Empty)));
		}

		static long L(JObject request, string field)
		{
			JToken token = request[field];
			if (token == null || token.Type == JTokenType.Null)
			{
				return 0;
			}
			try
			{
				return (long)Math.Round((double)token);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
			{
				return 0;
			}
		}

		static int I(JObject request, string field)
		{
			return (int)L(request, field);
		}

		static string S(JObject request, string field)
		{
			JToken token = request[field];
			return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString();
		}

		static List<long> Longs(JObject request, string field)
		{
			List<long> values = new List<long>();
			JArray array = request[field] as JArray;
			if (array != null)
			{
				foreach (JToken token in array)
				{
					try { values.Add((long)Math.Round((double)token)); }
					catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException) { }
				}
			}
			return values;
		}

		static readonly TimeSpan SessionLifetime = TimeSpan.FromHours(1);

		/// <summary>Refuses a request whose SessionID is not the logged-in session, or whose session has had no request for SessionLifetime.</summary>
		void RequireSession(JObject request)
		{
			long session = L(request, "SessionID");
			if (State.SessionID == 0 || session != State.SessionID || Clock() - State.SessionUsed > SessionLifetime)
			{
				throw new ApiFault(FaultCode.ExpiredSession, "The session has expired. Please log in again.");
			}
			State.SessionUsed = Clock();
		}

		static long Unix(DateTime utc)
		{
			if (utc <= new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))
			{
				return 0;
			}
			return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		static string Iso(DateTime utc)
		{
			return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>PlayerInfoData; dates as Unix seconds (MiniJson readers) or ISO text (Newtonsoft readers).</summary>
		JObject PlayerInfoJson(bool unixDates)
		{
			ChargeTickets();
			GameServerState s = State;
			return new JObject(
				new JProperty("PlayerLevel", s.PlayerLevel),
				new JProperty("PlayerExp", s.PlayerExp),
				new JProperty("GameMoney", s.GameMoney),
				new JProperty("GameCash", s.GameCash),
				new JProperty("ShoesPlayTicket", s.ShoesTicket),
				new JProperty("ShoesTicketNextChargeDate", unixDates ? (JToken)Unix(s.ShoesNextCharge) : Iso(s.ShoesNextCharge)),
				new JProperty("MedalPlayTicket", s.MedalTicket),
				new JProperty("CrestItemInventorySlots", s.CrestSlots),
				new JProperty("Friendship", s.Friendship),
				new JProperty("ArenaPoint", s.ArenaPoint));
		}

		/// <summary>
		/// A character's stats at its level and grade, as the client counts them: the table's base plus
		/// the AddHP/AddATK of each level passed (CharacterLevelGrowthStat's row, else the character's
		/// own), and 10% for each grade above the table's.
		/// </summary>
		JObject CharStats(GameServerState.OwnedChar c)
		{
			JObject info = Data.Character(c.CID);
			float hp = GameServerData.Int(info, "HP", 1000);
			float atk = GameServerData.Float(info, "ATK", 100f);
			for (int level = Math.Max(1, GameServerData.Int(info, "Level", 1)) + 1; level <= c.Level; level++)
			{
				JObject growth = Data.Rows("CharacterLevelGrowthStat").Find(r => GameServerData.Int(r, "CID") == c.CID && GameServerData.Int(r, "Level") == level) ?? info;
				hp += GameServerData.Int(growth, "AddHP");
				atk += GameServerData.Float(growth, "AddATK");
			}
			float gradeRate = 1f + 0.1f * Math.Max(0, c.Grade - GameServerData.Int(info, "Grade", c.Grade));
			hp = (float)Math.Round(hp * gradeRate);
			atk = (float)Math.Round(atk * gradeRate);
			return new JObject(
				new JProperty("HP", (int)hp),
				new JProperty("HPA", 0),
				new JProperty("HPR", 0),
				new JProperty("STR", GameServerData.Int(info, "STR")),
				new JProperty("DEX", GameServerData.Int(info, "DEX")),
				new JProperty("WIS", GameServerData.Int(info, "WIS")),
				new JProperty("PDEF", GameServerData.Int(info, "PDEF")),
				new JProperty("MDEF", GameServerData.Int(info, "MDEF")),
				new JProperty("RESI", GameServerData.Float(info, "RESI")),
				new JProperty("CRI", GameServerData.Float(info, "CRI")),
				new JProperty("AGI", GameServerData.Float(info, "AGI")),
				new JProperty("ASPD", GameServerData.Int(info, "ASPD")),
				new JProperty("CDMG", GameServerData.Float(info, "CDMG")),
				new JProperty("ATK", (int)atk));
		}

		/// <summary>The crests a character wears, as the client reads them: {"crestIdx":[slot],...} in slot order.</summary>
		string CrestSlotJson(long ownedCharIdx)
		{
			JObject slots = new JObject();
			List<GameServerState.OwnedCrest> worn = State.Crests.FindAll(c => c.EquippedOn == ownedCharIdx);
			worn.Sort((a, b) => a.EquippedSlot.CompareTo(b.EquippedSlot));
			foreach (GameServerState.OwnedCrest crest in worn)
			{
				slots[crest.Idx.ToString()] = new JArray(crest.EquippedSlot);
			}
			return slots.ToString(Formatting.None);
		}

		/// <summary>OwnedCharInfo.</summary>
		JObject OwnedCharJson(GameServerState.OwnedChar c)
		{
			JObject json = new JObject(
				new JProperty("OwnedCharInfoIdx", c.Idx),
				new JProperty("CID", c.CID),
				new JProperty("Class", c.Class),
				new JProperty("Grade", c.Grade),
				new JProperty("Level", c.Level),
				new JProperty("EXP", c.Exp));
			json.Merge(CharStats(c));
			// The crest frame grows with the grade (Frame01 to Frame05).
			json["CrestFrameType"] = Math.Max(1, Math.Min(5, c.Grade));
			json["CrestItemSlotIdxDicJson"] = CrestSlotJson(c.Idx);
			json["ExceptOwnedItemState"] = 0;
			return json;
		}

		/// <summary>ExpeditionChar: the character and the slot it takes.</summary>
		JObject ExpeditionCharJson(GameServerState.OwnedChar c, int slot)
		{
			JObject json = OwnedCharJson(c);
			json.Remove("ExceptOwnedItemState");
			json["EquipSlotIdx"] = slot;
			return json;
		}

		/// <summary>OwnedCrestItemInfoData (ExceptOwnedItemState 6: worn; 7: in a form change).</summary>
		static JObject CrestJson(GameServerState.OwnedCrest c)
		{
			return new JObject(
				new JProperty("OwnedCrestItemInfoIdx", c.Idx),
				new JProperty("OwnedInfoIdx", c.Idx),
				new JProperty("ItemCode", c.ItemCode),
				new JProperty("LevelLimit", c.LevelLimit),
				new JProperty("EnchantLv", c.EnchantLv),
				new JProperty("EnchantAccumulatePoint", c.EnchantPoint),
				new JProperty("MainStatTypeValue", c.MainStatValue),
				new JProperty("SubStatTypeValue", c.SubStatValue),
				new JProperty("D_PDEF", c.D_PDEF),
				new JProperty("D_MDEF", c.D_MDEF),
				new JProperty("ExceptOwnedItemState", c.EquippedOn != 0 ? 6 : c.InFormChange ? 7 : 0));
		}

		/// <summary>OwnedPersistentItemInfo / OwnedConsumableItemInfo.</summary>
		static JObject ItemJson(GameServerState.OwnedItem item)
		{
			return new JObject(
				new JProperty(item.Consumable ? "OwnedConsumableItemInfoIdx" : "OwnedPersistentItemInfoIdx", item.Idx),
				new JProperty("ItemType", item.ItemType),
				new JProperty("ItemCode", item.ItemCode),
				new JProperty("AccumulateCount", item.Accumulate),
				new JProperty("UsedCount", item.Used));
		}

		#endregion
	}
}
