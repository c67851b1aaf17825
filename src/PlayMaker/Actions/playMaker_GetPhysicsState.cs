/*
 * Reads an actor's EPhysics state into an integer variable, once on entry or every frame with
 * everyFrame.
 */
using UnityEngine;

using HutongGames.PlayMaker;
using Telnolor.Core;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Actor")]
	public class playMaker_GetPhysicsState : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject targetActor;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmInt storePhysics;

		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;

		/// <summary>
		/// Views storePhysics as EPhysics: the setter casts to int and creates a new FsmInt when
		/// none is assigned.
		/// </summary>
		public EPhysics storeEPhysics
		{
			get { return (EPhysics)storePhysics.Value; }
			set
			{
				if ( storePhysics != null )
					storePhysics.Value = (int)value;
				else
					storePhysics = (FsmInt)(int)value;
			}
		}
		
		public override void Reset()
		{
			targetActor = null;
			// Goes through the property, so the variable is set to PHYS_None's integer, or created
			// with it if storePhysics is null.
			storeEPhysics = EPhysics.PHYS_None;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			// Outside play mode, during level loading or without an NxActor, the stored integer is
			// left as it was.
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeEPhysics = ownerActor.PhysicsState;
				}
			}
			
			if (!everyFrame) {
				Finish ();
			}
		}

		public override void OnUpdate()
		{
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeEPhysics = ownerActor.PhysicsState;
				}
			}
		}
	}
}
