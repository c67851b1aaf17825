/*
 * Multiplies a pawn's movement speed by 1.5 while the buff is active and by 0.66667, roughly the
 * inverse, when it is removed, so 2.0 becomes 3.0 and then about 2.0.
 */
using UnityEngine;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 疾风靴的buff, 让单位移动速度增加
    /// </summary>
    public class HHInvBuff_BootsOfSpeed : HHInv_BuffBase
    {
        public override void AdjustTimedPower(NxGamePawn Pawn, bool bRemove)
        {
            base.AdjustTimedPower(Pawn, bRemove);
            HHGamePawn myHHGamePawn = Pawn as HHGamePawn;
            if (myHHGamePawn != null)
            {
                if (bRemove)
                {
                    myHHGamePawn.SpeedRateMultiplier *= 0.66667f;
                }
                else
                {
                    myHHGamePawn.SpeedRateMultiplier *= 1.5f;
                }
            }
        }
    }
}
