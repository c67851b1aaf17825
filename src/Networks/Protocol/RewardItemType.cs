namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The kind of a reward from a treasure box (TreasureBoxRewardItemData.RewardItemType), as int
	/// constants: the result screen compares them straight with that int. Rewards share the item
	/// type numbers of the protocol (ItemType): COIN is gold (added to GameMoney), MONEY crystals
	/// (added to GameCash), CREST a crest item and SCROLL a scroll; the three item kinds that
	/// only treasure boxes give follow the last ItemType. Every kind but CREST, COIN and MONEY
	/// goes into the inventory (HHNetworkPlayer.UpdateOwnedInventoryItem).
	/// </summary>
	public static class RewardItemType
	{
		public const int COIN = (int)ItemType.Gold;
		public const int MONEY = (int)ItemType.Crystal;
		public const int CREST = (int)ItemType.CrestTemplate;
		public const int SCROLL = (int)ItemType.Scroll;
		public const int EQUIP_EXP_INCREASE = (int)ItemType.Scroll + 1;
		public const int USER_EXP_INCREASE = (int)ItemType.Scroll + 2;
		public const int PLAY_TICKET_CHARGE = (int)ItemType.Scroll + 3;
	}
}
