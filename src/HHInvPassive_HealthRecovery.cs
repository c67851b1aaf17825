/*
 * Heals the owning pawn by a fraction of its maximum health once per second while the item is
 * held. GivenTo starts a repeating one-second timer after base setup, and
 * ItemRemovedFromInvManager stops it before base teardown. Each tick raises Health and reports the
 * healed amount through the local player controller.
 */
using UnityEngine;

using Telnolor.Engine;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHInvPassive_HealthRecovery
//===========================================================================
public class HHInvPassive_HealthRecovery : HHPassiveInventory
{
    public HHInvPassive_HealthRecovery() : base()
    {
    }

    public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
    {
        base.GivenTo(thisPawn, bDoNotActivate);
        // The true flag makes the timer repeat, so AutoHealthRecovery runs every second until it
        // is cleared.
        SetTimer(1.0f, true, AutoHealthRecovery);
    }

    public override void ItemRemovedFromInvManager()
    {
        // Cleared before base removal so the recurring heal ends together with the item.
        ClearTimer(AutoHealthRecovery);

        base.ItemRemovedFromInvManager();
    }

    void AutoHealthRecovery()
    {
        if (myGamePawn.HealthMax == myGamePawn.Health) { return; }

        // Truncated to int: HealthMax 1000 with appliedValue 0.05 heals 50, while HealthMax 10
        // gives 0.5, which truncates to 0 and skips the tick.
        int value = (int)(myGamePawn.HealthMax * appliedValue);
        if (value == 0) { return; }

        // The clamp caps Health at HealthMax, so a 50 heal at 980 of 1000 lands on 1000 even
        // though the notification below still reports 50.
        myGamePawn.Health = Mathf.Clamp(myGamePawn.Health + value, 0, myGamePawn.HealthMax);
        HHNetworkPlayer.LocalPC.NotifyRecovery(myGamePawn, myGamePawn.Controller,
                                               myGamePawn.PelvisSocketLocation, value,
                                               "HHDmgType_Bloodsucker");
    }
}
}
