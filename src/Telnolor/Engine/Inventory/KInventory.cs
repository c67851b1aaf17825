using System;
using Telnolor.Core;
using UnityEngine;

namespace Telnolor.Engine.Inventory
{
	/// <summary>
	/// An inventory item that is not a scene object (a skill, a buff, a passive): made with
	/// KActor.CreateInstance for its pawn and added to the pawn's inventory manager, which gives it to
	/// the pawn. Disposing it takes it out of the manager.
	/// </summary>
	public class KInventory : KActor, IInventory
	{
		/// <summary>Throwing the item out of the inventory is allowed.</summary>
		protected bool bCanThrow;

		public NxInventoryManager InvManager { get; set; }

		public virtual void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
		{
			Instigator = thisPawn;
			if (thisPawn != null)
				Owner = thisPawn;
		}

		/// <summary>Called after the item was taken out of its manager; the base holds nothing to undo.</summary>
		public virtual void ItemRemovedFromInvManager()
		{
		}

		/// <summary>The base refuses nothing.</summary>
		public virtual bool DenyPickupQuery(Type ItemClass, NxActor Pickup)
		{
			return false;
		}

		public virtual bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			return InventoryItem != null && DenyPickupQuery(InventoryItem.cachedType, Pickup);
		}

		public virtual bool CanThrow()
		{
			return bCanThrow;
		}

		/// <summary>Takes the item out of the inventory and leaves it in the world as a pickup that holds it.</summary>
		public virtual void DropFrom(Vector3 StartLocation, Vector3 StartVelocity)
		{
			if (InvManager != null)
				InvManager.RemoveFromInventory(this);
			if (NxDroppedPickup.Spawn(this, StartLocation, StartVelocity) == null)
			{
				NxDestroy();
				return;
			}
			Instigator = null;
			InvManager = null;
		}

		/// <summary>The match has started; the base has nothing that waits for it.</summary>
		public virtual void MatchStarting()
		{
		}

		public virtual string GetHumanReadableName()
		{
			return cachedType.Name;
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && InvManager != null)
			{
				NxInventoryManager manager = InvManager;
				InvManager = null;
				manager.RemoveFromInventory(this);
			}
			base.Dispose(disposing);
		}

		public override string ToString()
		{
			return string.Format("{0}({1})", cachedType.Name, Instigator != null ? Instigator.name : "none");
		}
	}
}
