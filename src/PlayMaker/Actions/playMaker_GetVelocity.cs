/*
 * Copies an actor's Velocity into a Vector3 variable on entering the state and, with everyFrame,
 * again on each update.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Actor")]
	public class playMaker_GetVelocity : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject targetActor;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmVector3 storeVelocity;

		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;

		public override void Reset()
		{
			targetActor = null;
			storeVelocity = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			// Skipped outside play mode or during level loading; storeVelocity also keeps its old
			// value when targetActor holds no NxActor.
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if( ownerActor != null )
				{
					storeVelocity.Value = ownerActor.Velocity;
				}
			}
			
			// Without everyFrame the action finishes and OnUpdate is never called, giving a
			// one-time reading.
			if (!everyFrame) {
				Finish ();
			}
		}

		public override void OnUpdate()
		{
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if( ownerActor != null )
				{
					storeVelocity.Value = ownerActor.Velocity;
				}
			}
		}
	}
}
