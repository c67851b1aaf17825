/*
 * Converts parsed MiniJson values (JSON objects and List<object> arrays) from the game server into
 * the HHProtocol response and data classes the client uses. Top-level readers such as
 * DeserializeLeaveGameResponse or DeserializeEnterCOOPSkirmishGameResponse read scalar fields with
 * ToInt, ToLong, ToFloat, ToString and ToBoolean. They pass nested objects and arrays to the
 * smaller readers here, such as PlayerInfo to DeserializePlayerInfoData or character arrays to
 * DeserializeExpeditionChars, which calls DeserializeExpeditionChar for each element. No state is
 * shared between calls; each call builds new objects. Most single-object readers return null for
 * null input, and the list readers return an empty list for a null array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CYRATIA.Unity.Client;
using Telnolor.Helper.MiniJson;
using Telnolor.Helper;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.Level;


namespace CYRATIA.Unity.Client
{	
	public static class HHProtocolExtensions
	{
		/// <summary>
		/// Copies the elements as they are into a List&lt;object&gt; so a typed list can be written
		/// back as a JSON array; a null source gives an empty list, not null.
		/// </summary>
		public static List<object> SerializeBasicList<T>(this List<T> thisObject)
		{
			var jsonList = new List<object>();
			// The null-conditional count makes a null list behave like an empty one, so the loop
			// body never runs and no NullReferenceException is raised.
			for (int i = 0, d = thisObject?.Count ?? 0; i < d; i++)
				jsonList.Add(thisObject[i]);
			return jsonList;
		}

		/// <summary>
		/// Inverse of SerializeBasicList: each element is cast with (T), which is an unboxing or
		/// reference cast, not a numeric conversion, so every element must already have runtime
		/// type T (a boxed double read as long throws InvalidCastException); a null array gives an
		/// empty list.
		/// </summary>
		public static List<T> DeserializeBasicList<T>(this List<object> thisJson)
		{
			var contentList = new List<T>();
			for (int i = 0, d = thisJson?.Count ?? 0; i < d; i++)
				contentList.Add((T)thisJson[i]);
			return contentList;
		}


		#region 1. 게임로비 중심의 Protocol의 Class 리스트화 작업

		//리턴 데이터 MatchResultData 클래스 변환함수
		public static HHProtocol.MatchResultData DeserializeMatchResultData(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}
			var matchResultData = new HHProtocol.MatchResultData()
			{
				OwnedCharInfoIdx = thisJson.ToLong("OwnedCharInfoIdx"),
				PlayRewardExp = thisJson.ToInt("PlayRewardExp"),
				ReflectExp = thisJson.ToInt("ReflectExp"),
				ReflectLevel = thisJson.ToInt("ReflectLevel"),
				ReflectHP = thisJson.ToInt("ReflectHP"),
				ReflectATK = thisJson.ToInt("ReflectATK"),
				ReflectPDEF = thisJson.ToInt("ReflectPDEF"),
				ReflectMDEF = thisJson.ToInt("ReflectMDEF"),
				ReflectSTR = thisJson.ToInt("ReflectSTR"),
				ReflectDEX = thisJson.ToInt("ReflectDEX"),
				ReflectWIS = thisJson.ToInt("ReflectWIS"),
				ReflectCRI = thisJson.ToFloat("ReflectCRI"),
				ReflectRESI = thisJson.ToFloat("ReflectRESI"),
			};

			return matchResultData;
		}

		//리턴 데이터 TreasureBoxRewardItemData 클래스 변환함수
		public static HHProtocol.TreasureBoxRewardItemData DeserializeTreasureBoxRewardItemData(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			HHProtocol.TreasureBoxRewardItemData reItemData = new HHProtocol.TreasureBoxRewardItemData()
			{
				TreasureBoxUID = thisJson.ToLong("TreasureBoxUID"),
				RewardItemType = thisJson.ToInt("RewardItemType"),
				RewardItemCode = thisJson.ToString("RewardItemCode"),
				RewardAmount = thisJson.ToInt("RewardAmount"),
				OwnedItemInfoIdx = thisJson.ToLong("OwnedItemInfoIdx"),
			};
			return reItemData;
		}

		/// <summary>
		/// Reads an array of character objects; a null or empty array gives an empty list, never
		/// null.
		/// </summary>
		public static List<HHProtocol.OwnedCharInfo> DeserializeOwnedCharInfos(this List<object> thisJsonOwnedCharInfos)
		{
			List<HHProtocol.OwnedCharInfo> retList = null;
			int jsonCount = thisJsonOwnedCharInfos?.Count ?? 0;

			// Presizing only sets the capacity to the element count; the result is the same as
			// with the default constructor.
			if (jsonCount > 0)
			{
				retList = new List<OwnedCharInfo>(jsonCount);
			}
			else
			{
				retList = new List<OwnedCharInfo>();
			}

			//{"OwnedCharInfoIdx":1291,"CID":11,"Class":0,"Grade":0,"Level":0,"EXP":0,"HP":110,"HPA":0,"HPR":0,"STR":31,"DEX":19,"WIS":12,"PDEF":14,"MDEF":1,"RESI":0.0000,"CRI":0.0000,
			//"AGI":9.5824,"ASPD":950,"CDMG":0.0000,"ATK":28,"CrestFrameType":0,"ExceptOwnedItemState":0} -- JSON에 따른 리스트 Class정의
			//{"576460752303423140":[0.0],"576460752303423141":[1.0]}{"576460752303423075":[3.0],"576460752303423076":[2.0],"576460752303423084":[1.0],"576460752303423097":[0.0]}
			//{"576460752303384655":[7.0],"576460752303384905":[0.0],"576460752303385582":[1.0],"576460752303385702":[3.0],"576460752303389706":[2.0],"576460752303390426":[5.0],"576460752303392137":[4.0],"576460752303392982":[6.0]}
			for (int i = 0; i < jsonCount; ++i)
			{
				// An element that is not a JSON object becomes null through 'as';
				// DeserializeOwnedCharInfo then returns null, so the list keeps a null entry at
				// that index instead of skipping it.
				JSON jsonOwnedCharInfo = thisJsonOwnedCharInfos[i] as JSON;
				retList.Add(jsonOwnedCharInfo.DeserializeOwnedCharInfo());
			}

			return retList;
		}

		/// <summary>
		/// Reads the flat character stats, then unpacks the crest slots from the
		/// CrestItemSlotIdxDicJson string field into the four CrestItemN / CrestItemNSlotIdx pairs.
		/// </summary>
		public static HHProtocol.OwnedCharInfo DeserializeOwnedCharInfo(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			HHProtocol.OwnedCharInfo ownedCharInfo = new HHProtocol.OwnedCharInfo()
			{
				OwnedCharInfoIdx = thisJson.ToLong("OwnedCharInfoIdx"),
				CID = thisJson.ToInt("CID"),
				Class = thisJson.ToInt("Class"),
				Grade = thisJson.ToInt("Grade"),
				Level = thisJson.ToInt("Level"),
				EXP = thisJson.ToInt("EXP"),
				HP = thisJson.ToInt("HP"),
				HPA = thisJson.ToInt("HPA"),
				HPR = thisJson.ToInt("HPR"),
				STR = thisJson.ToInt("STR"),
				DEX = thisJson.ToInt("DEX"),
				WIS = thisJson.ToInt("WIS"),
				PDEF = thisJson.ToInt("PDEF"),
				MDEF = thisJson.ToInt("MDEF"),
				RESI = thisJson.ToFloat("RESI"),
				CRI = thisJson.ToFloat("CRI"),
				AGI = thisJson.ToFloat("AGI"),
				ASPD = thisJson.ToInt("ASPD"),
				CDMG = thisJson.ToFloat("CDMG"),
				ATK = thisJson.ToInt("ATK"),
				CrestFrameType = thisJson.ToInt("CrestFrameType"),
				ExceptOwnedItemState = thisJson.ToInt("ExceptOwnedItemState"),
			};

			// The crest map arrives as a JSON string nested inside the object, not as a
			// sub-object, so it has to be parsed a second time; a missing or empty string leaves
			// all crest fields at their defaults.
			string strTempCrestDicSlotInfos = thisJson.ToString("CrestItemSlotIdxDicJson");
			if (string.IsNullOrEmpty(strTempCrestDicSlotInfos) == false)
			{
				// The verbatim literals replace each backslash-quote pair with a bare quote, so an
				// escaped text such as {\"12\":[0]} becomes {"12":[0]} before it is parsed.
				JSON jsonDocArmoryCrestData = new JSON(strTempCrestDicSlotInfos.Replace(@"\""", @""""));

				// Counts fields in the order the parsed object enumerates them; that position, not
				// the key or the slot value, decides which CrestItemN pair is filled.
				int nCrestDataType = 0;
				// Each field maps a crest item id (the key, as a string) to a one-element array
				// holding its slot index; with {"A":[0],"B":[1]} the first pass sets CrestItem1 =
				// A with slot 0 and the second sets CrestItem2 = B with slot 1.
				foreach (var fieldOne in jsonDocArmoryCrestData.fields)
				{
					List<object> jsonArray = fieldOne.Value as List<object>;
					switch (nCrestDataType)
					{  //"576460752303423140":[0.0],          "576460752303423141":[1.0]}{"576460752303423075":[3.0],"576460752303423076":[2.0],"576460752303423097":[0.0]}                
						case 0:
							{
								ownedCharInfo.CrestItem1 = fieldOne.Key.ToInt64Ex();
								// The value is unboxed to long and then narrowed to int, so the
								// array's first element must be a boxed long; an empty array
								// throws ArgumentOutOfRangeException.
								ownedCharInfo.CrestItem1SlotIdx = (int)(long)jsonArray[0];
							}
							break;
						case 1:
							{
								ownedCharInfo.CrestItem2 = fieldOne.Key.ToInt64Ex();
								ownedCharInfo.CrestItem2SlotIdx = (int)(long)jsonArray[0];
							}
							break;
						case 2:
							{
								ownedCharInfo.CrestItem3 = fieldOne.Key.ToInt64Ex();
								ownedCharInfo.CrestItem3SlotIdx = (int)(long)jsonArray[0];
							}
							break;
						case 3:
							{
								ownedCharInfo.CrestItem4 = fieldOne.Key.ToInt64Ex();
								ownedCharInfo.CrestItem4SlotIdx = (int)(long)jsonArray[0];
							}
							break;
					}//end of switch
					// The counter advances on every field, so a fifth or later field matches no
					// case and is ignored.
					++nCrestDataType;
				}//end of foreach
			}

			return ownedCharInfo;
		}

		/// <summary>
		/// Reads the user header fields and delegates the ExpeditionChars array to
		/// DeserializeExpeditionChars, which gives an empty list when the key is missing or not an
		/// array.
		/// </summary>
		public static ExpeditionUser DeserializeExpeditionUser(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			ExpeditionUser expeditionUser = new ExpeditionUser()
			{
				UserInfoIdx = thisJson.ToLong("UserInfoIdx"),
				NickName = thisJson.ToString("NickName"),
			};

			// Called as a static method on the array; a missing key gives null from 'as', which
			// the list reader turns into an empty list.
			expeditionUser.ExpeditionChars = DeserializeExpeditionChars(thisJson["ExpeditionChars"] as List<object>);

			return expeditionUser;
		}

		public static List<ExpeditionUser> DeserializeExpeditionUsers(this List<object> thisJsonExpeditionUsers)
		{
			List<ExpeditionUser> retList = null;
			int jsonCount = thisJsonExpeditionUsers?.Count ?? 0;

			if (jsonCount > 0)
			{
				retList = new List<ExpeditionUser>(jsonCount);
			}
			else
			{
				retList = new List<ExpeditionUser>();
			}

			for (int i = 0; i < jsonCount; ++i)
			{
				// Non-object elements become null entries because DeserializeExpeditionUser
				// returns null for null input.
				JSON jsonExpeditionUser = thisJsonExpeditionUsers[i] as JSON;
				retList.Add(jsonExpeditionUser.DeserializeExpeditionUser());
			}

			return retList;
		}

		public static List<HHProtocol.ExpeditionChar> DeserializeExpeditionChars(this List<object> thisJsonExpeditionChars)
		{
			List<HHProtocol.ExpeditionChar> retList = null;
			int jsonCount = thisJsonExpeditionChars?.Count ?? 0;

			if (jsonCount > 0)
			{
				retList = new List<ExpeditionChar>(jsonCount);
			}
			else
			{
				retList = new List<ExpeditionChar>();
			}

			for (int i = 0; i < jsonCount; ++i)
			{
				// As in the other list readers, a non-object element adds a null entry and does
				// not shorten the list.
				JSON jsonExpeditionChar = thisJsonExpeditionChars[i] as JSON;
				retList.Add(jsonExpeditionChar.DeserializeExpeditionChar());
			}

			return retList;
		}

		public static ExpeditionChar DeserializeExpeditionChar(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// Unlike DeserializeOwnedCharInfo, the crest map string is kept raw in
			// CrestItemSlotIdxDicJson and is not unpacked into slot fields.
			HHProtocol.ExpeditionChar expeditionChar = new HHProtocol.ExpeditionChar()
			{
				OwnedCharInfoIdx = thisJson.ToLong("OwnedCharInfoIdx"),
				EquipSlotIdx = thisJson.ToInt("EquipSlotIdx"),
				CID = thisJson.ToInt("CID"),
				Class = thisJson.ToInt("Class"),
				Grade = thisJson.ToInt("Grade"),
				Level = thisJson.ToInt("Level"),
				EXP = thisJson.ToInt("EXP"),
				HP = thisJson.ToInt("HP"),
				STR = thisJson.ToInt("STR"),
				DEX = thisJson.ToInt("DEX"),
				WIS = thisJson.ToInt("WIS"),
				PDEF = thisJson.ToInt("PDEF"),
				MDEF = thisJson.ToInt("MDEF"),
				RESI = thisJson.ToFloat("RESI"),
				CRI = thisJson.ToFloat("CRI"),
				AGI = thisJson.ToFloat("AGI"),
				ASPD = thisJson.ToInt("ASPD"),
				CDMG = thisJson.ToFloat("CDMG"),
				ATK = thisJson.ToInt("ATK"),
				HPA = thisJson.ToInt("HPA"),
				HPR = thisJson.ToInt("HPR"),
				CrestFrameType = thisJson.ToInt("CrestFrameType"),
				CrestItemSlotIdxDicJson = thisJson.ToString("CrestItemSlotIdxDicJson"),
			};

			return expeditionChar;

		}

		//`EnterPurchaseItem 구조 연구
		public static List<EnterPurchaseItemData> DeserializeEnterPurchaseItem(this List<object> thisEnterPurchaseItemData)
		{
			List<EnterPurchaseItemData> listEnterPurchaseItemData = null;
			int count = thisEnterPurchaseItemData?.Count ?? 0;

			if (count > 0)
			{
				listEnterPurchaseItemData = new List<EnterPurchaseItemData>(count);
			}
			else
			{
				listEnterPurchaseItemData = new List<EnterPurchaseItemData>();
			}

			for (int i = 0; i < count; i++)
			{
				// Unlike the other list readers, there is no null check between the 'as JSON' cast
				// and the field reads, so each element is expected to be a JSON object.
				JSON json = thisEnterPurchaseItemData[i] as JSON;
				EnterPurchaseItemData data = new EnterPurchaseItemData()
				{
					ItemIdx = json.ToInt("ItemIdx"),
					ItemCode = json.ToString("ItemCode"),
				};
				listEnterPurchaseItemData.Add(data);
			}


			return listEnterPurchaseItemData;
		}

		//PlayerInfoData 변환함수
		public static PlayerInfoData DeserializePlayerInfoData(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// Money and cash are read as long, while level, experience, tickets and points are
			// read as int.
			PlayerInfoData playerInfo = new PlayerInfoData()
			{
				PlayerLevel = thisJson.ToInt("PlayerLevel"),
				PlayerExp = thisJson.ToInt("PlayerExp"),
				GameMoney = thisJson.ToLong("GameMoney"),
				GameCash = thisJson.ToLong("GameCash"),
				ShoesPlayTicket = thisJson.ToInt("ShoesPlayTicket"),
				MedalPlayTicket = thisJson.ToInt("MedalPlayTicket"),
				CrestItemInventorySlots = thisJson.ToInt("CrestItemInventorySlots"),
				Friendship = thisJson.ToInt("Friendship"),
				ArenaPoint = thisJson.ToInt("ArenaPoint")
			};

			// Any exception while reading or converting the timestamp is caught, so a missing or
			// malformed value gives DateTime.MinValue instead of failing the whole PlayerInfo
			// parse; callers can test for MinValue.
			try
			{
				playerInfo.ShoesTicketNextChargeDate = thisJson.ToString("ShoesTicketNextChargeDate").FromTimestamp();
			}
			catch
			{
				playerInfo.ShoesTicketNextChargeDate = DateTime.MinValue;
			}

			return playerInfo;
		}



		//OwnedCrestItemInfo
		/*
		 OwnedInfoIdx	
ItemCode	
LevelLimit	
EnchantLv	
EnchantAccumulatePoint	
MainStatType	
MainStatTypeValue	
SubStatType	
SubStatTypeValue	
D_PDEF	
D_MDEF	
ExceptOwnedItemState	
Create_Date	
Last_Modify_Date		 */

		public static OwnedCrestItemInfoData DeserializeOwnedCrestItemInfoData(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// Builds one crest item from an object like those under AcquiredCreateItemData;
			// Create_Date and Last_Modify_Date are not read.
			OwnedCrestItemInfoData ownedCrestItemInfo = new OwnedCrestItemInfoData()
			{
				OwnedCrestItemInfoIdx = thisJson.ToLong("OwnedCrestItemInfoIdx", thisJson.ToLong("OwnedInfoIdx")),
				ItemCode = thisJson.ToString("ItemCode"),
				LevelLimit = thisJson.ToInt("LevelLimit"),
				EnchantLv = thisJson.ToInt("EnchantLv"),
				EnchantAccumulatePoint = thisJson.ToInt("EnchantAccumulatePoint"),
				MainStatTypeValue = thisJson.ToInt("MainStatTypeValue"),
				SubStatTypeValue = thisJson.ToFloat("SubStatTypeValue"),
				D_PDEF = thisJson.ToInt("D_PDEF"),
				D_MDEF = thisJson.ToInt("D_MDEF"),
				ExceptOwnedItemState = thisJson.ToInt("ExceptOwnedItemState"),
			};

			return ownedCrestItemInfo;
		}

		/// <summary>
		/// Converts an object keyed by item id strings into a dictionary of crest items; there is
		/// no null check here, so callers must check for null first, as
		/// DeserializeLeaveGameResponse and DeserializeLeaveArenaGameResponse do.
		/// </summary>
		public static Dictionary<long, OwnedCrestItemInfoData> DeserializeAcquiredCreateItemData(this JSON thisJson)
		{
			Dictionary<long, OwnedCrestItemInfoData> dicjsonSpecInfo = new Dictionary<long, OwnedCrestItemInfoData>();

			foreach (var fieldOne in thisJson.fields)
			{
				// Keys are strings in JSON, so each is converted to long with ToInt64Ex before use
				// as the dictionary key.
				long key = fieldOne.Key.ToInt64Ex();
				// A value that is not a JSON object becomes null through 'as', and the dictionary
				// then stores null for that key.
				OwnedCrestItemInfoData value = (fieldOne.Value as JSON).DeserializeOwnedCrestItemInfoData();
				// Dictionary.Add throws ArgumentException if two keys convert to the same long, so
				// duplicate ids abort the whole parse.
				dicjsonSpecInfo.Add(key, value);
			}

			return dicjsonSpecInfo;
		}


		/// <summary>
		/// Reads the result of leaving a game: clear rewards, reward boxes, created crest items,
		/// per-character match results and updated player info. There is no null check on the
		/// input, and every collection on the result is set to an empty list or dictionary when its
		/// key is missing.
		/// </summary>
		public static HHProtocol.LeaveGameResponse DeserializeLeaveGameResponse(this JSON thisJson)
		{
			HHProtocol.LeaveGameResponse response = new LeaveGameResponse()
			{
				ClearGrade = thisJson.ToInt("ClearGrade"),
				ClearExp = thisJson.ToInt("ClearExp"),
				ClearGold = thisJson.ToInt("ClearGold"),
			};

			//TreasureBoxRewardItem
			response.TreasureBoxRewardItem = new List<HHProtocol.TreasureBoxRewardItemData>();
			// A missing key gives null here, and the loop then runs zero times, leaving the empty
			// list created above.
			var jsonTreasureBoxRewardItem = thisJson["TreasureBoxRewardItem"] as List<object>;
			for (int i = 0, d = jsonTreasureBoxRewardItem?.Count ?? 0; i < d; i++)
			{
				// Non-object elements add null entries, because
				// DeserializeTreasureBoxRewardItemData returns null for null input.
				response.TreasureBoxRewardItem.Add((jsonTreasureBoxRewardItem[i] as JSON).DeserializeTreasureBoxRewardItemData());
			}

			//"AcquiredCreateItemData":{"576460752303466504":{"OwnedInfoIdx":1285,"ItemCode":"BLUEGIANTORC1","LevelLimit":12,"EnchantLv":0,"EnchantAccumulatePoint":0,"MainStatType":2,"MainStatTypeValue":11,"SubStatType":7,"SubStatTypeValue":0.0278,"D_PDEF":0,"D_MDEF":0,"ExceptOwnedItemState":0,"Create_Date":"\/Date(1477461692673)\/","Last_Modify_Date":"\/Date(1477461692673)\/"}},
			//AcquiredCreateItemData
			var jsonAcquiredCreateItemData = thisJson["AcquiredCreateItemData"] as JSON;
			// An absent object gives an empty dictionary instead of null, so callers can enumerate
			// AcquiredCreateItemData without a null check.
			if (null != jsonAcquiredCreateItemData)
			{
				response.AcquiredCreateItemData = jsonAcquiredCreateItemData.DeserializeAcquiredCreateItemData();
			}
			else
			{
				response.AcquiredCreateItemData = new Dictionary<long, OwnedCrestItemInfoData>();
			}

			//MatchResult
			var jsonMatchResult = thisJson["MatchResult"] as List<object>;
			response.MatchResult = new List<HHProtocol.MatchResultData>();

			// One MatchResultData is added for each array element, in array order; a missing array
			// leaves the list empty.
			for (int i = 0, d = jsonMatchResult?.Count ?? 0; i < d; i++)
			{
				response.MatchResult.Add((jsonMatchResult[i] as JSON).DeserializeMatchResultData());
			}

			//PlayerInfo
			response.PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData();

			// PlayerInfo can still be null when the key is missing, because
			// DeserializePlayerInfoData returns null for null input.
			return response;
		}

		/// <summary>
		/// Follows the same steps as DeserializeLeaveGameResponse and adds three arena fields:
		/// ConsecutiveVictories, AcquireRankPoint and AcquireArenaPoint; it has no null check on
		/// the input.
		/// </summary>
		public static HHProtocol.LeaveArenaResponse DeserializeLeaveArenaGameResponse(this JSON thisJson)
		{
			HHProtocol.LeaveArenaResponse response = new LeaveArenaResponse()
			{
				ClearGrade = thisJson.ToInt("ClearGrade"),
				ClearExp = thisJson.ToInt("ClearExp"),
				ClearGold = thisJson.ToInt("ClearGold"),
				ConsecutiveVictories = thisJson.ToInt("ConsecutiveVictories"),
				AcquireRankPoint = thisJson.ToInt("AcquireRankPoint"),
				AcquireArenaPoint = thisJson.ToInt("AcquireArenaPoint"),
			};

			//TreasureBoxRewardItem
			response.TreasureBoxRewardItem = new List<HHProtocol.TreasureBoxRewardItemData>();
			var jsonTreasureBoxRewardItem = thisJson["TreasureBoxRewardItem"] as List<object>;
			for (int i = 0, d = jsonTreasureBoxRewardItem?.Count ?? 0; i < d; i++)
			{
				response.TreasureBoxRewardItem.Add((jsonTreasureBoxRewardItem[i] as JSON).DeserializeTreasureBoxRewardItemData());
			}

			//AcquiredCreateItemData
			var jsonAcquiredCreateItemData = thisJson["AcquiredCreateItemData"] as JSON;
			// As in DeserializeLeaveGameResponse, a missing object gives an empty dictionary, not
			// null.
			if (null != jsonAcquiredCreateItemData)
			{
				response.AcquiredCreateItemData = jsonAcquiredCreateItemData.DeserializeAcquiredCreateItemData();
			}
			else
			{
				response.AcquiredCreateItemData = new Dictionary<long, OwnedCrestItemInfoData>();
			}

			//MatchResult
			var jsonMatchResult = thisJson["MatchResult"] as List<object>;
			response.MatchResult = new List<HHProtocol.MatchResultData>();

			for (int i = 0, d = jsonMatchResult?.Count ?? 0; i < d; i++)
			{
				response.MatchResult.Add((jsonMatchResult[i] as JSON).DeserializeMatchResultData());
			}

			//PlayerInfo
			response.PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData();

			return response;
		}

		/// <summary>
		/// Reads the NotifyEnterGameData array into code and message pairs; a missing array gives
		/// an empty list on a non-null response.
		/// </summary>
		public static HHProtocol.NotifyEnterGameResponse DeserializeNotifyEnterGameResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			HHProtocol.NotifyEnterGameResponse response = new NotifyEnterGameResponse();
			response.NotifyEnterGameData = new List<HHProtocol.NotifyEnterGameInfoData>();
			var jsonNotifyEnterGameData = thisJson["NotifyEnterGameData"] as List<object>;
			for (int i = 0, d = jsonNotifyEnterGameData?.Count ?? 0; i < d; i++)
			{
				// No null check follows this cast, so each array element is expected to be a JSON
				// object.
				JSON json = jsonNotifyEnterGameData[i] as JSON;
				NotifyEnterGameInfoData data = new NotifyEnterGameInfoData()
				{
					NotifyEnterGameCode = json.ToInt("NotifyEnterGameCode"),
					NotifyEnterGameMessage = json.ToString("NotifyEnterGameMessage"),
				};

				response.NotifyEnterGameData.Add(data);
			}

			return response;
		}

		/// <summary>
		/// Builds the map layout as a nested walk: each battle zone gets its pawns (each with
		/// trapped pawn GUIDs), its playMakerObjects names, its wave spawners (each with pawn GUIDs
		/// and spawn locations) and its area infos. Every list is created even when its key is
		/// missing, so a returned map never has null lists.
		/// </summary>
		public static HHGridMapData2 DeserializeGridMapData(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			try
			{
				HHGridMapData2 gridMapData = new HHGridMapData2();
				//BattleZoneInfos	
				//GamePawns	GUID Location Scale2D CID PawnType bZoneBoss PlayerLevel TeamNumber CanHasTreasureBox HasTreasureBoxType TreasureBoxUID AdditionalHP AdditionalATK OptionObject
				//PawnAppearanceType HP ATK PDEF MDEF RESI ImmuneKnockdownRate ImmuneKnockbackRate ImmuneStunRate ImmunePowerdownRate
				var jsonBattleZoneInfos = thisJson["BattleZoneInfos"] as List<object>;
				// A missing BattleZoneInfos array gives a map with an empty zone list, not null.
				int jsonBattleZoneInfosCount = jsonBattleZoneInfos?.Count ?? 0;
				if (jsonBattleZoneInfosCount > 0)
				{
					gridMapData.BattleZoneInfos = new List<ZoneInfos>(jsonBattleZoneInfosCount);
				}
				else
				{
					gridMapData.BattleZoneInfos = new List<ZoneInfos>();
				}
				for (int j = 0; j < jsonBattleZoneInfosCount; j++)
				{
					JSON jsonBattleZoneInfo = jsonBattleZoneInfos[j] as JSON;
					ZoneInfos zoneInfo = new ZoneInfos()
					{
						ZonePrefabName = jsonBattleZoneInfo.ToString("ZonePrefabName"),
						AmbientSoundPackge = jsonBattleZoneInfo.ToString("AmbientSoundPackge"),
						AmbientSoundVolume = jsonBattleZoneInfo.ToFloat("AmbientSoundVolume"),
					};

					var jsonGamePawns = jsonBattleZoneInfo["GamePawns"] as List<object>;
					int jsonGamePawnsCount = jsonGamePawns?.Count ?? 0;
					if (jsonGamePawnsCount > 0)
					{
						zoneInfo.GamePawns = new List<HHGamePawnActor>(jsonGamePawnsCount);
					}
					else
					{
						zoneInfo.GamePawns = new List<HHGamePawnActor>();
					}
					for (int i = 0; i < jsonGamePawnsCount; i++)
					{
						JSON jsonGamePawn = jsonGamePawns[i] as JSON;
						HHGamePawnActor gamePawn = new HHGamePawnActor()
						{
							GUID = jsonGamePawn.ToLong("GUID"),
							Location = (Vector2)(JSON)jsonGamePawn["Location"],
							Scale2D = (Vector2)(JSON)jsonGamePawn["Scale2D"],
							CID = jsonGamePawn.ToInt("CID"),
							PawnType = jsonGamePawn.ToInt("PawnType"),
							bZoneBoss = jsonGamePawn.ToBoolean("bZoneBoss"),
							PawnAppearanceType = jsonGamePawn.ToInt("PawnAppearanceType"),
							PlayerLevel = jsonGamePawn.ToInt("PlayerLevel"),
							TeamNumber = (byte)jsonGamePawn.ToInt("TeamNumber"),
							CanHasTreasureBox = jsonGamePawn.ToBoolean("CanHasTreasureBox"),
							HasTreasureBoxType = jsonGamePawn.ToInt("HasTreasureBoxType"),
							TreasureBoxUID = jsonGamePawn.ToLong("TreasureBoxUID"),
							AdditionalHP = jsonGamePawn.ToInt("AdditionalHP"),
							AdditionalATK = jsonGamePawn.ToFloat("AdditionalATK"),
							OptionObject = jsonGamePawn.ToString("OptionObject"),
							HP = jsonGamePawn.ToInt("HP"),
							ATK = jsonGamePawn.ToFloat("ATK"),
							PDEF = jsonGamePawn.ToFloat("PDEF"),
							MDEF = jsonGamePawn.ToFloat("MDEF"),
							RESI = jsonGamePawn.ToFloat("RESI"),
							ImmuneKnockdownRate = jsonGamePawn.ToInt("ImmuneKnockdownRate"),
							ImmuneKnockbackRate = jsonGamePawn.ToInt("ImmuneKnockbackRate"),
							ImmuneStunRate = jsonGamePawn.ToInt("ImmuneStunRate"),
							ImmunePowerdownRate = jsonGamePawn.ToInt("ImmunePowerdownRate"),
						};

						var jsonTrappedPawnGUIDs = jsonGamePawn["TrappedPawnGUID"] as List<object>;
						int jsonTrappedPawnGUIDsCount = jsonTrappedPawnGUIDs?.Count ?? 0;
						if (jsonTrappedPawnGUIDsCount > 0)
						{
							gamePawn.TrappedPawnGUID = new List<long>(jsonTrappedPawnGUIDsCount);
						}
						else
						{
							gamePawn.TrappedPawnGUID = new List<long>();
						}
						for (int k = 0; k < jsonTrappedPawnGUIDsCount; k++)
						{
							// Each GUID is unboxed directly to long, so the array must hold boxed
							// longs; any other numeric type throws InvalidCastException.
							gamePawn.TrappedPawnGUID.Add((long)jsonTrappedPawnGUIDs[k]);
						}
						zoneInfo.GamePawns.Add(gamePawn);
					}


					//playMakerObjects
					var jsonplayMakerObjects = jsonBattleZoneInfo["playMakerObjects"] as List<object>;
					int jsonplayMakerObjectsCount = jsonplayMakerObjects?.Count ?? 0;
					if (jsonplayMakerObjectsCount > 0)
					{
						zoneInfo.playMakerObjects = new List<string>(jsonplayMakerObjectsCount);
					}
					else
					{
						zoneInfo.playMakerObjects = new List<string>();
					}

					for (int l = 0; l < jsonplayMakerObjectsCount; l++)
					{
						// Each element is cast to string; a non-string element throws
						// InvalidCastException.
						zoneInfo.playMakerObjects.Add((string)jsonplayMakerObjects[l]);
					}


					//WaveGamePawns	WaveMethod SpawnCount DelayedStart SpawnDelay
					//GamePawnGUID
					//ActorSelection
					//SpawnLocations
					//PointSelection
					var jsonWaveGamePawns = jsonBattleZoneInfo["WaveGamePawns"] as List<object>;
					int jsonWaveGamePawnsCount = jsonWaveGamePawns?.Count ?? 0;
					if (jsonWaveGamePawnsCount > 0)
					{
						zoneInfo.WaveGamePawns = new List<WaveGameActor>(jsonWaveGamePawnsCount);
					}
					else
					{
						zoneInfo.WaveGamePawns = new List<WaveGameActor>();
					}
					for (int i = 0; i < jsonWaveGamePawnsCount; i++)
					{
						JSON jsonWaveGamePawn = jsonWaveGamePawns[i] as JSON;
						// The scalar spawn settings come first; the GUID and location arrays are
						// read into separate lists below.
						WaveGameActor waveGamePawn = new WaveGameActor()
						{
							WaveMethod = jsonWaveGamePawn.ToInt("WaveMethod"),
							SpawnCount = jsonWaveGamePawn.ToInt("SpawnCount"),
							DelayedStart = jsonWaveGamePawn.ToFloat("DelayedStart"),
							SpawnDelay = jsonWaveGamePawn.ToFloat("SpawnDelay"),
							ActorSelection = jsonWaveGamePawn.ToInt("ActorSelection"),
							PointSelection = jsonWaveGamePawn.ToInt("PointSelection"),
						};

						//GamePawnGUID
						var jsonGamePawnGUID = jsonWaveGamePawn["GamePawnGUID"] as List<object>;
						int jsonGamePawnGUIDCount = jsonGamePawnGUID?.Count ?? 0;
						if (jsonGamePawnGUIDCount > 0)
						{
							waveGamePawn.GamePawnGUID = new List<long>(jsonGamePawnGUIDCount);
						}
						else
						{
							waveGamePawn.GamePawnGUID = new List<long>();
						}

						for (int k = 0; k < jsonGamePawnGUIDCount; k++)
						{
							// The GUIDs refer to pawns by their GUID values; each element must be
							// a boxed long, as in TrappedPawnGUID.
							waveGamePawn.GamePawnGUID.Add((long)jsonGamePawnGUID[k]);
						}

						//SpawnLocations
						var jsonSpawnLocations = jsonWaveGamePawn["SpawnLocations"] as List<object>;
						int jsonSpawnLocationsCount = jsonSpawnLocations?.Count ?? 0;
						if (jsonSpawnLocationsCount > 0)
						{
							waveGamePawn.SpawnLocations = new List<long>(jsonSpawnLocationsCount);
						}
						else
						{
							waveGamePawn.SpawnLocations = new List<long>();
						}

						for (int k = 0; k < jsonSpawnLocationsCount; k++)
						{
							// SpawnLocations are read as long values, and each element must be a
							// boxed long.
							waveGamePawn.SpawnLocations.Add((long)jsonSpawnLocations[k]);
						}

						zoneInfo.WaveGamePawns.Add(waveGamePawn);
					}

					//AreaInfo =  [] Array;AreaInfoPrefabPackage GUID Location=[]Array Scale2D=[]Array
					var jsonAreaInfo = jsonBattleZoneInfo["AreaInfo"] as List<object>;
					int jsonAreaInfoCount = jsonAreaInfo?.Count ?? 0;
					if (jsonAreaInfoCount > 0)
					{
						zoneInfo.AreaInfo = new List<HHAreaInfo>(jsonAreaInfoCount);
					}
					else
					{
						zoneInfo.AreaInfo = new List<HHAreaInfo>();
					}
					for (int i = 0; i < jsonAreaInfoCount; i++)
					{
						JSON jsonAreaInfoOne = jsonAreaInfo[i] as JSON;
						HHAreaInfo areaInfo = new HHAreaInfo()
						{
							GUID = jsonAreaInfoOne.ToLong("GUID"),
							Location = (Vector2)(JSON)jsonAreaInfoOne["Location"],
							Scale2D = (Vector2)(JSON)jsonAreaInfoOne["Scale2D"],
							AreaInfoPrefabPackage = jsonAreaInfoOne.ToString("AreaInfoPrefabPackage"),
						};
						zoneInfo.AreaInfo.Add(areaInfo);
					}

					gridMapData.BattleZoneInfos.Add(zoneInfo);
				}

				return gridMapData;
			}
			catch (Exception exception)
			{
				// Any exception from the nested reads is rethrown to the caller, so a malformed
				// map never returns a partially built HHGridMapData2.
				throw exception;
			}
		}

		/// <summary>
		/// Reads the scenario entry response; ExpeditionCharData goes through
		/// DeserializeExpeditionChars and gives an empty list when missing.
		/// </summary>
		public static EnterScenarioGameResponse DeserializeEnterScenarioGameResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			EnterScenarioGameResponse response = new EnterScenarioGameResponse()
			{
				EnterGameToken = thisJson.ToLong("EnterGameToken"),
				OpenendedVariable = thisJson.ToString("OpenendedVariable"),
			};

			response.ExpeditionCharData = (thisJson["ExpeditionCharData"] as List<object>).DeserializeExpeditionChars();
			// EnterPurchaseItem is read here as plain strings with DeserializeBasicList<string>,
			// not as the ItemIdx/ItemCode objects that DeserializeEnterPurchaseItem expects, so
			// each element must be a string.
			response.EnterPurchaseItem = (thisJson["EnterPurchaseItem"] as List<object>).DeserializeBasicList<string>();
			return response;
		}



		/// <summary>
		/// Reads the boss stats, then two arrays through DeserializeBasicList; a missing array
		/// gives an empty list.
		/// </summary>
		public static COOPStageBossChar DeserializeCOOPStageBossChar(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			COOPStageBossChar stageBossInfo = new COOPStageBossChar()
			{
				BossCharToken = thisJson.ToLong("BossCharToken"),
				CID = thisJson.ToInt("CID"),
				Level = thisJson.ToInt("Level"),
				HP = thisJson.ToInt("HP"),
				ATK = thisJson.ToInt("ATK"),
				PDEF = thisJson.ToInt("PDEF"),
				MDEF = thisJson.ToInt("MDEF"),
				CDMG = thisJson.ToFloat("CDMG"),
				CRI = thisJson.ToFloat("CRI"),
				AGI = thisJson.ToFloat("AGI"),
				ImmuneKnockdownRate = thisJson.ToInt("ImmuneKnockdownRate"),
				ImmuneKnockbackRate = thisJson.ToInt("ImmuneKnockbackRate"),
				ImmuneStunRate = thisJson.ToInt("ImmuneStunRate"),
				ImmunePowerdownRate = thisJson.ToInt("ImmunePowerdownRate"),
			};


			//"TreasureBoxUIDs":[539.0,558.0,529.0,576.0,600.0],"AdditionalInventory":[]
			stageBossInfo.TreasureBoxUIDs = (thisJson["TreasureBoxUIDs"] as List<object>).DeserializeBasicList<long>();
			// TreasureBoxUIDs goes through DeserializeBasicList<long>, so every element must be
			// boxed as long; AdditionalInventory elements must be strings.
			stageBossInfo.AdditionalInventory = (thisJson["AdditionalInventory"] as List<object>).DeserializeBasicList<string>();

			return stageBossInfo;
		}


		/// <summary>
		/// Combines the player's own characters, friends' expedition users and the stage boss; a
		/// missing array gives an empty list, and a missing stageBossInfo gives null.
		/// </summary>
		public static EnterCOOPSkirmishGameResponse DeserializeEnterCOOPSkirmishGameResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			EnterCOOPSkirmishGameResponse response = new EnterCOOPSkirmishGameResponse()
			{
				EnterGameToken = thisJson.ToLong("EnterGameToken"),
				OpenendedVariable = thisJson.ToString("OpenendedVariable"),
			};

			response.ExpeditionCharData = (thisJson["ExpeditionCharData"] as List<object>).DeserializeExpeditionChars();
			response.FriendExpeditionUserData = (thisJson["FriendExpeditionUserData"] as List<object>).DeserializeExpeditionUsers();
			response.stageBossInfo = (thisJson["stageBossInfo"] as JSON).DeserializeCOOPStageBossChar();

			return response;
		}

		/// <summary>
		/// Same as the co-op entry response without the boss; both arrays give empty lists when
		/// missing.
		/// </summary>
		public static EnterArenaGameResponse DeserializeEnterArenaGameResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			EnterArenaGameResponse response = new EnterArenaGameResponse()
			{
				EnterGameToken = thisJson.ToLong("EnterGameToken"),
				OpenendedVariable = thisJson.ToString("OpenendedVariable"),
			};

			response.ExpeditionCharData = (thisJson["ExpeditionCharData"] as List<object>).DeserializeExpeditionChars();
			response.FriendExpeditionUserData = (thisJson["FriendExpeditionUserData"] as List<object>).DeserializeExpeditionUsers();

			return response;
		}

		public static OrganizePunitiveExpeditionResponse DeserializeOrganizePunitiveExpeditionResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			OrganizePunitiveExpeditionResponse response = new OrganizePunitiveExpeditionResponse()
			{
				MatchType = thisJson.ToInt("MatchType"),
				IsEquiped = thisJson.ToBoolean("IsEquiped"),
			};

			return response;
		}

		public static MatchExpeditionResponse DeserializeMatchExpeditionResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			MatchExpeditionResponse response = new MatchExpeditionResponse()
			{
				MatchSet = (thisJson["MatchSet"] as List<object>).DeserializeExpeditionUsers(),
				TotalCount = thisJson.ToInt("TotalCount"),
			};

			return response;
		}

		/// <summary>
		/// Reads the purchased item and the updated player info; nested objects that are missing
		/// give null for OwnedCrestItemInfo or PlayerInfo.
		/// </summary>
		public static ShopItemPurchaseResponse DeserializeShopItemPurchaseResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			ShopItemPurchaseResponse ownedResult = new ShopItemPurchaseResponse()
			{
				ItemType = thisJson.ToInt("ItemType"),
				ItemCode = thisJson.ToString("ItemCode"),
				Amount = thisJson.ToInt("Amount"),
				OwnedCrestItemInfo = (thisJson["OwnedCrestItemInfo"] as JSON).DeserializeOwnedCrestItemInfoData(),
				OwnedInfoIdx = thisJson.ToLong("OwnedInfoIdx"),
				PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData(),
			};

			return ownedResult;
		}



		public static ShopIAPItemVerifyResponse DeserializeShopIAPItemVerifyResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// Reads the same fields as DeserializeShopItemPurchaseResponse into a
			// ShopIAPItemVerifyResponse.
			ShopIAPItemVerifyResponse ownedResult = new ShopIAPItemVerifyResponse()
			{
				ItemType = thisJson.ToInt("ItemType"),
				ItemCode = thisJson.ToString("ItemCode"),
				Amount = thisJson.ToInt("Amount"),
				OwnedCrestItemInfo = (thisJson["OwnedCrestItemInfo"] as JSON).DeserializeOwnedCrestItemInfoData(),
				OwnedInfoIdx = thisJson.ToLong("OwnedInfoIdx"),
				PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData(),
			};

			return ownedResult;
		}

		public static SellOwnedItemResponse DeserializeSellOwnedItemResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// Reads the sale reward and the updated PlayerInfo, which is null when the key is
			// missing.
			SellOwnedItemResponse result = new SellOwnedItemResponse()
			{
				ItemType = thisJson.ToInt("ItemType"),
				RewardAmount = thisJson.ToInt("RewardAmount"),
				PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData(),
			};

			return result;
		}

		public static ShopInventoryPurchaseResponse DeserializeShopInventoryPurchaseResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// BeforeSlots and AfterSlots hold the inventory slot counts before and after the
			// purchase, as read from the server.
			ShopInventoryPurchaseResponse result = new ShopInventoryPurchaseResponse()
			{
				BeforeSlots = thisJson.ToInt("BeforeSlots"),
				AfterSlots = thisJson.ToInt("AfterSlots"),
				CurrentSlotPack = thisJson.ToInt("CurrentSlotPack"),
				PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData(),
			};

			return result;
		}

		public static SellOwnedCrestItemResponse DeserializeSellOwnedCrestItemResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			SellOwnedCrestItemResponse result = new SellOwnedCrestItemResponse()
			{
				RewardType = thisJson.ToInt("RewardType"),
				RewardAmount = thisJson.ToInt("RewardAmount"),
				PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData(),
			};

			return result;
		}

		//EnchantOwnedCrestItem

		public static EnchantOwnedCrestItemResponse DeserializeEnchantOwnedCrestItemResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// Both nested objects go through the null-tolerant readers, so a missing key gives a
			// null property instead of an exception.
			EnchantOwnedCrestItemResponse result = new EnchantOwnedCrestItemResponse()
			{
				EnchantOwnedCrestItemInfo = (thisJson["EnchantOwnedCrestItemInfo"] as JSON).DeserializeOwnedCrestItemInfoData(),
				PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData(),
			};

			return result;
		}

		public static CompoundOwnedCrestItemResponse DeserializeCompoundOwnedCrestItemResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// The key is read with a lowercase first letter, unlike the other crest response keys,
			// so it must match the server payload exactly.
			CompoundOwnedCrestItemResponse result = new CompoundOwnedCrestItemResponse()
			{
				compoundOwnedCrestItemInfo = (thisJson["compoundOwnedCrestItemInfo"] as JSON).DeserializeOwnedCrestItemInfoData(),
				PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData(),
			};

			return result;
		}

		//StartFormChangeOwnedCrestitem

		public static CrestFormChangeSlotInfo DeserializeCrestFormChangeSlotInfo(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// StartTime and EndTime are kept as the raw strings from the payload and are not
			// converted to DateTime.
			CrestFormChangeSlotInfo aData = new CrestFormChangeSlotInfo()
			{
				SlotIdx = thisJson.ToInt("SlotIdx"),
				OwnedConsumableItemInfoIdx = thisJson.ToInt("OwnedConsumableItemInfoIdx"),
				StartTime = thisJson.ToString("StartTime"),
				EndTime = thisJson.ToString("EndTime"),
				OwnedCrestItemInfo = (thisJson["OwnedCrestItemInfo"] as JSON).DeserializeOwnedCrestItemInfoData(),
			};

			return aData;
		}

		public static StartFormChangeOwnedCrestItemResponse DeserializeStartFormChangeOwnedCrestItemResponse(this JSON thisJson)
		{
			if (null == thisJson)
			{
				return null;
			}

			// Pairs the form change slot info from DeserializeCrestFormChangeSlotInfo with the
			// updated player info; either is null when its key is missing.
			StartFormChangeOwnedCrestItemResponse result = new StartFormChangeOwnedCrestItemResponse()
			{
				FormChangeCompletionInfo = (thisJson["FormChangeCompletionInfo"] as JSON).DeserializeCrestFormChangeSlotInfo(),
				PlayerInfo = (thisJson["PlayerInfo"] as JSON).DeserializePlayerInfoData(),
			};

			return result;
		}
		#endregion


	}
}
