/*
 * Writes a speed rate onto the HHSkeletonAnimation of a GameObject or its children, once or every
 * frame. OnEnter and OnUpdate share DoPlaybackSpeed, which looks the component up again on each
 * call, so a changed owner or variable is picked up on the next frame.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Spine Animation")]
	[Tooltip("Sets the playback speed of the Spine Animation. 1 is normal playback speed")]
	public class SetSpineAnimationSpeed : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(HHSkeletonAnimation))]
		[Tooltip("Game Object to play the animation on.")]
		public FsmOwnerDefault gameObject;
		
		[HasFloatSlider(0, 5)]
		[Tooltip("Running speed/animation play rate modifier.")]
		public FsmFloat SpeedModifier;

		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;

		
		HHSkeletonAnimation skeletonAnimation;

		public override void Reset()
		{
			gameObject = null;
			SpeedModifier = 1f;
			everyFrame = false;
		}
		
		public override void OnEnter()
		{
			DoPlaybackSpeed();
		}

		void DoPlaybackSpeed()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go == null ) {
				Finish();
				return;
			}
			
			skeletonAnimation    = go.GetComponent<HHSkeletonAnimation>();
			if (skeletonAnimation == null) {
				skeletonAnimation    = go.GetComponentInChildren<HHSkeletonAnimation>();
				if (skeletonAnimation == null) {
					LogWarning("Missing animation component!");
					Finish();
					return;
				}
			}
			
			// The running animation is not restarted; only the component's current rate changes.
			// With everyFrame on, a SpeedModifier variable driven elsewhere is copied every frame.
			skeletonAnimation.currentAnimSpeedRate = SpeedModifier.Value;
			
			if (!everyFrame)
				Finish();
		}
		
		public override void OnUpdate()
		{
			DoPlaybackSpeed();
		}

		public override void OnExit()
		{

		}
	}
}
