namespace Telnolor.HiddenHeart.Message
{
	/// <summary>
	/// The switches of the game's timer message (HHGameReplicationInfo: the time left is
	/// announced at these marks). A switch is the number of seconds left, as it is for the last
	/// ten seconds, which are sent as their count.
	/// </summary>
	public enum EHHGameMessage
	{
		Common_TimeRemain_30Seconds = 30,
		Common_TimeRemain_1Minute = 60,
		Common_TimeRemain_2Minutes = 120,
		Common_TimeRemain_3Minutes = 180,
	}
}
