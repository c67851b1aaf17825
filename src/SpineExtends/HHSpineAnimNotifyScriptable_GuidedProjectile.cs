/*
 * Turns a Spine animation event into a guided-projectile request handled by the owner. It reuses
 * the play-effects settings but spawns no emitter here, and the empty end handler keeps the base
 * pool release from running.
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
using System;
using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
	public class HHSpineAnimNotifyScriptable_GuidedProjectile : HHSpineAnimNotifyScriptable_PlayEffects
	{
		protected override void eventNotifyEnd(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry, float AnimCurrentTime)
		{
		}
		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			if (thisSkeletonAnimation == null || String.IsNullOrEmpty(SpineEffectAssetPackage))
				return;

			// A null owner fails this type test, so it needs no separate null check.
			if(Owner is ISpineAnimNotify)
			{
				(Owner as ISpineAnimNotify).AnimNotify_DrawGuidedProjectile(this, thisSkeletonAnimation, trackEntry);
			}
		}
    }
}
