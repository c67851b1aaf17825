namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The sales group of a shop item (cgt_ShopItemInfo.SellCategory), logged with each purchase.
	/// The shop data fixes 1 for items (boxes and packs), 2 for crystals and 3 for gold and slot
	/// packs.
	/// </summary>
	public enum SellCategory
	{
		None = 0,
		Item = 1,
		Crystal = 2,
		Gold = 3,
	}
}
