namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// What a shop item is paid with (cgt_ShopItemInfo.CurrencyType, LimitedShopItemInfoData
	/// CurrencyType). The shop data fixes Gold 1, Crystal 2, friendship points 4 and real money 5
	/// (the items that carry IAPProductIDs); the rest follow in order. The screens name the same
	/// currency in several ways (HHPurchaseManager: GAME_MONEY, GAME_CASH, FRIENDSHIP, IAP;
	/// HHGachaPopup: Gold, Crystal, FriendlyPoint, Cash); those names share one value.
	/// eCurrencyType and CurrencyType give these values under the names of HHPopupShop and
	/// HHShopScene.
	/// </summary>
	public enum ItemCurrencyType
	{
		None = 0,

		Gold = 1,
		GAME_MONEY = Gold,

		Crystal = 2,
		GAME_CASH = Crystal,

		/// <summary>The dungeon gem that the daily rewarded ad of the lobby is logged with.</summary>
		DungeonGem = 3,

		FriendlyPoint = 4,
		FRIENDSHIP = FriendlyPoint,

		/// <summary>Real money: the item is bought through the store (OpenIAB).</summary>
		Cash = 5,
		IAP = Cash,

		/// <summary>Watching a rewarded ad.</summary>
		AD = 6,

		ArenaPoint = 7,
	}

	/// <summary>The currencies by HHPopupShop's names (the values of ItemCurrencyType).</summary>
	public enum eCurrencyType
	{
		NONE = (int)ItemCurrencyType.None,
		GOLD = (int)ItemCurrencyType.Gold,
		CRYSTAL = (int)ItemCurrencyType.Crystal,
		FRIENDSHIP = (int)ItemCurrencyType.FriendlyPoint,
		CASH = (int)ItemCurrencyType.Cash,
		AD = (int)ItemCurrencyType.AD,
		ARENAPOINT = (int)ItemCurrencyType.ArenaPoint,
	}

	/// <summary>
	/// The currencies by HHShopScene's names, as int constants: the shop compares them straight
	/// with the int CurrencyType of LimitedShopItemInfoData. Same values as ItemCurrencyType.
	/// </summary>
	public static class CurrencyType
	{
		public const int Gold = (int)ItemCurrencyType.Gold;
		public const int Crystal = (int)ItemCurrencyType.Crystal;
		public const int Friendship = (int)ItemCurrencyType.FriendlyPoint;
		public const int Cash = (int)ItemCurrencyType.Cash;
		public const int ADShop = (int)ItemCurrencyType.AD;
		public const int ArenaPoint = (int)ItemCurrencyType.ArenaPoint;
	}
}
