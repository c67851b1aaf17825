/*
 * Multiplies a pawn's fire rate by 1.5 when the buff takes effect and by 0.66667, about its
 * inverse, when it ends, so 1.0 goes to 1.5 and back to about 1.0.
 */
using UnityEngine;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 输出过载, 攻速上升
    /// </summary>
    public class HHInvBuff_RapidFire : HHInv_BuffBase
    {
        public override void AdjustTimedPower(NxGamePawn Pawn, bool bRemove)
        {
            base.AdjustTimedPower(Pawn, bRemove);
            HHGamePawn myHHGamePawn = Pawn as HHGamePawn;
            if (myHHGamePawn != null)
            {
                if (bRemove)
                {
                    myHHGamePawn.FireRateMultiplier *= 0.66667f;
                }
                else
                {
                    myHHGamePawn.FireRateMultiplier *= 1.5f;
                }
            }
        }
    }
}
