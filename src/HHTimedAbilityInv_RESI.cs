/*
 * Timed ability that, when given, sets AttributeAttackResistance to the saved replication info's
 * value times amp. Only the give call of AdjustTimedPower acts, and a missing pawn, replication
 * info or saved copy makes it return early.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTimedAbilityInv_RESI
//===========================================================================
public class HHTimedAbilityInv_RESI : HHTimedAbilityInventory
{
    /// <summary>
    /// Example: a saved resistance of 40 with amp 1.5 gives 60; the default amp of 1 keeps 40.
    /// </summary>
    protected float amp = 1f;
    public HHTimedAbilityInv_RESI() : base()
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
                _myPRI.AttributeAttackResistance = _SavedPRI.AttributeAttackResistance * amp;
            }
        }
    }
}
}
