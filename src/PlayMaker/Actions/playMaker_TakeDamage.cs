/*
 * Applies damage once to an actor when the state is entered, built from designer-set amount, type,
 * hit point, momentum and an optional instigating controller, then fires finishedEvent.
 */
using UnityEngine;
using Telnolor.Engine.Game;
using Telnolor.Engine.Controller;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[HutongGames.PlayMaker.ActionCategory("HiddenHeart.Actor")]
	public class playMaker_TakeDamage : HutongGames.PlayMaker.FsmStateAction 
	{
		[HutongGames.PlayMaker.UIHintAttribute(HutongGames.PlayMaker.UIHint.FsmObject)]
		public HutongGames.PlayMaker.FsmObject InstigatedBy;

		[HutongGames.PlayMaker.RequiredFieldAttribute]
		[HutongGames.PlayMaker.UIHintAttribute(HutongGames.PlayMaker.UIHint.FsmObject)]
		public HutongGames.PlayMaker.FsmObject targetActor;
		
		[HutongGames.PlayMaker.RequiredFieldAttribute]
		[HutongGames.PlayMaker.UIHintAttribute(HutongGames.PlayMaker.UIHint.FsmString)]
		public HutongGames.PlayMaker.FsmString DamageType;
		
		[HutongGames.PlayMaker.UIHintAttribute(HutongGames.PlayMaker.UIHint.FsmInt)]
		public HutongGames.PlayMaker.FsmInt DamageAmount;
		
		[HutongGames.PlayMaker.UIHintAttribute(HutongGames.PlayMaker.UIHint.FsmVector3)]
		public HutongGames.PlayMaker.FsmVector3 HitLocation;
		
		[HutongGames.PlayMaker.UIHintAttribute(HutongGames.PlayMaker.UIHint.FsmVector3)]
		public HutongGames.PlayMaker.FsmVector3 Momentum;
		
		[HutongGames.PlayMaker.UIHintAttribute(HutongGames.PlayMaker.UIHint.FsmEvent)]
		public HutongGames.PlayMaker.FsmEvent finishedEvent;

		public override void Reset()
		{
			InstigatedBy = null;
			targetActor = null;
			DamageType = string.Empty;
			DamageAmount = 0;
			HitLocation = Vector3.zero;
			// Momentum defaults to straight up.
			Momentum = Vector3.up;
			finishedEvent = null;
		}

		public override void OnEnter()
		{	
			// The instigator, stored as Injured, may be null or not an NxController; then no
			// controller or pawn is passed.
			NxController Injured = InstigatedBy.Value as NxController;
			NxActor targetActor = this.targetActor.Value as NxActor;
			
			// A missing target or an amount of zero or less skips the damage, but finishedEvent
			// still fires.
			if ( targetActor != null && DamageAmount.Value > 0 )
			{
				if ( string.IsNullOrEmpty( DamageType.Value ) ) 
				{
					// Replaces the FsmString with a new one holding "NxDamageType", so later
					// entries keep this fallback.
					DamageType = typeof( NxDamageType ).Name;
				}
				
				NxActor.NxHitInfo hitInfo = new NxActor.NxHitInfo();
				hitInfo.collider = null;
				// The hit normal is filled from Momentum rather than a surface normal, and no
				// collider is given.
				hitInfo.normal = Momentum.Value;
				hitInfo.point = HitLocation.Value;
				hitInfo.OptionObject = null;
				
				// Passes Injured's Pawn, or null when Injured is null.
				targetActor.TakeDamage( DamageAmount.Value, Injured, HitLocation.Value, Momentum.Value, DamageType.Value, Injured ? Injured.Pawn : null, ref hitInfo);
			}
			
			Fsm.Event( finishedEvent );
			Finish();
		}
	}
}
