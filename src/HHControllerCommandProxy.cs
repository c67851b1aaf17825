namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The operations that the game relays to the players' controllers as the switches of its
	/// messages: EBattlezoneOperationType for the battle-zone message
	/// (HHTeamGame.BroadcastBattleZoneMessage), EGameOperationType for the game message
	/// (HHTeamGame.BroadcastGameMessage). The wave game sends the same numbers as literals.
	/// </summary>
	public static class HHControllerCommandProxy
	{
		public enum EBattlezoneOperationType
		{
			/// <summary>The squad moves on to the next zone, where a boss waits.</summary>
			BossMove = 0,
			/// <summary>The zone is cleared.</summary>
			End = 1,
			/// <summary>The squad moves on to the next zone.</summary>
			Move = 2,
			/// <summary>The zone's boss takes its next form (HHMetamorphosisInv_OnDeath).</summary>
			BossMetamorphosis = 3,
			/// <summary>The squad has arrived in the next zone.</summary>
			ZoneMoved = 4,
		}

		public enum EGameOperationType
		{
			/// <summary>The zone's boss makes its entrance while the match is in progress.</summary>
			MatchInProgress_BossEnterance = 1,
			/// <summary>The match has started (HHTeamGame.StartMatch sends it as 10).</summary>
			MatchStarted = 10,
		}
	}
}
