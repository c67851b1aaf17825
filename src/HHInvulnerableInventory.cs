/*
 * Makes its pawn invulnerable while held. Giving it sets bIsInvulnerable and disposes any stun
 * item, and disposing it clears the flag again.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// 无敌道具
	/// </summary>
	public class HHInvulnerableInventory : HHInventory
	{
		public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
		{
			// Runs first so that myGamePawn is set from thisPawn before it is read.
			base.GivenTo(thisPawn, bDoNotActivate);

            if(myGamePawn != null)
            {
                myGamePawn.bIsInvulnerable = true;

				// 清理眩晕效果
				if (myGamePawn.InvManager != null)
                {
					// A stun item found here is disposed, so becoming invulnerable also ends an
					// active stun.
					HHInvDebuff_Stunned inv = myGamePawn.InvManager.FindInventoryType<HHInvDebuff_Stunned>(false);
					if (inv != null)
					{
						inv.Dispose();
					}
                }
            }
		}

		protected override void Dispose(bool disposing)
		{
            // The flag is only reset on an explicit dispose while a pawn is present.
            if (disposing && myGamePawn != null)
		    {
                myGamePawn.bIsInvulnerable = false;
		    }

			base.Dispose(disposing);
		}
	}
}
