/*
 * Stops the song player found through NxWorldInfo, if there is one, while the application is
 * playing. The action finishes at once and has no settings to reset.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.Helper.Music;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_StopMusic : FsmStateAction
	{
		public playMaker_StopMusic()
		{
		}
		
		public override void Reset()
		{
		}
		
		public override void OnEnter()
		{
			Finish();
			if(Application.isPlaying) {
				var songPlayer = NxWorldInfo.GetComponentHelper<Telnolor.Helper.Music.NxSongPlayer>();
				if(songPlayer != null) {
					songPlayer.Stop();
				}
			}
		}
	}
}
