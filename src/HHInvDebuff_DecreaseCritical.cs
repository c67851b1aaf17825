/*
 * A debuff that lowers the pawn's AdjustCriticalRate by appliedRate percent while active and adds
 * it back on removal.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHInvDebuff_DecreaseCritical : HHInv_DebuffBase
	{
		[JsonProperty]
		public float appliedRate;

		public float getApplideRate => appliedRate * 0.01f;

		public HHInvDebuff_DecreaseCritical() : base()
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
					hgp.AdjustCriticalRate += getApplideRate;
				}
				else
				{
					// appliedRate 15 subtracts 0.15. No floor is applied, so the adjustment can go
					// negative.
					hgp.AdjustCriticalRate -= getApplideRate;
				}
			}
		}
	}

}
