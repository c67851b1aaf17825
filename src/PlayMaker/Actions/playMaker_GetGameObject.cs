/*
 * Stores the GameObject that an NxActor component is attached to into a GameObject variable, on
 * entering the state and, with everyFrame, on each update.
 */
using UnityEngine;

using HutongGames.PlayMaker;
using Telnolor.Core;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Actor")]
	public class playMaker_GetGameObject : FsmStateAction 
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject targetActor;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmGameObject storeGameObject;

		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;

		public override void Reset()
		{
			targetActor = null;
			storeGameObject = null;
			everyFrame = false;
		}
		
		public override void OnEnter()
		{
			// Only in play mode and outside level loading; if targetActor holds no NxActor the
			// variable keeps its last value.
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeGameObject.Value = ownerActor.gameObject;
				}
			}
			
			if (!everyFrame) {
				Finish ();
			}
		}
		
		public override void OnUpdate()
		{
			// Re-reads targetActor each frame, so a change to that variable takes effect on the
			// next update.
			if ( Application.isPlaying && !Application.isLoadingLevel )
			{
				NxActor ownerActor = targetActor.Value as NxActor;
				if ( ownerActor != null )
				{
					storeGameObject.Value = ownerActor.gameObject;
				}
			}
		}
	}
}
