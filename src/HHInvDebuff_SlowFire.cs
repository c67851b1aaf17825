/*
 * A debuff that scales FireRateMultiplier by 0.66667 while active and by 1.5 on removal, which
 * gives about 1.000005 of the original.
 */
namespace Telnolor.HiddenHeart
{
	public class HHInvDebuff_SlowFire : HHInv_DebuffBase
	{
		public HHInvDebuff_SlowFire() : base()
		{
		}

		public override void AdjustTimedPower(Telnolor.Engine.NxGamePawn Pawn, bool bRemove)
		{
			base.AdjustTimedPower(Pawn, bRemove);

			HHGamePawn hgp = Pawn as HHGamePawn;
			if(hgp != null)
			{
				if (bRemove)
				{
					// reset
					hgp.FireRateMultiplier = hgp.FireRateMultiplier * 1.5f;
				}
				else
				{
					hgp.FireRateMultiplier = hgp.FireRateMultiplier * 0.66667f;
				}
			}
		}
	}

}
