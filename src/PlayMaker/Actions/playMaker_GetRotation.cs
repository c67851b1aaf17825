/*
 * Copies an actor's Rotation quaternion into a variable on entering the state and, with
 * everyFrame, on every update.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Actor")]
	public class playMaker_GetRotation : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject targetActor;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmQuaternion storeRotation;

		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;

		public override void Reset()
		{
			targetActor = null;
			storeRotation = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			// Runs only in play mode and not while a level loads; a targetActor that is not an
			// NxActor leaves storeRotation untouched.
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeRotation.Value = ownerActor.Rotation;
				}
			}
			
			// Without everyFrame the action ends here and OnUpdate is not called.
			if (!everyFrame) {
				Finish ();
			}
		}

		public override void OnUpdate()
		{
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				// The actor is looked up again each frame, so a changed targetActor is picked up.
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeRotation.Value = ownerActor.Rotation;
				}
			}
		}
	}
}
