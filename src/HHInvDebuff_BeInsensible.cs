/*
 * A debuff that lowers its pawn's AdjustEvasionRate by appliedRate percent while active and
 * restores it on removal.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHInvDebuff_BeInsensible : HHInv_DebuffBase
	{
		[JsonProperty]
		public float appliedRate;

		public float getApplideRate => appliedRate * 0.01f;

		public HHInvDebuff_BeInsensible() : base()
		{
		}

		public override void GivenTo(Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{
			appliedRate = (thisTimedInventoryArchetype == null ? appliedRate : thisTimedInventoryArchetype.appliedValue);
			appliedRate = Mathf.Max(appliedRate, 0.0f);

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
					hgp.AdjustEvasionRate += getApplideRate;
				}
				else
				{
					// appliedRate 10 subtracts 0.1. There is no floor here, so stacked copies can
					// push the rate below zero.
					hgp.AdjustEvasionRate -= getApplideRate;

				}
			}
		}
	}

}
