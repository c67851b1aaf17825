/*
 * Forwards a Spine animation event to the owner's bombard-effect handler, passing this notify so
 * the handler can read the inherited effect settings.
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
	public class HHSpineAnimNotifyScriptable_PlayBombardEffects : HHSpineAnimNotifyScriptable_PlayEffects
	{
		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			// Skips owners that are null or whose location HHTeamGame.EffectIsRelevant rejects,
			// before any dispatch.
			if (Owner == null || !HHTeamGame.EffectIsRelevant(Owner.GetLocation()))
				return;

			if(Owner is ISpineAnimNotify)
			{
				(Owner as ISpineAnimNotify).AnimNotify_PlayBombardEffects(this, thisSkeletonAnimation, trackEntry);
			}
		}
    }
}
