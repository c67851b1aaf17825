using System;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Helper;
using UnityEngine;

namespace Telnolor.Engine.Inventory
{
	/// <summary>
	/// A pawn's inventory: the items it holds (weapons, skills, buffs...), in the order they were
	/// added. Adding an item gives it to the pawn; the items already held may refuse a new one
	/// (HandlePickupQuery). It also keeps which fire modes of the pawn's weapon are pending
	/// (PendingFire, one slot a fire mode). The pawn makes it (KActor.CreateInstance) and sets itself
	/// as its owner.
	/// </summary>
	public class NxInventoryManager : KActor
	{
		readonly List<IInventory> m_items = new List<IInventory>();

		/// <summary>One slot a fire mode: non-zero while that mode's fire is pending.</summary>
		public int[] PendingFire = new int[2];

		/// <summary>The pawn (or actor) whose inventory this is; the pawn is the instigator of every item.</summary>
		public virtual void SetOwner(NxActor owner)
		{
			Owner = owner;
			Instigator = owner as NxGamePawn ?? (owner != null ? owner.Instigator : null);
		}

		// --- items ---
		/// <summary>
		/// Adds the item and gives it to the pawn; false when it is already held (or null). The item's
		/// manager and instigator are set first.
		/// </summary>
		public bool AddInventory(IInventory NewItem)
		{
			return AddInventory(NewItem, false);
		}

		public virtual bool AddInventory(IInventory NewItem, bool bDoNotActivate)
		{
			if (NewItem == null || m_items.Contains(NewItem))
				return false;

			NewItem.InvManager = this;
			NewItem.Instigator = Instigator;
			NxActor actorItem = NewItem as NxActor;
			if (actorItem != null)
				actorItem.Owner = Instigator;
			m_items.Add(NewItem);

			NewItem.GivenTo(Instigator, bDoNotActivate);
			return true;
		}

		/// <summary>Takes the item out (it is told so); it is not destroyed.</summary>
		public virtual void RemoveFromInventory(IInventory ItemToRemove)
		{
			if (ItemToRemove == null || !m_items.Remove(ItemToRemove))
				return;
			NxWeapon weapon = ItemToRemove as NxWeapon;
			if (weapon != null)
				ClearAllPendingFire(weapon);
			ItemToRemove.ItemRemovedFromInvManager();
		}

		/// <summary>True when no item held refuses the new one.</summary>
		public virtual bool HandlePickupQuery(IInventory NewItem, NxActor Pickup)
		{
			if (NewItem == null)
				return false;
			for (int i = 0; i < m_items.Count; i++)
			{
				IInventory item = m_items[i];
				if (item != null && item != NewItem && item.DenyPickupQuery(NewItem, Pickup))
					return false;
			}
			return true;
		}

		/// <summary>The items of type T, in the order they were added (null when there is none).</summary>
		public NxLinkedList<T> GetInventorys<T>() where T : class
		{
			NxLinkedList<T> list = null;
			for (int i = m_items.Count - 1; i >= 0; i--)
			{
				T item = m_items[i] as T;
				if (item != null)
					list = list.Add(item);
			}
			return list;
		}

		/// <summary>The first item of exactly that class, or, with bAllowSubclass, of a class derived from it.</summary>
		public IInventory FindInventoryType(Type DesiredClass, bool bAllowSubclass = false)
		{
			if (DesiredClass == null)
				return null;
			for (int i = 0; i < m_items.Count; i++)
			{
				IInventory item = m_items[i];
				if (item == null)
					continue;
				Type itemType = item.cachedType;
				if (itemType == DesiredClass || (bAllowSubclass && itemType.IsSubclassOf(DesiredClass)))
					return item;
			}
			return null;
		}

		public T FindInventoryType<T>(bool bAllowSubclass = false) where T : class
		{
			return FindInventoryType(typeof(T), bAllowSubclass) as T;
		}

		/// <summary>The first item that is a T (of its class or a derived one).</summary>
		public T HasInventoryOfClass<T>() where T : class
		{
			for (int i = 0; i < m_items.Count; i++)
			{
				T item = m_items[i] as T;
				if (item != null)
					return item;
			}
			return null;
		}

		// --- making items ---
		/// <summary>
		/// Makes an item of that class for the pawn (a scene actor for NxInventory classes, else a
		/// KInventory) and adds it; null when the class is no item or it could not be added.
		/// </summary>
		public IInventory CreateInventory(Type NewInventoryItemClass, bool bDoNotActivate, NetworkViewID viewID)
		{
			if (NewInventoryItemClass == null || NewInventoryItemClass.IsAbstract || !typeof(IInventory).IsAssignableFrom(NewInventoryItemClass))
				return null;

			IInventory inv = null;
			if (typeof(NxActor).IsAssignableFrom(NewInventoryItemClass))
			{
				if (!NxHelper.isAuthourity())
					return null;
				inv = NxHelper.SpawnLocal<NxActor>(NewInventoryItemClass, Owner != null ? Owner.Location : Vector3.zero, Quaternion.identity, Owner, viewID) as IInventory;
			}
			else if (typeof(KActor).IsAssignableFrom(NewInventoryItemClass))
			{
				inv = KActor.CreateInstance(NewInventoryItemClass, Owner) as IInventory;
			}
			if (inv == null)
				return null;

			if (!AddInventory(inv, bDoNotActivate))
			{
				inv.InvManager = null;
				inv.NxDestroy();
				return null;
			}
			return inv;
		}

		public T CreateInventory<T>(bool bDoNotActivate, NetworkViewID viewID) where T : class, IInventory
		{
			return CreateInventory(typeof(T), bDoNotActivate, viewID) as T;
		}

		/// <summary>Makes and adds an item that is not a scene actor (a KInventory); null for any other class.</summary>
		public KInventory CreateInventoryExt(Type NewInventoryItemClass, bool bDoNotActivate = false, NetworkViewID viewID = default(NetworkViewID))
		{
			if (NewInventoryItemClass == null || !typeof(KInventory).IsAssignableFrom(NewInventoryItemClass))
				return null;
			return CreateInventory(NewInventoryItemClass, bDoNotActivate, viewID) as KInventory;
		}

		public T CreateInventoryExt<T>(bool bDoNotActivate = false, NetworkViewID viewID = default(NetworkViewID)) where T : KInventory
		{
			return CreateInventoryExt(typeof(T), bDoNotActivate, viewID) as T;
		}

		// --- pending fire ---
		public bool IsPendingFire(NxWeapon InWeapon, int InFiringMode)
		{
			return InFiringMode >= 0 && PendingFire != null && InFiringMode < PendingFire.Length && PendingFire[InFiringMode] != 0;
		}

		public void SetPendingFire(NxWeapon InWeapon, int InFiringMode)
		{
			EnsurePendingFireSlot(InFiringMode);
			if (InFiringMode >= 0)
				PendingFire[InFiringMode] = 1;
		}

		public void ClearPendingFire(NxWeapon InWeapon, int InFiringMode)
		{
			if (InFiringMode >= 0 && PendingFire != null && InFiringMode < PendingFire.Length)
				PendingFire[InFiringMode] = 0;
		}

		public void ClearAllPendingFire(NxWeapon InWeapon)
		{
			if (PendingFire == null)
				return;
			for (int i = 0; i < PendingFire.Length; i++)
				PendingFire[i] = 0;
		}

		void EnsurePendingFireSlot(int InFiringMode)
		{
			if (InFiringMode < 0)
				return;
			if (PendingFire == null)
				PendingFire = new int[InFiringMode + 1];
			else if (PendingFire.Length <= InFiringMode)
				Array.Resize(ref PendingFire, InFiringMode + 1);
		}

		// --- the owner's life ---
		/// <summary>The match has started: every item is told.</summary>
		public virtual void MatchStarting()
		{
			foreach (IInventory item in m_items.ToArray())
				if (item != null)
					item.MatchStarting();
		}

		/// <summary>The owner has died: every item is taken out and destroyed.</summary>
		public virtual void OwnerDied()
		{
			DiscardInventory();
		}

		/// <summary>Takes every item out and destroys it.</summary>
		public virtual void DiscardInventory()
		{
			IInventory[] items = m_items.ToArray();
			for (int i = items.Length - 1; i >= 0; i--)
			{
				IInventory item = items[i];
				if (item == null)
					continue;
				RemoveFromInventory(item);
				item.InvManager = null;
				item.NxDestroy();
			}
			m_items.Clear();
			ClearAllPendingFire(null);
		}

		/// <summary>Nothing is pending to fire any more (the holder's weapon is gone); the items stay.</summary>
		public virtual void Reset()
		{
			ClearAllPendingFire(null);
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
				DiscardInventory();
			base.Dispose(disposing);
		}
	}
}
