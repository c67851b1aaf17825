/*
 * Starts background music by name from the configured music path. This happens only while the
 * application is playing and the player's BGM volume is above zero; the action finishes at once.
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
	// #. playMaker_PlayMusic
	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_PlayMusic : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.FsmString)]
		public FsmString BackgroundMusic;
		
		public override void Reset()
		{
			BackgroundMusic = null;
		}
		
		public override void OnEnter()
		{
			Finish();
			if(Application.isPlaying && Singleton<HHPlayerSetting>.instance.VolumeBGM > 0f) {
				var songPlayer = NxWorldInfo.GetComponentHelper<Telnolor.Helper.Music.NxSongPlayer>();
				if(songPlayer != null && !string.IsNullOrEmpty( BackgroundMusic.Value )) {
					// The player's BGM volume is applied to the song player before Play. A zero
					// volume never reaches here, so muted settings start no music at all.
					songPlayer.SetVolume( Singleton<HHPlayerSetting>.instance.VolumeBGM );
					songPlayer.Play(Singleton<NxEngineConfigure>.instance.MusicPath, BackgroundMusic.Value, true);
				}
			}
		}
	}
}
