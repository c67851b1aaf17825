/*
 * A buff that heals its pawn by appliedRate percent of maximum health on a timer started in
 * GivenTo, and reports each gain through the local player's NotifyRecovery. The timer is cleared
 * both on removal from the inventory manager and on disposal.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHInvBuff_SpontaneousCure : HHInv_BuffBase
	{
		[JsonProperty]
		public float appliedRate;

		public float getApplideRate => appliedRate * 0.01f;

		public HHInvBuff_SpontaneousCure() : base()
		{
		}

		public override void GivenTo(Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{
			// The archetype's value takes precedence over the serialized one, and negative values
			// become 0.
			appliedRate = (thisTimedInventoryArchetype == null ? appliedRate : thisTimedInventoryArchetype.appliedValue);
			appliedRate = Mathf.Max(appliedRate, 0.0f);

			base.GivenTo(thisPawn, bDoNotActivate);
			SetTimer(1.0f, true, new System.Action(SpontaneousCure));
		}

		public override void ItemRemovedFromInvManager()
		{
			ClearTimer(new System.Action(SpontaneousCure));
			base.ItemRemovedFromInvManager();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ClearTimer(new System.Action(SpontaneousCure));
			}
			base.Dispose(disposing);
		}

		private void SpontaneousCure()
		{
			if (myGamePawn != null &&
				myGamePawn.Health > 0 &&
				TimeRemaining > 0.0f)
			{
				int iHisHealth = myGamePawn.Health;
				// Example: HealthMax 500 and appliedRate 3 give 15 per tick. At 495 health the
				// clamp stops at 500, and only the 5 actually gained is reported.
				myGamePawn.Health = Mathf.Clamp(
					myGamePawn.Health + (int)((float)myGamePawn.HealthMax * getApplideRate),
					1,
					myGamePawn.HealthMax);

				Telnolor.HiddenHeart.Networks.HHNetworkPlayer.LocalPC.NotifyRecovery(
					this.myGamePawn
					, this.myGamePawn.Controller
					, this.myGamePawn.PelvisSocketLocation
					, Mathf.Clamp(myGamePawn.Health - iHisHealth, 0, myGamePawn.HealthMax)
					, "HHDmgType_Recovery");
			}
		}
	}

}
