/*
 * Fetches an emitter by package name from the emitter pool singleton and detaches it from any
 * parent. It places the emitter at the given position and rotation, activates it, and then sends
 * an event.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Telnolor.Engine.Effects;
using Telnolor.Core;
using Telnolor.Pool;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Effects")]
	public class playMaker_PlayParticleSystemUseAssetBundle : FsmStateAction
	{
		[RequiredField]
		public FsmString EffectPackagename;
		[RequiredField]
		public FsmVector3 HitLocation;
		[RequiredField]
		public FsmQuaternion HitRotation;
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;
		
		public override void Reset()
		{
			EffectPackagename = string.Empty;
			HitLocation = Vector3.zero;
			HitRotation = Quaternion.identity;
			sendEvent = null;						
		}
		public override void  OnEnter()
		{
			Finish();

			// A null or empty name skips the pool lookup, and a null emitter from the pool is
			// skipped as well. sendEvent fires in every case.
			if( !string.IsNullOrEmpty(EffectPackagename.Value) )
			{
				NxEmitterBase emitter = NxSingleton<NxEmitterPool>.instance.GetEmitter(EffectPackagename.Value);
				
				if(emitter != null)
				{
					// Clearing the parent makes the position and rotation below world-space
					// values.
					emitter.transform.parent = null;
					emitter.transform.position = HitLocation.Value;
					emitter.transform.rotation = HitRotation.Value;
					emitter.ActivateSystem();
				}
			}
			Fsm.Event(sendEvent);			
		}
	}
}
