namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The build indices of the game's levels (Application.LoadLevel / NxWorldInfo.LoadLevel):
	/// the entry level (boot, login, patch), the frontend (lobby and screens) and the game level.
	/// </summary>
	public enum LEVEL
	{
		ENTRY = 0,
		BOOT = ENTRY,
		FRONTEND = 1,
		GAME = 2,
	}
}
