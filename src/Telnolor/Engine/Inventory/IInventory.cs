using System;
using Telnolor.Core;
using UnityEngine;

namespace Telnolor.Engine.Inventory
{
	/// <summary>
	/// An item that a pawn holds in its inventory manager: a scene actor (NxInventory, weapons) or an
	/// actor outside the scene (KInventory: skills, buffs, debuffs, passives).
	/// </summary>
	public interface IInventory
	{
		/// <summary>The manager that holds the item (null: nobody holds it).</summary>
		NxInventoryManager InvManager { get; set; }
		/// <summary>The pawn that holds the item.</summary>
		NxGamePawn Instigator { get; set; }
		/// <summary>The item's own class.</summary>
		Type cachedType { get; }

		/// <summary>The item has been added to thisPawn's inventory.</summary>
		void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate);
		/// <summary>The item has been taken out of its manager.</summary>
		void ItemRemovedFromInvManager();
		/// <summary>This item refuses that a new item of that class be added to the same inventory.</summary>
		bool DenyPickupQuery(Type ItemClass, NxActor Pickup);
		/// <summary>This item refuses that the new item be added to the same inventory.</summary>
		bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup);
		/// <summary>The item may be thrown out of the inventory.</summary>
		bool CanThrow();
		/// <summary>Throws the item out of the inventory, into the world at StartLocation.</summary>
		void DropFrom(Vector3 StartLocation, Vector3 StartVelocity);
		/// <summary>The match has started (items that wait for it begin their work).</summary>
		void MatchStarting();
		string GetHumanReadableName();
		/// <summary>Ends the item: it leaves the game.</summary>
		void NxDestroy();
	}
}
