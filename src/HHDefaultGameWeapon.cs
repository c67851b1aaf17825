using Telnolor.Engine;
using Telnolor.Engine.Inventory;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The weapon a pawn gets when its character has no weapon in the tables
	/// (HHGamePawn.AddDefaultInventory): a weapon without an archetype, with one fire mode that
	/// hits at once (in melee when its reach is short; HHGameWeapon's defaults do the rest). It puts
	/// itself in its holder's hand as soon as it is given, so that the pawn always has a weapon.
	/// The AI is kept from attacking with it (EAIAttackFlag_NoWeapon) unless the character has an
	/// AI strategy of its own.
	/// </summary>
	public class HHDefaultGameWeapon : HHGameWeapon
	{
		static readonly EWeaponFireType[] DefaultWeaponFireTypes = { EWeaponFireType.EWFT_InstantHit };
		static readonly object[] DefaultFiringStatesArray = { "WeaponFiring" };

		public override object[] FiringStatesArray
		{
			get { return (thisGameWeaponArchetype != null) ? base.FiringStatesArray : DefaultFiringStatesArray; }
		}

		public override EWeaponFireType[] WeaponFireTypes
		{
			get { return (thisGameWeaponArchetype != null) ? base.WeaponFireTypes : DefaultWeaponFireTypes; }
		}

		public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
		{
			base.GivenTo(thisPawn, bDoNotActivate);
			if (null != thisPawn)
				AttachWeaponTo(string.Empty);
		}
	}
}
