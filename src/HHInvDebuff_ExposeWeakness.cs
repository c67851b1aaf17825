/*
 * A debuff that lowers both the physical and magic defense multipliers of its pawn by appliedRate
 * percent while active and restores them on removal.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHInvDebuff_ExposeWeakness : HHInv_DebuffBase
	{
		[JsonProperty]
		public float appliedRate;
		public float getApplideRate => appliedRate * 0.01f;

		public HHInvDebuff_ExposeWeakness() : base()
		{
		}

		public override void GivenTo(Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{
			appliedRate = (thisTimedInventoryArchetype == null ? appliedRate : thisTimedInventoryArchetype.appliedValue);
			// The rate is at least 1 percent, so each multiplier is cut by at least 0.01.
			appliedRate = Mathf.Max(1.0f, appliedRate);

			base.GivenTo(thisPawn, bDoNotActivate);
		}

		public override void AdjustTimedPower(Telnolor.Engine.NxGamePawn Pawn, bool bRemove)
		{
			base.AdjustTimedPower(Pawn, bRemove);

			HHGamePawn hgp = Pawn as HHGamePawn;
			if (hgp != null)
			{
				if (bRemove)
				{
					hgp.PhysicDefensePowerRateMultiplier += getApplideRate;
					hgp.MagicDefensePowerRateMultiplier += getApplideRate;
				}
				else
				{
					hgp.PhysicDefensePowerRateMultiplier -= getApplideRate;
					hgp.MagicDefensePowerRateMultiplier -= getApplideRate;
				}
				// Only the physical multiplier is floored at zero; the magic one keeps whatever
				// value the subtraction produced.
				hgp.PhysicDefensePowerRateMultiplier = Mathf.Max(0, hgp.PhysicDefensePowerRateMultiplier);
			}
		}
	}
}
