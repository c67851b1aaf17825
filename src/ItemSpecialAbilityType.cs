using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The special abilities that equipped items give a pawn, as flags
	/// (HHInventoryManager.EquippedSpecialAbilityFlags, HHGamePawn.EquippedSpecialAbilityFlags).
	/// None: no item gives one.
	/// </summary>
	[Flags]
	public enum ItemSpecialAbilityType
	{
		HHSpecialAbility_None = 0,
	}
}
