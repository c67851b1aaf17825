/*
 * Plays an effect at a given position and rotation from a game object. If the object carries an
 * NxEmitterBase, that emitter is detached from its parent, moved and activated in place.
 * Otherwise, if the object has a particleSystem, a clone is instantiated at the hit pose and
 * played.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Telnolor.Engine.Effects;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{

	[ActionCategory("HiddenHeart..Effects")]
	public class playMaker_PlayParticleSystem : FsmStateAction
	{
		[RequiredField]
		public FsmGameObject EmitterPrefab;
		[RequiredField]
		public FsmVector3 HitLocation;
		[RequiredField]
		public FsmQuaternion HitRotation;
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;
		
		public override void Reset()
		{
			EmitterPrefab = null;
			HitLocation = Vector3.zero;
			HitRotation = Quaternion.identity;
			sendEvent = null;						
		}
		public override void  OnEnter()
		{
			Finish();

			if( null != EmitterPrefab.Value )
			{
				NxEmitterBase emitter = EmitterPrefab.Value.GetComponent<NxEmitterBase>();
				
				if(emitter != null)
				{
					// The emitter itself is moved rather than copied, so an emitter on a scene
					// object leaves its hierarchy here.
					emitter.transform.parent = null;
					emitter.transform.position = HitLocation.Value;
					emitter.transform.rotation = HitRotation.Value;
					emitter.ActivateSystem();
				}
				else if(EmitterPrefab.Value.particleSystem!= null)
				{
					// Instantiate receives the position and rotation directly, so the clone starts
					// at the hit pose.
					GameObject go = UnityEngine.Object.Instantiate(EmitterPrefab.Value, HitLocation.Value,HitRotation.Value) as GameObject;
					if(go != null)
					{
						go.particleSystem.Play();
					}
				}
			}
			// sendEvent fires whether or not anything played.
			Fsm.Event(sendEvent);			
		}
	}
}
