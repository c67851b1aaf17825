namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The Category column of the character table: who a character is (player character, NPC,
	/// monster, boss), its battle role (shown as CharType_/CAT_ sprites and texts) and the arena
	/// squad roles.
	/// </summary>
	public enum CharacterCategory
	{
		None = 0,
		PC = 1,
		NPC = 2,
		Mon = 3,
		Boss = 4,
		SpecialMon = 5,
		Soldier = 6,
		Melee = 7,
		FigurePurser = 8,
		Tanker = 9,
		Warrior = 10,
		Assaulter = 11,
		Arbiter = 12,
		SOLDIER = 13,
		RIFLEMAN = 14,
		CRITICAL = 15,
		SNIPER = 16,
		OVERWATCH = 17,
	}
}
