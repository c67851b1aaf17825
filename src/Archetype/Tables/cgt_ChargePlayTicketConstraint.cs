using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The most play tickets that recharge by time, per player level range.
	/// Filled from the game data files (Resources GameData/ChargePlayTicketConstraint.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_ChargePlayTicketConstraint
	{
		public int MinUserLevel { get; set; }
		public int MaxUserLevel { get; set; }
		public int MaxTicket { get; set; }
	}
}
