namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The Type column of the character table: Normal characters can be owned by the player;
	/// Monster rows are the level's enemies.
	/// </summary>
	public enum CharacterType
	{
		Normal = 0,
		Monster = 1,
	}
}
