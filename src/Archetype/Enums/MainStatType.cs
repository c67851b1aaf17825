namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A main stat: the MSTAT column of the character table and the StatType column of the crest
	/// tables (1 strength, 2 dexterity, 3 wisdom). The screens use the short and the long names.
	/// </summary>
	public enum MainStatType
	{
		None = 0,

		STR = 1,
		DEX = 2,
		WIS = 3,

		Strength = STR,
		Dexterity = DEX,
		Wisdom = WIS,
	}
}
