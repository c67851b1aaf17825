namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The build indices of the game's levels (Application.LoadLevel / NxWorldInfo.LoadLevel): the
	/// boot level (the expansion-file check, which loads level 1), the entry level (logo, login,
	/// gate, notice, patch), the frontend (lobby and screens; HHGameHUDControllerBase loads it as
	/// level 2) and the first game level.
	/// </summary>
	public enum LEVEL
	{
		BOOT = 0,
		ENTRY = 1,
		FRONTEND = 2,
		GAME = 3,
	}
}
