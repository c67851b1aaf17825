/*
 * Relays a Spine animation event to the owner's PlayDyingSound, passing this notify, the skeleton
 * and the track entry; unlike the effect notifies it carries no effect settings.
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
	public class HHSpineAnimNotifyScriptable_PlayDyingSound : HHSpineAnimNotifyScriptable
	{
		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			// Null owners and irrelevant locations produce no sound.
			if (Owner == null || !HHTeamGame.EffectIsRelevant(Owner.GetLocation()))
				return;

			if(Owner is ISpineAnimNotify)
			{
				(Owner as ISpineAnimNotify).PlayDyingSound(this, thisSkeletonAnimation, trackEntry);
			}
		}
	}
}
