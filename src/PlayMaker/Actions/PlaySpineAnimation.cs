/*
 * Plays a named Spine animation on an HHSkeletonAnimation found on the target GameObject or,
 * failing that, its children. OnEnter checks the target, the animation and the component's current
 * animation name, then starts playback stretched to a set duration or scaled by a speed modifier.
 * After a successful start the action stays active and listens to the component's
 * OnSystemFinished. That callback sends the loop or finish event, and OnExit drops the
 * subscription if the state is left first.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using Spine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.Music;
using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Spine Animation")]
	[Tooltip("Plays an Spine Animation on a Game Object.")]
	public class PlaySpineAnimation : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(HHSkeletonAnimation))]
		[Tooltip("Game Object to play the animation on.")]
		public FsmOwnerDefault gameObject;

		[UIHint(UIHint.Animation)]
		[Tooltip("The name of the animation to play.")]
		public FsmString animName;

		[Tooltip("Event to send when the animation is finished playing. NOTE: Not sent with Loop or PingPong wrap modes!")]
		public FsmEvent finishEvent;

		[Tooltip("Event to send when the animation loops. If you want to send this event to another FSM use Set Event Target. NOTE: This event is only sent with Loop and PingPong wrap modes.")]
		public FsmEvent loopEvent;

		[Tooltip("if True, plays loop")]
		public FsmBool playLoop = false;
		
		/// <summary>
		/// When above zero this value wins and PlayAnimationByDuration is used; zero or less falls
		/// back to SpeedModifier.
		/// </summary>
		[Tooltip("AnimationDuration value is greater than 0, the numerical value, the animation plays while the playback. That is, the speed of the animation is changed. If these values \u200B\u200Bare valid, SpeedModifier value is ignored.")]
		public FsmFloat AnimationDuration;
		
		[Tooltip("Running speed/animation play rate modifier. If AnimationDuration values \u200B\u200Bare valid, SpeedModifier value is ignored.")]
		[HasFloatSlider(0, 5)]
		public FsmFloat SpeedModifier;
		
		/// <summary>
		/// Set by DoPlayAnimation and kept so OnExit can unsubscribe from the same component it
		/// subscribed to.
		/// </summary>
		HHSkeletonAnimation skeletonAnimation;

		public override void Reset()
		{
			gameObject = null;
			animName = null;
			finishEvent = null;
			loopEvent = null;
			playLoop = false;
			AnimationDuration = 0;
			SpeedModifier = 1f;
		}
		
		public override void OnEnter()
		{
			DoPlayAnimation();
		}

		void DoPlayAnimation()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go == null || string.IsNullOrEmpty(animName.Value)) {
				Finish();
				return;
			}
			
			if(string.IsNullOrEmpty(animName.Value)) {
				LogWarning("Missing animName!");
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
			
			var animation = skeletonAnimation.GetAnimation(animName.Value);
			if(animation == null) {
				LogWarning("Missing animation: " + animName.Value);
				Finish();
				return;
			}

			// Playback is refused while the component has no current animation name, even when the
			// requested animation exists.
			if(string.IsNullOrEmpty(skeletonAnimation.currentAnimName)) {
				LogWarning ("Missing default animation. please, setup default animation name. ");
				Finish();
				return;
			}
			
			if(AnimationDuration.Value > 0) {
				skeletonAnimation.PlayAnimationByDuration(AnimationDuration.Value, 0, animName.Value, playLoop.Value, true);
			} else {
				skeletonAnimation.PlayAnimation(SpeedModifier.Value, 0, animName.Value, playLoop.Value, true);
			}
			
			// Subscribed only on the success path, so every early return leaves no handler
			// attached; finishing is left to OnAnimEndNotify.
			skeletonAnimation.OnSystemFinished += OnAnimEndNotify;
		}
		
		public override void OnExit()
		{
			if (skeletonAnimation != null) {
				skeletonAnimation.OnSystemFinished -= OnAnimEndNotify;
			}
		}

		/// <summary>
		/// With playLoop off, the first notification unsubscribes from the sender, finishes the
		/// action and sends finishEvent; with it on, every notification sends loopEvent and the
		/// action keeps running.
		/// </summary>
		void OnAnimEndNotify (HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
		{
			if(!playLoop.Value) {
				if (skeletonAnimation != null) {
					skeletonAnimation.OnSystemFinished -= OnAnimEndNotify;
				}
				Finish();
				Fsm.Event(finishEvent);
			} else {
				Fsm.Event(loopEvent);
			}
		}
	}
}
