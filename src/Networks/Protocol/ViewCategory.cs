namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A shop tab and a currency of the top bar (cgt_ShopItemInfo.ViewCategory, LimitedShopItemInfo
	/// ViewCategory). NONE, GOLD, CRYSTAL, SCENARIO_PLAYTICKET and ARENA_PLAYTICKET are the top bar's
	/// tooltips and each differ; Crystal and eARENA name the crystal tab and the arena ticket tab.
	/// </summary>
	public enum ViewCategory
	{
		NONE = 0,
		GOLD = 1,
		CRYSTAL = 2,
		Crystal = CRYSTAL,
		SCENARIO_PLAYTICKET = 3,
		ARENA_PLAYTICKET = 4,
		eARENA = ARENA_PLAYTICKET,
		Item = 5,
		ArenaItem = 6,
		HEART_BOX = 7,
		FriendShip = 8,
	}
}
