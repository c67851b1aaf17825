/*
 * Writes a fixed EPhysics value to an actor's PhysicsState on entering the state and, with
 * everyFrame, on each update.
 */
using UnityEngine;

using HutongGames.PlayMaker;
using Telnolor.Core;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Actor")]
	public class playMaker_SetPhysicsState : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject targetActor;
		
		/// <summary>
		/// The value written to the actor; it is set in the inspector, not read from a variable.
		/// </summary>
		public EPhysics storePhysics;

		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;

		public override void Reset()
		{
			targetActor = null;
			storePhysics = EPhysics.PHYS_None;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			// Nothing is written outside play mode, during level loading or when targetActor holds
			// no NxActor.
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					ownerActor.PhysicsState = storePhysics;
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
					// Re-applying each frame reasserts the state if other code changes it between
					// updates.
					ownerActor.PhysicsState = storePhysics;
				}
			}
		}
	}
}
