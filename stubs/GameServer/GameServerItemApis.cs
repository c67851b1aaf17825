// Stands in for the game server's item APIs (mail, hero summon and promotion, crest selling, enchanting, compounding, equipping and form change, daily attendance).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace HiddenHeartServer
{
	public partial class GameServer
	{
		const string FormChangeTimeFormat = "yyyy-MM-dd HH:mm:ss";

		void RegisterItemApis()
		{
			m_apis["MailBox"] = MailBox;
			m_apis["ReceiveMailBoxItem"] = ReceiveMailBoxItem;
			m_apis["ReceiveAllMailBoxItem"] = ReceiveAllMailBoxItem;
			m_apis["DeleteMailBoxItem"] = DeleteMailBoxItem;
			m_apis["UpgradeOwnedCharacter"] = UpgradeOwnedCharacter;
			m_apis["SellOwnedCrestItem"] = SellOwnedCrestItem;
			m_apis["EnchantOwnedCrestItem"] = EnchantOwnedCrestItem;
			m_apis["CompoundOwnedCrestItem"] = CompoundOwnedCrestItem;
			m_apis["EquipItem"] = EquipItem;
			m_apis["UnEquipItem"] = UnEquipItem;
			m_apis["ProgressFormChangeOwnedCrestItem"] = ProgressFormChange;
			m_apis["StartFormChangeOwnedCrestItem"] = StartFormChange;
			m_apis["CancelFormChangeOwnedCrestItem"] = CancelFormChange;
			m_apis["ReceiptFormChangeOwnedCrestItem"] = ReceiptFormChange;
			m_apis["DailyAttend"] = DailyAttend;
			m_apis["ReceiveDailyAttendItem"] = ReceiveDailyAttendItem;
		}

		#region Mail

		JObject MailBox(JObject request)
		{
			RequireSession(request);
			State.Mails.RemoveAll(m => m.ExpDate < DateTime.UtcNow);
			JArray mails = new JArray();
			foreach (GameServerState.Mail mail in State.Mails)
			{
				mails.Add(new JObject(
					new JProperty("MailBoxIdx", mail.Idx),
					new JProperty("SenderNickName", mail.Sender),
					new JProperty("MailCategory", mail.Category),
					new JProperty("Title", mail.Title),
					new JProperty("Message", mail.Message),
					new JProperty("ItemCode", mail.ItemCode),
					new JProperty("ItemCount", mail.ItemCount),
					new JProperty("ThumbImgName", string.Empty),
					new JProperty("ExpDate", Unix(mail.ExpDate))));
			}
			JObject reply = Ok();
			reply["MailMessages"] = mails;
			return reply;
		}

		/// <summary>Gives a mail's item and removes the mail: ReceiveStatus and ReceiveMailItem.</summary>
		JObject ReceiveMail(long mailIdx)
		{
			GameServerState.Mail mail = State.Mails.Find(m => m.Idx == mailIdx);
			JObject result = new JObject(new JProperty("MailBoxIdx", mailIdx));
			if (mail == null)
			{
				result["ReceiveStatus"] = false;
				result["ReceiveMailItem"] = JValue.CreateNull();
				return result;
			}
			State.Mails.Remove(mail);
			Granted granted = Grant(mail.ItemType, mail.ItemCode, mail.ItemCount);
			result["ReceiveStatus"] = true;
			result["ReceiveMailItem"] = new JObject(
				new JProperty("ItemIdx", granted.OwnedIdx),
				new JProperty("ItemCode", granted.ItemCode ?? mail.ItemCode),
				new JProperty("ItemType", MailItemType(granted)),
				new JProperty("Count", mail.ItemCount),
				new JProperty("OwnedCrestItemInfo", granted.Crest != null ? (JToken)CrestJson(granted.Crest) : JValue.CreateNull()));
			return result;
		}

		/// <summary>A received mail's reward in the mailbox's own kinds: 3 crystals, 4 gold, 5 and 6 the play tickets, 14 a crest; the other items keep their type.</summary>
		static int MailItemType(Granted granted)
		{
			if (granted.Crest != null) return 14;
			switch (granted.ItemType)
			{
				case 1: return 4;
				case 2: return 3;
				case 3: return 5;
				case 4: return 6;
				default: return granted.ItemType;
			}
		}

		JObject ReceiveMailBoxItem(JObject request)
		{
			RequireSession(request);
			JObject result = ReceiveMail(L(request, "MailBoxIdx"));
			JObject reply = Ok();
			reply["ReceiveStatus"] = result["ReceiveStatus"];
			reply["ReceiveMailItem"] = result["ReceiveMailItem"];
			return reply;
		}

		JObject ReceiveAllMailBoxItem(JObject request)
		{
			RequireSession(request);
			JArray asked = request["ReceiveMailBoxItem"] as JArray ?? new JArray();
			JObject reply = Ok();
			reply["ReceiveMailBoxItem"] = new JArray(asked.OfType<JObject>().Select(m => ReceiveMail(L(m, "MailBoxIdx"))).ToList());
			return reply;
		}

		JObject DeleteMailBoxItem(JObject request)
		{
			RequireSession(request);
			long idx = L(request, "MailBoxIdx");
			JObject reply = Ok();
			reply["DeleteStatus"] = State.Mails.RemoveAll(m => m.Idx == idx) > 0;
			return reply;
		}

		#endregion

		#region Heroes

		/// <summary>
		/// Promotes an owned hero one grade, or summons a hero not owned yet, paying the
		/// CharacterPromotionInfo row of its grade (Soul_Count of Soul_EID and Soul_Charge gold).
		/// </summary>
		JObject UpgradeOwnedCharacter(JObject request)
		{
			RequireSession(request);
			int cid = I(request, "OwnedCharCID");
			JObject info = Data.Character(cid);
			if (info == null)
			{
				throw new ApiFault(FaultCode.UnknownData, "No such hero.");
			}
			GameServerState.OwnedChar owned = State.CharByCID(cid);
			// The promotion row of the grade to reach (an owned hero's next grade; grade 1's row acquires one, as the client shows).
			int grade = owned != null ? owned.Grade + 1 : 1;
			JObject promotion = Data.Rows("CharacterPromotionInfo").FirstOrDefault(r => GameServerData.Int(r, "CID") == cid && GameServerData.Int(r, "Grade") == grade);
			if (promotion == null)
			{
				throw new ApiFault(FaultCode.NotAllowed, "This hero cannot be promoted further.");
			}
			string soul = GameServerData.Str(promotion, "Soul_EID");
			int count = GameServerData.Int(promotion, "Soul_Count");
			int charge = GameServerData.Int(promotion, "Soul_Charge");
			GameServerState.OwnedItem stones = State.ItemByCode(soul);
			if (stones == null || stones.Left < count)
			{
				throw new ApiFault(FaultCode.NotEnoughCurrency, "Not enough soul stones.");
			}
			Pay(1, charge);
			stones.Used += count;
			if (owned == null)
			{
				owned = AddCharacter(State, cid);
			}
			else
			{
				owned.Grade++;
			}
			JObject reply = Ok();
			reply["RetUpgrade"] = true;
			reply["UpgradeCharInfo"] = OwnedCharJson(owned);
			return reply;
		}

		#endregion

		#region Crests

		GameServerState.OwnedCrest OwnedCrest(long idx, string itemCode)
		{
			GameServerState.OwnedCrest crest = State.Crest(idx);
			if (crest == null || (!string.IsNullOrEmpty(itemCode) && crest.ItemCode != itemCode))
			{
				throw new ApiFault(FaultCode.NotOwned, "You do not have this crest.");
			}
			return crest;
		}

		JObject SellOwnedCrestItem(JObject request)
		{
			RequireSession(request);
			int reward = SellCrest(OwnedCrest(L(request, "OwnedCrestItemInfoIdx"), S(request, "ItemCode")));
			State.GameMoney += reward;
			JObject reply = Ok();
			reply["RewardType"] = 1;
			reply["RewardAmount"] = reward;
			reply["PlayerInfo"] = PlayerInfoJson(false);
			return reply;
		}

		/// <summary>The CrestEnchantInfo row of a crest's stat type and grade at an enchant level (null: none).</summary>
		JObject EnchantRow(JObject crestInfo, int enchantLv)
		{
			return Data.Rows("CrestEnchantInfo").FirstOrDefault(r => GameServerData.Int(r, "StatType") == GameServerData.Int(crestInfo, "StatType")
				&& GameServerData.Int(r, "ItemGrade") == GameServerData.Int(crestInfo, "ItemGrade", 1) && GameServerData.Int(r, "EnchantLv") == enchantLv);
		}

		/// <summary>
		/// Uses up the listed crests to add enchant points to one: each gives the EnchantPoint of the
		/// CrestEnchantMiscInfo row of its grade and level and costs that row's Charge gold. The crest
		/// reaches each level whose EnchantAccumulatePoint (CrestEnchantInfo) its points have, up to
		/// CrestReinforce_MaxLevel; its main stat is its own plus the row of its level (as the client
		/// counts it).
		/// </summary>
		JObject EnchantOwnedCrestItem(JObject request)
		{
			RequireSession(request);
			GameServerState.OwnedCrest target = OwnedCrest(L(request, "OwnedCrestItemInfoIdx"), S(request, "ItemCode"));
			List<GameServerState.OwnedCrest> materials = Longs(request, "DestOwnedCrestItemInfoIdxList").Distinct().Select(i => OwnedCrest(i, null)).ToList();
			if (materials.Count == 0 || materials.Contains(target))
			{
				throw new ApiFault(FaultCode.BadRequest, "Choose other crests to enchant with.");
			}
			if (materials.Any(m => m.EquippedOn != 0 || m.InFormChange))
			{
				throw new ApiFault(FaultCode.NotAllowed, "A crest in use cannot be used up.");
			}
			int maxLevel = Data.Fixed("CrestReinforce_MaxLevel", 10);
			if (target.EnchantLv >= maxLevel)
			{
				throw new ApiFault(FaultCode.NotAllowed, "This crest is fully enchanted.");
			}
			int charge = 0, points = 0;
			foreach (GameServerState.OwnedCrest material in materials)
			{
				JObject misc = Data.CrestEnchantMisc(material.ItemCode, material.EnchantLv);
				charge += GameServerData.Int(misc, "Charge");
				points += GameServerData.Int(misc, "EnchantPoint");
			}
			Pay(1, charge);
			foreach (GameServerState.OwnedCrest material in materials)
			{
				State.Crests.Remove(material);
			}
			JObject info = Data.Crest(target.ItemCode);
			target.EnchantPoint += points;
			for (JObject next = EnchantRow(info, target.EnchantLv + 1); next != null && target.EnchantLv < maxLevel && target.EnchantPoint >= GameServerData.Int(next, "EnchantAccumulatePoint"); next = EnchantRow(info, target.EnchantLv + 1))
			{
				target.EnchantLv++;
			}
			JObject reply = Ok();
			reply["EnchantOwnedCrestItemInfo"] = CrestJson(target);
			reply["PlayerInfo"] = PlayerInfoJson(false);
			return reply;
		}

		/// <summary>
		/// Makes one crest of the next grade (same stat type) out of two, as CrestCompoundInfo of the
		/// first one's stat type and grade allows (T_EnchantLv / M_EnchantLv, Charge gold).
		/// </summary>
		JObject CompoundOwnedCrestItem(JObject request)
		{
			RequireSession(request);
			GameServerState.OwnedCrest first = OwnedCrest(L(request, "OwnedCrestItemInfoIdx1"), S(request, "ItemCode1"));
			GameServerState.OwnedCrest second = OwnedCrest(L(request, "OwnedCrestItemInfoIdx2"), S(request, "ItemCode2"));
			if (first == second)
			{
				throw new ApiFault(FaultCode.BadRequest, "Choose two crests.");
			}
			if (first.EquippedOn != 0 || second.EquippedOn != 0 || first.InFormChange || second.InFormChange)
			{
				throw new ApiFault(FaultCode.NotAllowed, "A crest in use cannot be compounded.");
			}
			JObject info = Data.Crest(first.ItemCode);
			int statType = GameServerData.Int(info, "StatType");
			int grade = GameServerData.Int(info, "ItemGrade", 1);
			JObject rule = Data.Rows("CrestCompoundInfo").FirstOrDefault(r => GameServerData.Int(r, "StatType") == statType && GameServerData.Int(r, "ItemGrade") == grade);
			if (rule == null)
			{
				throw new ApiFault(FaultCode.NotAllowed, "This crest cannot be compounded.");
			}
			if (first.EnchantLv < GameServerData.Int(rule, "T_EnchantLv") || second.EnchantLv < GameServerData.Int(rule, "M_EnchantLv"))
			{
				throw new ApiFault(FaultCode.NotAllowed, "The crests are not enchanted enough to compound.");
			}
			Pay(1, GameServerData.Int(rule, "Charge"));
			JObject result = Data.Rows("CrestItemInfo").FirstOrDefault(r => GameServerData.Int(r, "StatType") == statType && GameServerData.Int(r, "ItemGrade") == grade + 1) ?? info;
			State.Crests.Remove(first);
			State.Crests.Remove(second);
			GameServerState.OwnedCrest made = AddCrest(State, GameServerData.Str(result, "ItemCode"));
			JObject reply = Ok();
			reply["compoundOwnedCrestItemInfo"] = CrestJson(made);
			reply["PlayerInfo"] = PlayerInfoJson(false);
			return reply;
		}

		JObject EquipItem(JObject request)
		{
			RequireSession(request);
			GameServerState.OwnedChar c = State.Char(L(request, "OwnedCharInfoIdx"));
			if (c == null)
			{
				throw new ApiFault(FaultCode.NotOwned, "That character is not yours.");
			}
			GameServerState.OwnedCrest crest = OwnedCrest(L(request, "OwnedItemInfoIdx"), null);
			if (crest.InFormChange)
			{
				throw new ApiFault(FaultCode.NotAllowed, "This crest is changing its form.");
			}
			if (crest.LevelLimit > c.Level)
			{
				throw new ApiFault(FaultCode.NotAllowed, "The character's level is too low for this crest.");
			}
			JArray slots = request["EquipSlotIndex"] as JArray;
			int slot = slots != null && slots.Count > 0 ? (int)Math.Round((double)slots[0]) : 0;
			foreach (GameServerState.OwnedCrest worn in State.Crests.Where(w => w.EquippedOn == c.Idx && w.EquippedSlot == slot && w != crest))
			{
				worn.EquippedOn = 0;
			}
			crest.EquippedOn = c.Idx;
			crest.EquippedSlot = slot;
			return Ok();
		}

		JObject UnEquipItem(JObject request)
		{
			RequireSession(request);
			GameServerState.OwnedCrest crest = OwnedCrest(L(request, "OwnedItemInfoIdx"), null);
			if (crest.EquippedOn != L(request, "OwnedCharInfoIdx"))
			{
				throw new ApiFault(FaultCode.NotOwned, "That character does not wear this crest.");
			}
			crest.EquippedOn = 0;
			crest.EquippedSlot = 0;
			return Ok();
		}

		JObject FormChangeSlotJson(GameServerState.FormChangeSlot slot)
		{
			GameServerState.OwnedCrest crest = State.Crest(slot.CrestIdx);
			return new JObject(
				new JProperty("SlotIdx", slot.SlotIdx),
				new JProperty("OwnedCrestItemInfo", crest != null ? (JToken)CrestJson(crest) : JValue.CreateNull()),
				new JProperty("OwnedConsumableItemInfoIdx", slot.ItemIdx),
				new JProperty("StartTime", slot.Start.ToString(FormChangeTimeFormat, CultureInfo.InvariantCulture)),
				new JProperty("EndTime", slot.End.ToString(FormChangeTimeFormat, CultureInfo.InvariantCulture)));
		}

		JObject ProgressFormChange(JObject request)
		{
			RequireSession(request);
			JObject reply = Ok();
			reply["FormChangeProgressInfo"] = new JArray(State.FormChanges.Select(FormChangeSlotJson));
			return reply;
		}

		/// <summary>
		/// Puts a crest in a form change slot (FormChangeDefaultSlotCount slots) for the Charge gold of
		/// the CrestFormChangeInfo row of its grade and the stone's EID; it takes twice ShortenTime
		/// minutes, or ShortenTime (0: done at once) when EID_Count of the given stone are used.
		/// </summary>
		JObject StartFormChange(JObject request)
		{
			RequireSession(request);
			int slotIdx = I(request, "SlotIdx");
			int slots = Math.Max(1, Data.Fixed("FormChangeDefaultSlotCount", 1));
			if (slotIdx < 0 || slotIdx > slots || State.FormChanges.Any(f => f.SlotIdx == slotIdx))
			{
				throw new ApiFault(FaultCode.NotAllowed, "This form change slot is not free.");
			}
			GameServerState.OwnedCrest crest = OwnedCrest(L(request, "OwnedCrestItemInfoIdx"), null);
			if (crest.EquippedOn != 0 || crest.InFormChange)
			{
				throw new ApiFault(FaultCode.NotAllowed, "A crest in use cannot change its form.");
			}
			int grade = GameServerData.Int(Data.Crest(crest.ItemCode), "ItemGrade", 1);
			long stoneIdx = L(request, "OwnedPersistentItemInfoIdx");
			GameServerState.OwnedItem stone = stoneIdx != 0 ? State.Item(stoneIdx) : null;
			JObject rule = Data.Rows("CrestFormChangeInfo").FirstOrDefault(r => GameServerData.Int(r, "ItemGrade") == grade && (stone == null || GameServerData.Str(r, "EID") == stone.ItemCode));
			int minutes = 2 * GameServerData.Int(rule, "ShortenTime", 30);
			int stoneCount = GameServerData.Int(rule, "EID_Count", 1);
			if (stoneIdx != 0 && (stone == null || stone.Left < stoneCount))
			{
				throw new ApiFault(FaultCode.NotEnoughCurrency, "Not enough form change stones.");
			}
			Pay(1, GameServerData.Int(rule, "Charge"));
			if (stone != null)
			{
				stone.Used += stoneCount;
				minutes = GameServerData.Int(rule, "ShortenTime", 30);
			}
			DateTime now = DateTime.UtcNow;
			GameServerState.FormChangeSlot slot = new GameServerState.FormChangeSlot() { SlotIdx = slotIdx, CrestIdx = crest.Idx, ItemIdx = stoneIdx, Start = now, End = now.AddMinutes(minutes) };
			crest.InFormChange = true;
			State.FormChanges.Add(slot);
			JObject reply = Ok();
			reply["FormChangeCompletionInfo"] = FormChangeSlotJson(slot);
			reply["PlayerInfo"] = PlayerInfoJson(false);
			return reply;
		}

		GameServerState.FormChangeSlot FormChangeOf(JObject request)
		{
			long crestIdx = L(request, "OwnedCrestItemInfoIdx");
			GameServerState.FormChangeSlot slot = State.FormChanges.Find(f => f.CrestIdx == crestIdx);
			if (slot == null)
			{
				throw new ApiFault(FaultCode.NotOwned, "This crest is not changing its form.");
			}
			return slot;
		}

		JObject CancelFormChange(JObject request)
		{
			RequireSession(request);
			GameServerState.FormChangeSlot slot = FormChangeOf(request);
			State.FormChanges.Remove(slot);
			GameServerState.OwnedCrest crest = State.Crest(slot.CrestIdx);
			if (crest != null)
			{
				crest.InFormChange = false;
			}
			JObject reply = Ok();
			reply["IsCanceled"] = true;
			return reply;
		}

		/// <summary>Ends a finished form change: the crest becomes the next crest of its stat type, grade and kind (another form).</summary>
		JObject ReceiptFormChange(JObject request)
		{
			RequireSession(request);
			GameServerState.FormChangeSlot slot = FormChangeOf(request);
			if (slot.End > DateTime.UtcNow)
			{
				throw new ApiFault(FaultCode.NotAllowed, "The form change has not finished yet.");
			}
			State.FormChanges.Remove(slot);
			GameServerState.OwnedCrest crest = State.Crest(slot.CrestIdx);
			if (crest == null)
			{
				throw new ApiFault(FaultCode.NotOwned, "You do not have this crest.");
			}
			crest.InFormChange = false;
			JObject info = Data.Crest(crest.ItemCode);
			List<JObject> forms = Data.Rows("CrestItemInfo").Where(r => GameServerData.Int(r, "StatType") == GameServerData.Int(info, "StatType")
				&& GameServerData.Int(r, "ItemGrade") == GameServerData.Int(info, "ItemGrade") && GameServerData.Int(r, "CrestItemType") == GameServerData.Int(info, "CrestItemType")).ToList();
			int at = forms.FindIndex(r => GameServerData.Str(r, "ItemCode") == crest.ItemCode);
			if (forms.Count > 1 && at >= 0)
			{
				crest.ItemCode = GameServerData.Str(forms[(at + 1) % forms.Count], "ItemCode");
			}
			JObject reply = Ok();
			reply["OwnedCrestItemInfo"] = CrestJson(crest);
			return reply;
		}

		#endregion

		#region Attendance

		/// <summary>The reward of an attendance day: 20 crystals each seventh day, else 100 gold a day.</summary>
		static void AttendReward(int day, out int itemType, out int amount)
		{
			if (day % 7 == 0)
			{
				itemType = 2;
				amount = 20;
			}
			else
			{
				itemType = 1;
				amount = 100 * day;
			}
		}

		JObject DailyAttend(JObject request)
		{
			RequireSession(request);
			GameServerState s = State;
			DateTime today = DateTime.UtcNow.Date;
			if (s.LastAttendDay < today)
			{
				if (s.LastAttendDay.Year != today.Year || s.LastAttendDay.Month != today.Month)
				{
					s.MonthlyAttendCount = 0;
				}
				s.MonthlyAttendCount++;
				s.LastAttendDay = today;
				s.AttendRewardPending = true;
				s.IsDailyFirstLogin = false;
			}
			JArray days = new JArray();
			for (int day = 1; day <= 28; day++)
			{
				int itemType, amount;
				AttendReward(day, out itemType, out amount);
				days.Add(new JObject(new JProperty("Day", day), new JProperty("RewardItemType", itemType), new JProperty("RewardItem", 0), new JProperty("RewardAmount", amount), new JProperty("OwnedItemInfoIdx", 0)));
			}
			JObject reply = Ok();
			reply["AttendType"] = s.AttendType;
			reply["AttendInfo"] = new JObject(new JProperty("AttendRewardInfo", days));
			return reply;
		}

		JObject ReceiveDailyAttendItem(JObject request)
		{
			RequireSession(request);
			GameServerState s = State;
			bool sent = s.AttendRewardPending;
			if (sent)
			{
				int itemType, amount;
				AttendReward(((s.MonthlyAttendCount - 1) % 28) + 1, out itemType, out amount);
				Grant(itemType, itemType == 1 ? "GOLD" : "CRYSTAL", amount);
				s.AttendRewardPending = false;
			}
			JObject reply = Ok();
			reply["IsSent"] = sent;
			return reply;
		}

		#endregion
	}
}
