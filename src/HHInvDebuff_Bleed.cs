/*
 * A debuff that drains health on a timer started in GivenTo. Each tick takes a percentage of the
 * attacker's total attack power, read at the moment the debuff was given.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHInvDebuff_Bleed : HHInv_DebuffBase
	{
		public float appliedRate;
		public float getApplideRate => appliedRate * 0.01f;
		public int TotalAttackPower { get; set; }

		public HHInvDebuff_Bleed() : base()
		{
		}

		public override void GivenTo(Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{
			// This is a snapshot, so later changes to OtherPawn do not alter the damage; with no
			// attacker it is 0.
			TotalAttackPower = OtherPawn != null ? OtherPawn.TotalAttackPower : 0;

			appliedRate = (thisTimedInventoryArchetype == null ? appliedRate : thisTimedInventoryArchetype.appliedValue);
			appliedRate = Mathf.Max(appliedRate, 0.0f);

			base.GivenTo(thisPawn, bDoNotActivate);
			SetTimer(1.0f, true, new System.Action(Bleed));
		}

		public override void ItemRemovedFromInvManager()
		{
			ClearTimer(new System.Action(Bleed));
			base.ItemRemovedFromInvManager();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ClearTimer(new System.Action(Bleed));
			}
			base.Dispose(disposing);
		}


		private void Bleed()
		{
			if (myGamePawn != null &&
				!myGamePawn.bIsInvulnerable &&
				myGamePawn.Health > 0 &&
				TimeRemaining > 0.0f)
			{
				// Each tick takes at least 1, and health never drops below 1, so bleeding alone
				// cannot kill. Attack 250 at appliedRate 2 drains 5; attack 30 gives 0.6, which
				// truncates to 0 and is raised to 1.
				myGamePawn.Health = Mathf.Clamp(
					myGamePawn.Health - Mathf.Max(1, (int)((float)TotalAttackPower * getApplideRate)),
					1,
					myGamePawn.HealthMax);
			}
		}
	}

}
