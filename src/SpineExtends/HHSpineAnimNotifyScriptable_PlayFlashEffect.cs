/*
 * Asks the camera singleton to play a flash when a Spine animation event fires. It passes this
 * notify so the camera can read its color, strength, on and off durations and loop count.
 */
using Telnolor;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Engine.Effects;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.Helper;
using Telnolor.Pool;
using Newtonsoft.Json;
using Spine;
using System.ComponentModel;
using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
	public class HHSpineAnimNotifyScriptable_PlayFlashEffect : HHSpineAnimNotifyScriptable
	{
        /// <summary>
        /// material color
        /// </summary>
		[DescriptionAttribute("material color")]
		public Color lineColor = Color.black;
        /// <summary>
        /// strength
        /// </summary>
		[DescriptionAttribute("strength")]
		public float flashStrength = 0.03f;
		/// <summary>
		/// duration for turn on
		/// </summary>
		[DescriptionAttribute("duration for turn on")]
		public float durationOn = 0.1f;
		/// <summary>
		/// duration for turn off
		/// </summary>
		[DescriptionAttribute("duration for turn on")]
		public float durationOff = 0.05f;
		/// <summary>
		/// loop count
		/// </summary>
		[DescriptionAttribute("loop count")]
		public int loopCount = 1;

		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			// Missing owners and irrelevant locations trigger no flash.
			if (Owner == null || !HHTeamGame.EffectIsRelevant( Owner.GetLocation()))
				return;

			// Only a game pawn supplies a controller; any other actor passes null to PlayFlash.
			HHGamePawn gamePawn = Owner as HHGamePawn;

			NxController controller = (gamePawn != null ? gamePawn.Controller : null);
			// With no camera instance the event is dropped without error.
			if (HHCamera.instance != null)
			{
				HHCamera.instance.PlayFlash(controller, this);
			}
		}
	}
}
