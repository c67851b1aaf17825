namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The Class column of the character table (text keys CLASS_{name}).
	/// </summary>
	public enum CharacterClass
	{
		None = 0,
		Warrior = 1,
		Ranger = 2,
		Mage = 3,
	}
}
