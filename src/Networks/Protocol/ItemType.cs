namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The kind of an item that the server grants or sells (reward, purchase and ad reward item
	/// types of the protocol). Each kind has its own value.
	/// </summary>
	public enum ItemType
	{
		None = 0,
		Gold = 1,
		Crystal = 2,
		Ticket_Quest = 3,
		Ticket_Arena = 4,
		Ticket_Guild = 5,
		Ticket_Event = 6,
		Equipment = 7,
		CrestTemplate = 8,
		CrestStat = 9,
		CrestStatUI = 10,
		CrestSkill = 11,
		NormalAniCarrier = 12,
		PremiumAniCarrier = 13,
		NormalItem = 14,
		LimitBreakItem = 15,
		EnchantItem = 16,
		Material = 17,
		Card = 18,
		PetItem = 19,
		Scroll = 20,
	}
}
