/*
 * Copies an actor's Scale3D into a Vector3 variable on entering the state and, with everyFrame, on
 * each update.
 */
using UnityEngine;

using HutongGames.PlayMaker;
using Telnolor.Core; 
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Actor")]
	public class playMaker_GetScale : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject targetActor;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmVector3 storeScale3D;

		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;

		public override void Reset()
		{
			targetActor = null;
			storeScale3D = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeScale3D.Value = ownerActor.Scale3D;
					
					// everyFrame keeps the action running only when the first read succeeded.
					// Example: everyFrame is true but targetActor holds no NxActor on entry, so
					// Finish runs and OnUpdate never polls.
					if ( everyFrame )
						return;
				}
			}
			
			// Reached when not playing, while loading a level, with no actor, or without
			// everyFrame.
			Finish ();
		}

		public override void OnUpdate()
		{
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeScale3D.Value = ownerActor.Scale3D;
				}
			}
		}
	}
}
