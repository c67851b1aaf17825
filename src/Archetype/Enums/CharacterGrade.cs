namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The Grade column of the character table (promotion raises it by one).
	/// </summary>
	public enum CharacterGrade
	{
		None = 0,
		Common = 1,
		Rare = 2,
		Advance = 3,
		Special1 = 4,
		Special2 = 5,
		Special3 = 6,
		Special4 = 7,
	}
}
