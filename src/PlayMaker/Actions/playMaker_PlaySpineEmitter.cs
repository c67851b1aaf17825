/*
 * Takes a Spine effect emitter from the pool by package name, places it at the hit location and
 * rotation, and activates it. finishedEvent is sent whether or not an emitter was found.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Telnolor.Core;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.Pool;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Spine Effects")]
	public class playMaker_PlaySpineEmitter : FsmStateAction
	{
		public FsmString EffectPackagename;
		
		public FsmString EffectAnimName;
		
		public FsmVector3 HitLocation;
		
		public FsmQuaternion HitRotation;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent finishedEvent;
		
		public playMaker_PlaySpineEmitter()
		{
			
		}
		
		public override void Reset()
		{
			EffectPackagename = string.Empty;
			EffectAnimName = "Effect";
			HitLocation = Vector3.zero;
			HitRotation = Quaternion.identity;
			finishedEvent = null;
		}

		public override void OnEnter()
		{
			Finish();
			
			if(!string.IsNullOrEmpty(EffectPackagename.Value)) {
				// The cast yields null if the pooled emitter is not an HHSpineEmitter, which skips
				// playback just like a missing one.
				var emitter = NxSingleton<NxEmitterPool>.instance.GetEmitter(EffectPackagename.Value) as HHSpineEmitter;
				if(emitter != null ) {
					// remove emitter from parent transform
					emitter.transform.parent = null;
				
					emitter.AnimName	= EffectAnimName.Value;
					
					emitter.transform.position = HitLocation.Value;
					emitter.transform.rotation = HitRotation.Value;
					// With no parent, localScale is the world scale, so the effect plays at unit
					// size regardless of where the pool kept it.
					emitter.transform.localScale = Vector3.one;
					emitter.ActivateSystem();
				}
			}
			Fsm.Event( finishedEvent );
		}
	}
}
