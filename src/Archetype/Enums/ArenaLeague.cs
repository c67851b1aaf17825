namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The League column of the arena reward table.
	/// </summary>
	public enum ArenaLeague
	{
		BRONZE = 1,
		SILVER = 2,
		GOLD = 3,
		DIAMOND = 4,
		MASTER = 5,
	}
}
