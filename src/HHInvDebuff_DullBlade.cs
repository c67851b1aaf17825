/*
 * A debuff that cuts the pawn's AttackPowerRateMultiplier by appliedRate percent while active and
 * adds it back on removal.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHInvDebuff_DullBlade : HHInv_DebuffBase
	{
		[JsonProperty]
		public float appliedRate;
		public float getApplideRate => appliedRate * 0.01f;

		public HHInvDebuff_DullBlade() : base()
		{
		}

		public override void GivenTo(Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{
			appliedRate = (thisTimedInventoryArchetype == null ? appliedRate : thisTimedInventoryArchetype.appliedValue);
			// The floor here is 1 rather than 0, so the cut is never less than 0.01.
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
					hgp.AttackPowerRateMultiplier += getApplideRate;
				}
				else
				{
					hgp.AttackPowerRateMultiplier -= getApplideRate;
				}
				// Example: 1.0 with appliedRate 30 becomes 0.7. Because of the zero floor, apply
				// followed by remove returns the exact prior value only if the multiplier stayed
				// above zero.
				hgp.AttackPowerRateMultiplier = Mathf.Max(0, hgp.AttackPowerRateMultiplier);
			}
		}
	}
}
