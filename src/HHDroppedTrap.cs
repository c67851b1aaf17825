/*
 * A dropped trap box that does not fly to a player. It replays its drop animation, spawns each
 * pawn listed in TrappedPawnGUID at its own location one per frame, and then flags itself for
 * deletion. The idle stage skips the base wait for a local pawn, and GiveTo does nothing.
 */
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;
using Telnolor.Pool;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	//<param name="HHDroppedTrap">Dropped Trap Object</param>
	public class HHDroppedTrap : HHDroppedPickup
	{
		public override System.Type StateMachineBehaviourExClass
		{
			get
			{
				return null;
			}
		}

		public List<long> TrappedPawnGUID { get; set; }

		public override void GiveTo(NxGamePawn P)
		{
		}

		protected override IEnumerator Pickup()
		{
			float duration = 0.25f;

			if (DroppedTreasureBox != null)
			{
				DroppedTreasureBox.PlayIdleAnimation();
			}

			yield return new UnityEngine.WaitForSeconds(duration);

			NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(FadeOut());
		}

		protected override IEnumerator FadeOut()
		{
			yield return null;

			if(DroppedTreasureBox != null)
			{
				DroppedTreasureBox.PlayDropAnimation(null);
			}

			HHLevelManager LevelManager = NxSingleton<HHLevelManager>.instance;

			if (TrappedPawnGUID != null)
			{
				int i = 0;
				// Count is read once, so entries added during the loop are not spawned; a null
				// list spawns nothing.
				int n = TrappedPawnGUID.Count;
				while(i < n)
				{
					var Pawn = LevelManager.SpawnPawn(TrappedPawnGUID[i], this.Location );

					// The activation effect is fetched only when the spawn returned a pawn,
					// because that pawn becomes its owner.
					var P_UI_ActivateTrapBox = Pawn != null ? NxSingleton<NxEmitterPool>.instance.GetEmitter("UI.InGame.P_UI_ActivateTrapBox") : null;
					if (P_UI_ActivateTrapBox != null)
					{
						P_UI_ActivateTrapBox.transform.position = this.Location;
						P_UI_ActivateTrapBox.startSizeMultiplier = 1.0f;
						P_UI_ActivateTrapBox.SetOwner(Pawn);
						P_UI_ActivateTrapBox.ActivateSystem();
					}

					yield return null;

					++i;
				}
			}

			this.bDeleteMe = true;
		}
	}
}
