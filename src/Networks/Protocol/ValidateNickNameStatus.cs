namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The server's verdict on a nickname (CreateNickNameResponse.ValidateNickNameStatus): VALID
	/// (0) accepts it; each other value names the reason the login screen warns about.
	/// </summary>
	public enum ValidateNickNameStatus
	{
		VALID = 0,
		TOO_SHORT = 1,
		TOO_LONG = 2,
		BANNED_WORD = 3,
		SPECIAL_WORD = 4,
		OVERLAPPED = 5,
	}
}
