/*
 * Drives a dropped treasure pickup through a chain of coroutines queued on the
 * HHPlayTakeHitEffectHelper singleton: drop, idle, fly to the nearest eligible pawn, then announce
 * and destroy. The visible mesh is a separate HHDroppedTreasureBoxHelper handed in through
 * SetPickupMesh. The drop stage waits until that helper arrives, and each movement copies this
 * object's position onto it. Each stage queues the next one only when it finishes. On destruction
 * the helper is unsubscribed and returned to HHLevelManager.
 */
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.HUD;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Pool;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	//<param name="HHDroppedPickup">Dropped Pickup Object</param>
	public class HHDroppedPickup : Telnolor.Engine.Inventory.NxDroppedPickup
	{
		public override object InitialState
		{
			get
			{
				return null;
			}
		}

		public override Type StateMachineBehaviourExClass
		{
			get
			{
				return null;
			}
		}

		public HHDroppedTreasureBoxHelper DroppedTreasureBox { get; private set; }
		protected override void OnAwake()
		{
			base.OnAwake();

			gameObject.hideFlags = HideFlags.HideInHierarchy;
		}

		protected override void OnStart()
		{
			base.OnStart();

			// DropFrom can start before SetPickupMesh has been called, which is why it polls.
			NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(DropFrom());
		}

		public override void OnDestroy()
		{
			// The handler is removed before the helper is released, so later animator events from
			// that helper no longer reach this object. The level-manager check covers teardown
			// after that singleton is gone.
			if (DroppedTreasureBox != null)
			{
				DroppedTreasureBox.OnAnimatorMoveEvent -= OnPickupMeshMove;

				if (NxSingleton<HHLevelManager>.instance != null)
				{
					NxSingleton<HHLevelManager>.instance.ReleaseDroppedTreasureBox(DroppedTreasureBox);
				}
				DroppedTreasureBox = null;
			}

			base.OnDestroy();
		}

		/// <summary>
		/// Expects a non-null helper. The helper is snapped to this object at once, so the drop
		/// animation starts where the pickup was spawned.
		/// </summary>
		public void SetPickupMesh(HHDroppedTreasureBoxHelper NewPickupMesh)
		{
			DroppedTreasureBox = NewPickupMesh;

			DroppedTreasureBox.OnAnimatorMoveEvent += OnPickupMeshMove;
			DroppedTreasureBox.transform.position = transform.position;
		}
		/// <summary>
		/// Called by the helper's OnAnimatorMoveEvent with an x offset. This object moves by it,
		/// and the helper is then placed back onto this object, so this transform stays the one
		/// position both share.
		/// </summary>
		private void OnPickupMeshMove(float deltaPosition)
		{
			Vector3 pos = transform.position;

			pos.x += deltaPosition;
			transform.position = pos;

			DroppedTreasureBox.transform.position = transform.position;
		}

		/// <summary>
		/// Only the HHDroppedTreasureBoxHelper overload is accepted; GameObject meshes and particle
		/// emitters are rejected.
		/// </summary>
		public override void SetPickupMesh(GameObject NewPickupMesh)
		{
			throw new System.NotSupportedException();
		}

		public override void SetPickupParticles(Telnolor.Engine.Effects.NxEmitterBase NewPickupParticles)
		{
			throw new System.NotSupportedException();
		}

		public void AnnouncePickup(HHPlayerController Other)
		{
			// Only treasure-box inventory is announced, but the object is destroyed either way.
			if ((this.thisInventory as HHTreasureBoxInventory) != null)
			{
				Other.AnnouncePickup(thisInventory as HHTreasureBoxInventory);
			}

			NxDestroy();
		}

		protected virtual IEnumerator DropFrom()
		{
			while (DroppedTreasureBox == null)
			{
				yield return null;
			}

			DroppedTreasureBox.PlayDropAnimation(DropFrom_Dropped);
		}

		protected void DropFrom_Dropped()
		{
			NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(Pickup());
		}


		protected virtual IEnumerator Pickup()
		{
			float duration = 0.25f;

			if (DroppedTreasureBox != null)
			{
				DroppedTreasureBox.PlayIdleAnimation();
			}

			yield return new WaitForSeconds(duration);

			// After the 0.25 s idle, this re-checks every 0.5 s until the local player has a pawn.
			while (HHNetworkPlayer.LocalPC.Pawn == null)
			{
				duration = 0.5f;
				yield return new WaitForSeconds(duration);
			}

			NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(FadeOut());
		}

		protected virtual IEnumerator FadeOut()
		{
			if (DroppedTreasureBox != null)
			{
				DroppedTreasureBox.PlayFadeOutAnimation();
			}

			var origin = transform.position;

			Vector3 target = origin;
			// Squared 2D distances are compared, so 100000 limits the search to about 316 units.
			// If no valid pawn is closer, target stays at origin and the box does not move.
			float ClosetDist = 100000.0f;

			var Pawn = NxGamePawn.AllPawns;
			while (Pawn != null)
			{
				// Invalid
				if (Pawn.bDeleteMe || Pawn.Health <= 0 || Pawn.GetTeamNum() != 0)
				{
					Pawn = Pawn.NextPawn;
					continue;
				}

				float dist = Helper.MathHelperInternal.SizeSquared2D(origin - Pawn.Location);

				if (dist < ClosetDist)
				{
					ClosetDist = dist;
					// Aims at half the collision height, e.g. height 80 gives a point 40 units
					// above the pawn.
					target = Pawn.Location + (Vector3.up * Pawn.GetCollisionHeight() * 0.5f);
				}

				Pawn = Pawn.NextPawn;
			}

			float duration = 0.0f;

			while (duration < 1.0f)
			{
				// t grows by 4.5 per second, so the flight takes about 0.22 s, roughly 14 frames
				// at 60 fps. Lerp clamps the last overshoot to the target.
				duration += Time.deltaTime * 4.5f;

				transform.position = Vector3.Lerp(origin, target, duration);
				DroppedTreasureBox.transform.position = transform.position;

				yield return null;
			}

			if (HHNetworkPlayer.LocalPC != null)
			{
				AnnouncePickup(HHNetworkPlayer.LocalPC);
			}
		}
	}
}
