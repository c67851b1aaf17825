/*
 * Treasure box item that, when thrown, spawns an HHDroppedTrap instead of an ordinary pickup and
 * passes on the list of trapped pawn GUIDs. Unlike the base drop, this item is destroyed
 * afterwards whether or not the spawn succeeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.HiddenHeart.HUD;
using Telnolor.HiddenHeart.Level;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTreasureBoxInv_Trap
//===========================================================================
public class HHTreasureBoxInv_Trap : HHTreasureBoxInventory
{
    /// <summary>
    /// A reference type, so the dropped trap receives the same list object rather than a copy.
    /// </summary>
    public List<Int64> TrappedPawnGUID
    {
        get;
        set;
    }

    public HHTreasureBoxInv_Trap() : base()
    {
    }

    public override void DropFrom(Vector3 StartLocation, Vector3 StartVelocity)
    {
        if (InvManager != null) {
            // Removed from the inventory before anything is spawned or destroyed.
            InvManager.RemoveFromInventory(this);
        }

        HHDroppedTreasureBoxHelper TreasureBoxHelper = NxSingleton<HHLevelManager>.instance.GetDroppedTreasureBox();
        // Without a dropped-box helper, no trap is spawned and the item is simply destroyed.
        if (TreasureBoxHelper == null) {
            NxDestroy();
            return;
        }

        HHDroppedTrap DroppedPickup = NxHelper.SpawnLocal<HHDroppedTrap>(StartLocation, Quaternion.identity, null);
        // A failed spawn is skipped here; the item is still destroyed below.
        if (DroppedPickup != null) {
            DroppedPickup.TrappedPawnGUID = TrappedPawnGUID;
            DroppedPickup.Velocity = StartVelocity;
            DroppedPickup.SetPickupMesh(TreasureBoxHelper);
        }

        NxDestroy();
    }
}
}
