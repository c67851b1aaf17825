namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Which attendance book the player is on (UserInfoData.AttendType, AttendInfo.AttendType,
	/// DailyAttendResponse.AttendType); the book's title depends on it. BASE (0) is the ordinary
	/// monthly book; NEW is the book of a new player, RECOME the one of a player who came back and
	/// DORMAT the one of a dormant player.
	/// </summary>
	public enum AttendType
	{
		BASE = 0,
		NEW = 1,
		RECOME = 2,
		DORMAT = 3,
	}
}
