namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The kind of an attendance reward (AttendRewardItemData.RewardItemType), in the item type
	/// numbers of the protocol (ItemType): gold, crystals, scenario play tickets (shoes) and a
	/// crest item. The attendance book picks the day's icon by it.
	/// </summary>
	public enum SignupRewardItemType
	{
		None = 0,
		GameMoney = (int)ItemType.Gold,
		GameCash = (int)ItemType.Crystal,
		Shoes = (int)ItemType.Ticket_Quest,
		Item = (int)ItemType.CrestTemplate,
	}
}
