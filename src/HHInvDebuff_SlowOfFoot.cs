/*
 * A debuff that scales SpeedRateMultiplier by 0.66667 while active and by 1.5 on removal, which
 * gives about 1.000005 of the original.
 */
namespace Telnolor.HiddenHeart
{
	public class HHInvDebuff_SlowOfFoot : HHInv_DebuffBase
	{
		public HHInvDebuff_SlowOfFoot() : base()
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
					hgp.SpeedRateMultiplier = hgp.SpeedRateMultiplier * 1.5f;
				}
				else
				{
					hgp.SpeedRateMultiplier = hgp.SpeedRateMultiplier * 0.66667f;
				}
			}
		}
	}

}
