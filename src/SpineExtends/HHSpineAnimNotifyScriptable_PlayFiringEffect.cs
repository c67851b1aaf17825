/*
 * Forwards a Spine animation event to the owner's AnimNotify_PlayFiringEffect with this notify's
 * inherited effect settings. The owner decides what to spawn, and the inherited end handler still
 * releases any emitter held in P_EffectAsset.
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
using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
	public class HHSpineAnimNotifyScriptable_PlayFiringEffect : HHSpineAnimNotifyScriptable_PlayEffects
	{
		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			if (Owner == null || !HHTeamGame.EffectIsRelevant( Owner.GetLocation()))
				return;

			if(Owner is ISpineAnimNotify)
			{
				(Owner as ISpineAnimNotify).AnimNotify_PlayFiringEffect(this, thisSkeletonAnimation, trackEntry);
			}
		}
	}
}
