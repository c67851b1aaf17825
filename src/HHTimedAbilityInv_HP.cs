/*
 * Timed ability for HealthPoint. When given, it sets HealthPoint to the saved value times amp; on
 * removal it writes the pawn's current health into the saved copy and mirrors that value back.
 * Nothing happens without a pawn, replication info or saved copy.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTimedAbilityInv_HP
//===========================================================================
public class HHTimedAbilityInv_HP : HHTimedAbilityInventory
{
    protected float amp = 1f;
    public HHTimedAbilityInv_HP() : base()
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

        var _SavedPRI = _myPRI.savedPlayerReplicationInfo;
        if (_SavedPRI == null) {
            return;
        }

        if (bRemove) {
            // Health at removal becomes the stored value, so damage taken during the effect
            // carries over.
            _SavedPRI.HealthPoint = Pawn.Health;
            _myPRI.HealthPoint = _SavedPRI.HealthPoint;
        } else {
            // Truncated to int: a saved 1000 with amp 1.5 gives 1500, and the default amp of 1
            // keeps 1000.
            _myPRI.HealthPoint = (int)(_SavedPRI.HealthPoint * amp);
        }
    }
}
}
