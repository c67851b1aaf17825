namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The kind of an item kept in the inventory (OwnedPersistentItemInfo.ItemType,
	/// OwnedInventoryItemInfo.ItemType), in the item type numbers of the protocol (ItemType) that
	/// rewards also use: GOLD (which the reward side calls COIN) is ItemType.Gold; SUMMON_COST
	/// are the soul stones spent to summon and upgrade characters (12, which the inventory screen
	/// lists as soul stones) and EQUIP_COST the stones spent to change a crest's form (13, which
	/// the refinery lists as form-change items).
	/// </summary>
	public enum InvenItemType
	{
		None = 0,
		GOLD = (int)ItemType.Gold,
		COIN = GOLD,
		SUMMON_COST = 12,
		EQUIP_COST = 13,
	}

	/// <summary>
	/// The kinds of item that the inventory sells (SellOwnedItem's ItemType), in the same numbers:
	/// a crest is ItemType.CrestTemplate, which is what the sale sends for a code that is not in
	/// the inventory list.
	/// </summary>
	public enum InventoryItemType
	{
		None = 0,
		Crest = (int)ItemType.CrestTemplate,
	}
}
