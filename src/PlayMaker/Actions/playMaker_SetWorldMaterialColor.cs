/*
 * Passes a colour to the level manager's SetWorldMatColor. The derived action also passes
 * overlayColorDuration, and both finish immediately on enter.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Telnolor.Core;
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	// #. playMaker_SetWorldMaterialColor
	[ActionCategory("HiddenHeart.Level")]
	public class playMaker_SetWorldMaterialColor : FsmStateAction
	{
		[UIHint(UIHint.FsmColor)]
		public FsmColor NewWorldColor;
		
		public override void Reset()
		{
			NewWorldColor = null;
		}
		
		public override void OnEnter()
		{
			Finish();

			NxSingleton<HHLevelManager>.instance.SetWorldMatColor( NewWorldColor.Value );
		}
	}

	[ActionCategory("HiddenHeart.Level")]
	public class playMaker_SetWorldMaterialColorDuration : playMaker_SetWorldMaterialColor
	{
		[UIHint(UIHint.FsmFloat)]
		public FsmFloat overlayColorDuration;
		
		public override void Reset()
		{
			// base.Reset clears NewWorldColor as well, since the derived action still reads that
			// field.
			base.Reset();
			overlayColorDuration = null;
		}
		
		public override void OnEnter()
		{
			Finish();
			
			NxSingleton<HHLevelManager>.instance.SetWorldMatColor( NewWorldColor.Value, overlayColorDuration.Value );
		}
	}
}
