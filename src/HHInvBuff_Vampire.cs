/*
 * A buff that raises its pawn's AbsorbHealthRate by appliedRate percent while active and takes it
 * back off on removal.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHInvBuff_Vampire : HHInv_BuffBase
	{
		[JsonProperty]
		public float appliedRate;

		public float getApplideRate => appliedRate * 0.01f;

		public HHInvBuff_Vampire() : base()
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
			if(hgp != null)
			{
				if( bRemove )
				{
					hgp.AbsorbHealthRate -= getApplideRate;
				}
				else
				{
					// appliedRate 20 adds 0.2. On both apply and remove the result is floored at
					// 0.
					hgp.AbsorbHealthRate += getApplideRate;
				}
				hgp.AbsorbHealthRate = Mathf.Max(0.0f, hgp.AbsorbHealthRate);
			}
		}
	}

}
