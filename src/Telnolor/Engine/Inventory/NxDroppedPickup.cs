using System;
using Telnolor.Core;
using Telnolor.Engine.Effects;
using Telnolor.Helper;
using UnityEngine;

namespace Telnolor.Engine.Inventory
{
	/// <summary>
	/// An inventory item thrown into the world: the pickup holds the item (thisInventory, of class
	/// InventoryClass) and shows it with a mesh and particles. Destroying the pickup while it still
	/// holds its item destroys the item too.
	/// </summary>
	public class NxDroppedPickup : NxActor
	{
		/// <summary>The item the pickup holds (null once it has been given away).</summary>
		public IInventory thisInventory;
		/// <summary>The class of that item.</summary>
		public Type InventoryClass;

		/// <summary>The object that shows the pickup (a copy of the mesh given, a child of the pickup).</summary>
		public GameObject PickupMesh { get; protected set; }
		/// <summary>The effect shown on the pickup.</summary>
		public NxEmitterBase PickupParticles { get; protected set; }

		/// <summary>A pickup at location holding inv, tossed with velocity; null when none could be made.</summary>
		public static NxDroppedPickup Spawn(IInventory inv, Vector3 location, Vector3 velocity)
		{
			NxDroppedPickup pickup = NxHelper.SpawnLocal<NxDroppedPickup>(location, Quaternion.identity, null);
			if (pickup == null)
				return null;
			pickup.thisInventory = inv;
			pickup.InventoryClass = inv != null ? inv.cachedType : null;
			pickup.Velocity = velocity;
			pickup.Instigator = inv != null ? inv.Instigator : null;
			return pickup;
		}

		/// <summary>Shows the pickup with a copy of NewPickupMesh (none: the previous one goes).</summary>
		public virtual void SetPickupMesh(GameObject NewPickupMesh)
		{
			if (PickupMesh != null)
				Destroy(PickupMesh);
			PickupMesh = null;
			if (NewPickupMesh == null)
				return;
			PickupMesh = (GameObject)Instantiate(NewPickupMesh);
			PickupMesh.transform.parent = transform;
			PickupMesh.transform.localPosition = Vector3.zero;
			PickupMesh.SetActive(true);
		}

		/// <summary>Shows NewPickupParticles on the pickup, attached to it and playing.</summary>
		public virtual void SetPickupParticles(NxEmitterBase NewPickupParticles)
		{
			if (PickupParticles != null && PickupParticles != NewPickupParticles)
				ReleaseParticles();
			PickupParticles = NewPickupParticles;
			if (PickupParticles == null)
				return;
			PickupParticles.SetOwner(this);
			PickupParticles.transform.position = Location;
			PickupParticles.Attach(transform);
			PickupParticles.ActivateSystem();
		}

		void ReleaseParticles()
		{
			if (PickupParticles == null)
				return;
			if (Pool.NxEmitterPool.instance != null)
				Pool.NxEmitterPool.instance.ReleaseEmitter(PickupParticles);
			PickupParticles = null;
		}

		/// <summary>Hands the held item to the pawn's inventory and goes; nothing happens when the pawn's inventory refuses it.</summary>
		public virtual void GiveTo(NxGamePawn P)
		{
			if (P == null || P.InvManager == null || thisInventory == null)
				return;
			if (!P.InvManager.HandlePickupQuery(thisInventory, this))
				return;
			IInventory inv = thisInventory;
			thisInventory = null;
			if (!P.InvManager.AddInventory(inv))
				inv.NxDestroy();
			NxDestroy();
		}

		public override void OnPreDestroy()
		{
			ReleaseParticles();
			if (thisInventory != null)
			{
				IInventory inv = thisInventory;
				thisInventory = null;
				if (inv.InvManager == null)
					inv.NxDestroy();
			}
			base.OnPreDestroy();
		}
	}
}
