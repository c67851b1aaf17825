namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The play ticket that a stage costs (cgt_StageInfo.PlayTicketType, with TicketCount of
	/// them). Shoes are the scenario tickets that recharge over time (PlayerInfo.ShoesPlayTicket);
	/// Medals are the arena tickets (PlayerInfo.MedalPlayTicket), which the arena screen names
	/// ARENA.
	/// </summary>
	public enum PlayTicketType
	{
		None = 0,
		Shoes = 1,
		Medal = 2,
		ARENA = Medal,
	}
}
