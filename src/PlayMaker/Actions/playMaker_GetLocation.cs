/*
 * Copies an actor's Location into a Vector3 variable on entering the state and, with everyFrame,
 * again on each update until the state exits.
 */
using UnityEngine;

using HutongGames.PlayMaker;
using Telnolor.Core;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Actor")]
	public class playMaker_GetLocation : FsmStateAction 
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject targetActor;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmVector3 storeLocation;

		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;

		public override void Reset()
		{
			targetActor = null;
			storeLocation = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			// Skipped outside play mode or while a level loads; a targetActor holding anything but
			// an NxActor also leaves storeLocation unchanged.
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeLocation.Value = ownerActor.Location;
				}
			}
			
			// Finishing here means OnUpdate is never called, so the location is a one-time
			// snapshot.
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
					storeLocation.Value = ownerActor.Location;
				}
			}
		}
	}
}
