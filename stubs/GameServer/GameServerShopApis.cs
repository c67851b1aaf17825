// Stands in for the game server's shop APIs (item shop, in-app purchases that are never valid, selling, inventory slots, limited shop, ads rewards).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace HiddenHeartServer
{
	public partial class GameServer
	{
		void RegisterShopApis()
		{
			m_apis["ShopItemPurchase"] = ShopItemPurchase;
			m_apis["ShopIAPItemPurchase"] = ShopIAPItemPurchase;
			m_apis["ShopIAPItemVerify"] = ShopIAPItemVerify;
			m_apis["SellOwnedItem"] = SellOwnedItem;
			m_apis["ShopInventoryPurchase"] = ShopInventoryPurchase;
			m_apis["LimitedShopItemInfo"] = LimitedShopItemInfo;
			m_apis["PreviewAds"] = PreviewAds;
			m_apis["ReceiptAdsItem"] = ReceiptAdsItem;
		}

		JObject ShopRow(JObject request)
		{
			JObject row = Data.ShopItem(I(request, "ItemIdx"));
			string code = S(request, "ItemCode");
			if (row == null && !string.IsNullOrEmpty(code))
			{
				row = Data.Find("ShopItemInfo", "ItemCode", code);
			}
			if (row == null || (!string.IsNullOrEmpty(code) && GameServerData.Str(row, "ItemCode") != code))
			{
				throw new ApiFault(FaultCode.UnknownData, "This item is not on sale.");
			}
			return row;
		}

		/// <summary>The grant of a shop row: the item its RefCode names, else its reward type.</summary>
		Granted GrantShopRow(JObject row)
		{
			string refCode = GameServerData.Str(row, "RefCode");
			int amount = GameServerData.Int(row, "RewardAmount", 1);
			int rewardType = GameServerData.Int(row, "PurchaseRewardItemType");
			bool namesItem = Data.Crest(refCode) != null || Data.PersistentItem(refCode) != null || Data.ConsumableItem(refCode) != null;
			if (refCode == Data.FixedString("Inventory_CrestSlotItemCode", "\u0000"))
			{
				AddCrestSlots(amount);
				return new Granted() { ItemType = rewardType, ItemCode = refCode, Amount = amount };
			}
			Granted granted = Grant(namesItem ? 0 : rewardType, namesItem ? refCode : GameServerData.Str(row, "ItemCode"), amount);
			// An item that the row names is answered as the row's reward type (a scroll, ...), as the shop shows it.
			if (namesItem && rewardType > 4 && granted.Crest == null)
			{
				granted.ItemType = rewardType;
			}
			return granted;
		}

		int AddCrestSlots(int count)
		{
			int before = State.CrestSlots;
			State.CrestSlots = Math.Min(before + count, Data.Fixed("Inventory_CrestSlotMaxCount", 100));
			State.CrestSlotPacks++;
			return before;
		}

		/// <summary>The item reply shape of ShopItemPurchase, ShopIAPItemVerify and ReceiptAdsItem.</summary>
		JObject GrantReply(Granted granted)
		{
			JObject reply = Ok();
			reply["ItemType"] = granted.ItemType;
			reply["ItemCode"] = granted.ItemCode ?? string.Empty;
			reply["Amount"] = granted.Amount;
			reply["OwnedInfoIdx"] = granted.OwnedIdx;
			reply["OwnedCrestItemInfo"] = granted.Crest != null ? (JToken)CrestJson(granted.Crest) : JValue.CreateNull();
			reply["PlayerInfo"] = PlayerInfoJson(false);
			return reply;
		}

		JObject ShopItemPurchase(JObject request)
		{
			RequireSession(request);
			JObject row = ShopRow(request);
			int currency = GameServerData.Int(row, "CurrencyType");
			if (currency == 5)
			{
				throw new ApiFault(FaultCode.NotAllowed, "This item is bought with real money.");
			}
			int? left = PurchasesLeft(row);
			if (left <= 0)
			{
				throw new ApiFault(FaultCode.NotAllowed, "This item is sold out until the shop refreshes.");
			}
			Pay(currency, (long)Math.Ceiling(GameServerData.Float(row, "Price")));
			if (left.HasValue)
			{
				State.ShopBought[GameServerData.Int(row, "ItemIdx")] = GameServerData.Int(row, "PurchasingLimit") - left.Value + 1;
			}
			return GrantReply(GrantShopRow(row));
		}

		JObject ShopIAPItemPurchase(JObject request)
		{
			RequireSession(request);
			JObject row = Data.Find("ShopItemInfo", "ItemCode", S(request, "ItemCode"));
			if (row == null || GameServerData.Int(row, "CurrencyType") != 5)
			{
				throw new ApiFault(FaultCode.UnknownData, "This item is not sold for real money.");
			}
			long token = State.NextIdx() * 7919;
			State.PendingPurchases[token] = GameServerData.Int(row, "ItemIdx");
			JObject reply = Ok();
			reply["RequestPurchaseToken"] = token;
			return reply;
		}

		/// <summary>Billing receipts are never valid here: the purchase ends with InvalidReceipt and grants nothing.</summary>
		JObject ShopIAPItemVerify(JObject request)
		{
			RequireSession(request);
			long token = L(request, "RequestPurchaseToken");
			if (!State.PendingPurchases.Remove(token))
			{
				throw new ApiFault(FaultCode.NotOwned, "No purchase was started with this token.");
			}
			throw new ApiFault(FaultCode.InvalidReceipt, "The purchase receipt is not valid.");
		}

		JObject SellOwnedItem(JObject request)
		{
			RequireSession(request);
			int itemType = I(request, "SellItemType");
			int count = Math.Max(1, I(request, "SellItemCount"));
			int reward = 0;
			foreach (long idx in Longs(request, "SellOwnedItemInfo"))
			{
				GameServerState.OwnedCrest crest = State.Crest(idx);
				if (crest != null)
				{
					reward += SellCrest(crest);
					continue;
				}
				GameServerState.OwnedItem item = State.Item(idx);
				if (item == null || item.Left < count)
				{
					throw new ApiFault(FaultCode.NotOwned, "You do not have that many of this item.");
				}
				JObject info = item.Consumable ? Data.ConsumableItem(item.ItemCode) : Data.PersistentItem(item.ItemCode);
				item.Used += count;
				reward += GameServerData.Int(info, "Sell", 1) * count;
			}
			State.GameMoney += reward;
			JObject reply = Ok();
			reply["ItemType"] = itemType;
			reply["RewardAmount"] = reward;
			reply["PlayerInfo"] = PlayerInfoJson(false);
			return reply;
		}

		/// <summary>Removes a crest that is not worn and returns its price in gold (the SellPrice of CrestEnchantMiscInfo's row of its grade and enchant level).</summary>
		int SellCrest(GameServerState.OwnedCrest crest)
		{
			if (crest.EquippedOn != 0 || crest.InFormChange)
			{
				throw new ApiFault(FaultCode.NotAllowed, "A crest in use cannot be sold.");
			}
			State.Crests.Remove(crest);
			return GameServerData.Int(Data.CrestEnchantMisc(crest.ItemCode, crest.EnchantLv), "SellPrice");
		}

		JObject ShopInventoryPurchase(JObject request)
		{
			RequireSession(request);
			JObject row = ShopRow(request);
			if (State.CrestSlots >= Data.Fixed("Inventory_CrestSlotMaxCount", 100))
			{
				throw new ApiFault(FaultCode.NotAllowed, "The inventory cannot grow any more.");
			}
			Pay(GameServerData.Int(row, "CurrencyType"), (long)Math.Ceiling(GameServerData.Float(row, "Price")));
			int before = AddCrestSlots(GameServerData.Int(row, "RewardAmount", 10));
			JObject reply = Ok();
			reply["BeforeSlots"] = before;
			reply["AfterSlots"] = State.CrestSlots;
			reply["CurrentSlotPack"] = State.CrestSlotPacks;
			reply["PlayerInfo"] = PlayerInfoJson(false);
			return reply;
		}

		JObject LimitedShopItemInfo(JObject request)
		{
			RequireSession(request);
			JArray items = new JArray();
			DateTime start = ShopPeriodStart(out int term);
			foreach (JObject row in Data.Rows("ShopItemInfo"))
			{
				int? left = PurchasesLeft(row);
				items.Add(new JObject(
					new JProperty("ItemIdx", GameServerData.Int(row, "ItemIdx")),
					new JProperty("ViewCategory", GameServerData.Int(row, "ViewCategory")),
					new JProperty("ViewState", GameServerData.Int(row, "ViewState")),
					new JProperty("ViewOrder", GameServerData.Int(row, "ViewOrder")),
					new JProperty("ItemCode", GameServerData.Str(row, "ItemCode")),
					new JProperty("RefCode", GameServerData.Str(row, "RefCode")),
					new JProperty("ItemName", GameServerData.Str(row, "ItemName")),
					new JProperty("CurrencyType", GameServerData.Int(row, "CurrencyType")),
					new JProperty("Price", GameServerData.Int(row, "Price")),
					new JProperty("PurchasingLimit", left),
					new JProperty("PurchaseRewardItemType", GameServerData.Int(row, "PurchaseRewardItemType")),
					new JProperty("RewardAmount", GameServerData.Int(row, "RewardAmount")),
					new JProperty("ThumbImg", GameServerData.Str(row, "ThumbImg")),
					new JProperty("Descriptions", GameServerData.Str(row, "Descriptions")),
					new JProperty("IsPurchasable", !(left <= 0))));
			}
			JObject reply = Ok();
			reply["LimitedShopItemInfo"] = items;
			reply["PeriodStartDate"] = Unix(start);
			reply["PeriodEndDate"] = Unix(start.AddMinutes(term));
			return reply;
		}

		/// <summary>The start of the refresh term that holds by the server's clock (terms of hours, as the client reads it, from midnight UTC); a new term forgets what was bought.</summary>
		DateTime ShopPeriodStart(out int term)
		{
			term = Math.Max(1, Data.Fixed("ItemShop_RefreshTerm", 3)) * 60;
			DateTime now = Clock();
			DateTime start = now.Date.AddMinutes((int)(now.TimeOfDay.TotalMinutes / term) * term);
			if (State.ShopPeriod != start)
			{
				State.ShopPeriod = start;
				State.ShopBought.Clear();
			}
			return start;
		}

		/// <summary>How many more of a row can be bought in this term: null for a row without a PurchasingLimit.</summary>
		int? PurchasesLeft(JObject row)
		{
			ShopPeriodStart(out int term);
			if (row["PurchasingLimit"] == null || row["PurchasingLimit"].Type == JTokenType.Null)
			{
				return null;
			}
			State.ShopBought.TryGetValue(GameServerData.Int(row, "ItemIdx"), out int bought);
			return GameServerData.Int(row, "PurchasingLimit") - bought;
		}

		JObject PreviewAds(JObject request)
		{
			RequireSession(request);
			GameServerState s = State;
			if (s.RemainingDailyAD <= 0)
			{
				throw new ApiFault(FaultCode.NotAllowed, "No more ads today.");
			}
			long token = s.NextIdx() * 104729;
			s.PendingAds.Add(token);
			JObject reply = Ok();
			reply["PreviewAdsToken"] = token;
			// When the next ad may play once this one is watched.
			s.NextAdTime = DateTime.UtcNow.AddMinutes(1);
			reply["NextPlaybackTime"] = Iso(s.NextAdTime);
			// The ads left once this one is watched.
			reply["RemainingCount"] = s.RemainingDailyAD - 1;
			return reply;
		}

		JObject ReceiptAdsItem(JObject request)
		{
			RequireSession(request);
			GameServerState s = State;
			if (!s.PendingAds.Remove(L(request, "PreviewAdsToken")))
			{
				throw new ApiFault(FaultCode.NotOwned, "No ad was shown with this token.");
			}
			s.RemainingDailyAD = Math.Max(0, s.RemainingDailyAD - 1);
			// The day's n-th ad pays DailyADReward{n} of GameFixedData: IntValue of the StringValue's
			// gold, crystals, item or crest.
			string key = "DailyADReward" + (Data.Fixed("DailyADCount", 5) - s.RemainingDailyAD);
			string code = Data.FixedString(key, "CRYSTAL");
			return GrantReply(Grant(code == "GOLD" ? 1 : code == "CRYSTAL" ? 2 : 0, code, Data.Fixed(key, 1)));
		}
	}
}
