/*
 * Base for inventory items whose effect lasts a set time. GivenTo runs base setup, seeds
 * TimeRemaining from DefualtTimeRemaining when that is positive, applies the effect through
 * AdjustTimedPower(pawn, false), and registers OnUpdate with the pawn, keeping the returned
 * coroutine. OnUpdate counts down, scaled by the instigator's time dilation and the global time
 * scale, while the match runs, and calls TimeExpired, which disposes the item. Removal reverses
 * the effect with AdjustTimedPower(pawn, true) and hands the coroutine back to the instigator
 * before base teardown.
 */
using System;
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTimedAbilityInventory
//===========================================================================
public class HHTimedAbilityInventory : HHInventory
{
    private HHSkillInventory.TimedInventoryArchetype _thisTimedInventoryArchetype;

    public HHSkillInventory.TimedInventoryArchetype thisTimedInventoryArchetype {
        get { return _thisTimedInventoryArchetype; }
        set { _thisTimedInventoryArchetype = value; }
    }
    public HHGamePawn OtherPawn {
        get;
        set;
    }
    protected Coroutine UpdateTimedInventoryCoroutine
    {
        get;
        set;
    }
    public cgt_CharacterInfo CharacterStatInfo
    {
        get;
        set;
    }
    /// <summary>
    /// Read-only view of the live countdown.
    /// </summary>
    public float remainedTime
    {
        get { return TimeRemaining; }
    }

    /// <summary>
    /// Duration set before the item is given; a value of 0 or less makes OnUpdate return at once,
    /// so the item never expires on its own.
    /// </summary>
    public float DefualtTimeRemaining
    {
        get;
        set;
    }

    public HHTimedAbilityInventory() : base()
    {
        hideFlags = HideFlags.HideInHierarchy;
    }

    protected float TimeRemaining;

    public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
    {
        base.GivenTo(thisPawn, bDoNotActivate);

        // When the default is not positive, TimeRemaining keeps whatever ClientSetTimeRemaining
        // last set.
        if (DefualtTimeRemaining > 0f) {
            ClientSetTimeRemaining(DefualtTimeRemaining);
        }

        AdjustTimedPower(myGamePawn, false);
        // The handle is kept so removal can pass it back to the instigator and end the per-frame
        // updates.
        UpdateTimedInventoryCoroutine = thisPawn.UpdateInventory(OnUpdate);
    }

    public virtual void ClientSetTimeRemaining(float NewTimeRemaining)
    {
        TimeRemaining = NewTimeRemaining;
    }

    // virtual function to give derived classes a chance to adjust things
    protected virtual void TimeExpired()
    {
        Dispose();
    }

    private void OnUpdate(float deltaTime)
    {
        if (DefualtTimeRemaining <= 0f) {
            return;
        }

        // A missing instigator or an exhausted countdown falls to the else branch, which expires
        // the item immediately.
        if (Instigator != null && TimeRemaining > 0) {
            if (WorldInfo && WorldInfo.GameInfo && !WorldInfo.GameInfo.gamePaused && WorldInfo.GameInfo.MatchIsInProgress()) {
                // for character slow down or speed up
                CustomTimeDilation = Instigator.CustomTimeDilation;

                // Example: a 0.5 second frame at dilation 2 and timeScale 1 uses up 1 second.
                // Frames that are paused or outside a running match subtract nothing.
                TimeRemaining -= (deltaTime * CustomTimeDilation * Time.timeScale);
                if (TimeRemaining <= 0.0f) {
                    // Called when the inventory expires
                    TimeExpired();
                }
            }
        } else {
            CustomTimeDilation = 1f;

            TimeExpired();
        }
    }

    public override void ItemRemovedFromInvManager()
    {
        // Reverses the effect first, then releases the update coroutine, then runs base removal,
        // and clears OtherPawn last.
        AdjustTimedPower(myGamePawn, true);
        if (Instigator != null)
            Instigator.TimedInventoryRemovedFromInvManager(UpdateTimedInventoryCoroutine);

        base.ItemRemovedFromInvManager();

        OtherPawn = null;
    }

    public virtual void AdjustTimedPower(HHGamePawn Pawn, bool bRemove)
    {
        // empty
    }

    public override bool DenyPickupQuery(Type ItemClass, NxActor Pickup)
    {
        // Only the overload that takes an item instance is supported.
        throw new NotSupportedException();
    }

    public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
    {
        // Don't allow picking up if we already have the same type.
        if(InventoryItem.GetType() == cachedType) {
            // Refuses a second item of the same type; derived classes that override this can merge
            // instead.
            return true;
        }

        return false;
    }
}
}
