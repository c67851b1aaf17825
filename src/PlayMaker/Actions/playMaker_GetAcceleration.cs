/*
 * Copies an actor's acceleration into a Vector3 variable once on entering the state or, with
 * everyFrame, again on each update.
 */
using UnityEngine;

using HutongGames.PlayMaker;
using Telnolor.Core;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Actor")]
	public class playMaker_GetAcceleration : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject targetActor;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmVector3 storeAcceleration;

		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;

		public override void Reset()
		{
			targetActor = null;
			storeAcceleration = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			// Reads only in play mode and outside level loading; otherwise, or when targetActor
			// does not hold an NxActor, the stored vector keeps its previous value.
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeAcceleration.Value = ownerActor.Acceleration;
				}
			}
			
			// Without everyFrame the action finishes at once, so OnUpdate never runs.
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
					storeAcceleration.Value = ownerActor.Acceleration;
				}
			}
		}
	}
}
