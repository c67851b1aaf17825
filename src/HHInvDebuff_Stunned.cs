/*
 * A debuff that keeps its pawn stunned for its duration, in one of three ways. With bFreeze set
 * and a usable custom animation, it stuns the pawn and plays that animation. Without bFreeze it
 * uses the plain Stun, or, when the custom animation exists, plays it and extends the
 * SM_PlayCustomAnim freeze time by remainedTime. OnUpdate re-applies the stun whenever the pawn
 * has left the matching special move.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHInvDebuff_Stunned : HHInv_DebuffBase
	{
		public HHInvDebuff_Stunned() : base()
		{
		}

		public override void AdjustTimedPower(Telnolor.Engine.NxGamePawn Pawn, bool bRemove)
		{
			base.AdjustTimedPower(Pawn, bRemove);
			HHGamePawn hgp = Pawn as HHGamePawn;
			if (bFreeze)
			{
				// In freeze mode nothing happens unless the pawn actually has an animation named
				// CustomAnimName.
				if(!string.IsNullOrEmpty(CustomAnimName) &&
					hgp != null && hgp.GetAnimation(CustomAnimName) != null)
				{
					if (bRemove)
					{
						hgp.RecoveryFromStun();
					}
					else
					{
						hgp.DoStun();
						hgp.PlayCustomAnimation(CustomAnimName, true, 0, CustomAnimLoopCount);
					}
				}
			}
			else if (hgp != null)
			{
				if (string.IsNullOrEmpty(CustomAnimName) || hgp.GetAnimation(CustomAnimName) == null)
				{
					if (bRemove)
					{
						// These guards stop removal from recovering a pawn that is not stunned,
						// and stop apply from stunning a pawn that cannot be stunned.
						if (hgp.IsStunned())
						{
							hgp.RecoveryFromStun();
						}
					}
					else
					{
						if (hgp.CanStunned())
						{
							hgp.Stun();
						}
					}
				}
				else if (bRemove)
				{
					var cStunnedAnim = hgp.SM_PlayCustomAnim;

					if (cStunnedAnim != null)
					{
						// Subtracts the remainedTime that apply added and turns off the freeze at
						// the end of the animation.
						cStunnedAnim.GetFreezeTime -= remainedTime;
						cStunnedAnim.bOnAnimEndFreeze = false;
					}
					hgp.RecoveryFromStun();
				}
				else
				{
					var cStunnedAnim = hgp.SM_PlayCustomAnim;
					if (cStunnedAnim != null)
					{
						cStunnedAnim.GetFreezeTime += remainedTime;
						cStunnedAnim.bOnAnimEndFreeze = bOnAnimEndFreeze;
					}
					hgp.DoStun();
					hgp.PlayCustomAnimation(CustomAnimName, true, 0, CustomAnimLoopCount);
				}
			}
		}

		public override void OnUpdate(float deltaTime)
		{
			if (myGamePawn != null &&
				TimeRemaining > 0.0f &&
				!bFreeze)
			{
				if (string.IsNullOrEmpty(CustomAnimName) || myGamePawn.GetAnimation(CustomAnimName) == null)
				{
					// Stuns again in any frame where the pawn is not in SM_Stunned, so an
					// interruption while time remains is undone on the next update.
					if (!myGamePawn.IsDoingSpecialMove(HHGamePawn.ESpecialMove.SM_Stunned))
					{
						myGamePawn.Stun();
					}
				}
				else if (!myGamePawn.IsDoingSpecialMove(HHGamePawn.ESpecialMove.SM_PlayCustomAnimation))
				{
					// Each restart of the animation adds remainedTime to the freeze time again.
					myGamePawn.PlayCustomAnimation(CustomAnimName, true, 0, CustomAnimLoopCount);
					var cStunnedAnim = myGamePawn.SM_PlayCustomAnim;

					if (cStunnedAnim != null)
					{
						cStunnedAnim.GetFreezeTime += remainedTime;
						cStunnedAnim.bOnAnimEndFreeze = bOnAnimEndFreeze;
					}
				}
			}
			base.OnUpdate(deltaTime);
		}

		/// <summary> 현재 상태에서 픽업할 수 있는지 여부를 판단한다 </summary>
		public override bool DenyPickupQuery(Telnolor.Engine.Inventory.IInventory InventoryItem, Telnolor.Core.NxActor Pickup)
		{
			// Returns true when the offered item's type equals cachedType, or when the pawn can
			// currently be stunned. Otherwise, including when myGamePawn is null, it returns
			// false.
			if( this.cachedType == InventoryItem.GetType())
			{
				return true;
			}
			if (myGamePawn != null && myGamePawn.CanStunned())
			{
				return true;
			}
			return false;
		}
	}

}
