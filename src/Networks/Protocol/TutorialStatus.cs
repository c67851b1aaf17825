namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// How far the player is through the first steps (UserInfoData.TutorialStatus, the
	/// TutorialStatus of the login replies). 0: no nickname yet, so the login screen asks for one;
	/// AFTER_FIRST_CONNECT: the nickname is made; Complete: the tutorial is over (also what
	/// HHNetworkPlayer reports before any user data exists).
	/// </summary>
	public enum TutorialStatus
	{
		None = 0,
		AFTER_FIRST_CONNECT = 1,
		Complete = 2,
	}
}
