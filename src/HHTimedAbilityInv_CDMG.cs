/*
 * Timed ability that, when given, sets CriticalDamageMultiplier from the saved replication info
 * scaled by amp. Only the give call of AdjustTimedPower changes anything, and a missing pawn,
 * replication info or saved copy makes it return early.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTimedAbilityInv_CDMG
//===========================================================================
public class HHTimedAbilityInv_CDMG : HHTimedAbilityInventory
{
    /// <summary>
    /// Example: a saved multiplier of 1.5 with amp 2 gives 3; the default amp of 1 leaves it at
    /// 1.5.
    /// </summary>
    protected float amp = 1f;
    public HHTimedAbilityInv_CDMG() : base()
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
                _myPRI.CriticalDamageMultiplier = _SavedPRI.CriticalDamageMultiplier * amp;
            }
        }
    }
}
}
