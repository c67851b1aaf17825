/*
 * Sets the pawn's bIsImmuneDebuff flag while the buff is active and clears it on removal. The flag
 * is set outright, not counted, so removal turns it off whatever else had set it.
 */
using UnityEngine;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 天佑, 让单位在时间内不受异常状态影响
    /// </summary>
    public class HHInvBuff_ProtectionOfHeaven : HHInv_BuffBase
    {
        public override void AdjustTimedPower(NxGamePawn Pawn, bool bRemove)
        {
            base.AdjustTimedPower(Pawn, bRemove);
            HHGamePawn myHHGamePawn = Pawn as HHGamePawn;
            if (myHHGamePawn != null)
            {
                if (bRemove)
                {
                    myHHGamePawn.bIsImmuneDebuff = false;
                }
                else
                {
                    myHHGamePawn.bIsImmuneDebuff = true;
                }
            }
        }
    }
}
