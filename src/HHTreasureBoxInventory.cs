/*
 * Inventory item for a carried treasure box that can be thrown back into the world. Giving it
 * marks it throwable. DropFrom removes it from the inventory, gets a dropped-box helper from the
 * level manager, spawns an HHDroppedPickup at the drop point and hands this same item object to
 * the pickup, so the item lives on inside the pickup. A missing helper or a failed spawn destroys
 * the item instead.
 */
using System;
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.HiddenHeart.HUD;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTreasureBoxInventory
//===========================================================================
public class HHTreasureBoxInventory : NxInventory
{
    public HHTreasureBoxInventory() : base()
    {
    }

    /// <summary>
    /// Returns null, together with StateMachineBehaviourExClass, so this item supplies neither an
    /// initial state nor a behaviour class.
    /// </summary>
    public override object InitialState
    {
        get { return null; }
    }
    public override System.Type StateMachineBehaviourExClass
    {
        get { return null; }
    }

    public Int64 TreasureBoxUID
    {
        get;
        set;
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        gameObject.hideFlags = HideFlags.HideInHierarchy;
    }

    public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
    {
        base.GivenTo(thisPawn, bDoNotActivate);

        // Set after base.GivenTo, so this value wins over anything base setup assigns; CanThrow
        // reports it.
        bCanThrow = true;
    }

    public override bool CanThrow()
    {
        return bCanThrow;
    }

    public override void DropFrom(Vector3 StartLocation, Vector3 StartVelocity)
    {
        if (InvManager != null) {
            // Removed from the inventory first, so the item is no longer held whatever happens
            // next.
            InvManager.RemoveFromInventory(this);
        }

        HHDroppedTreasureBoxHelper TreasureBoxHelper = Core.NxSingleton<Level.HHLevelManager>.instance.GetDroppedTreasureBox();
        if (TreasureBoxHelper == null) {
            NxDestroy();
            return;
        }

        HHDroppedPickup DroppedPickup = Helper.NxHelper.SpawnLocal<HHDroppedPickup>(StartLocation, Quaternion.identity, null);
        if (DroppedPickup == null) {
            NxDestroy();
            return;
        }
        
        // The pickup keeps this item object and its runtime type, so a Gold, Rare, Normal or other
        // subclass is kept across the drop.
        DroppedPickup.thisInventory = this;
        DroppedPickup.InventoryClass = this.GetType();
        DroppedPickup.Velocity = StartVelocity;
        DroppedPickup.Instigator = this.Instigator;
        DroppedPickup.SetPickupMesh(TreasureBoxHelper);

        // Ownership links are cleared only after the pickup has copied Instigator, leaving the
        // item detached but not destroyed.
        Instigator = null;
        InvManager = null;
    }
}
}
