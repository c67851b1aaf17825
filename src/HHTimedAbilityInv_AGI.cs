/*
 * Timed ability that, when given, sets EvasionRate to the saved copy's value times amp. The base
 * class calls AdjustTimedPower on give and on removal, and only the give call acts here. Nothing
 * happens without a pawn, replication info or saved copy.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTimedAbilityInv_AGI
//===========================================================================
public class HHTimedAbilityInv_AGI : HHTimedAbilityInventory
{
    /// <summary>
    /// Multiplier on the saved stat; at its default of 1 the stat equals the saved value.
    /// </summary>
    protected float amp = 1f;
    public HHTimedAbilityInv_AGI() : base()
    {
    }

    public override void AdjustTimedPower(HHGamePawn Pawn, bool bRemove)
    {
        if (Pawn == null) {
            return;
        }

        var _myPRI = Pawn.myPRI;
        if (_myPRI == null) {
            return;
        }

        if (bRemove) {
        } else {
            var _SavedPRI = _myPRI.savedPlayerReplicationInfo;
            if (_SavedPRI != null) {
                _myPRI.EvasionRate = _SavedPRI.EvasionRate * amp;
            }
        }
    }
}
}
