/*
 * Plays a sound asset as a one-shot clip at a world position and volume, looking it up by package
 * name in the sound asset manager. It finishes immediately and plays only while the application is
 * running.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Telnolor.Core;
using Telnolor.AssetBundleHelper;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_PlaySound : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.FsmString)]
		public FsmString SoundAssetPackage;
		
		public FsmFloat Volume;
		
		public FsmVector3 AtPoint;
		
		public playMaker_PlaySound()
		{
			
		}
		
		private AudioClip SoundAssetAudioClip {
			get {
				return NxSingleton<NxSoundAssetManager>.instance.asset( SoundAssetPackage.Value ); 
			}
		}
		
		public override void Reset()
		{
			SoundAssetPackage = null;
			Volume = 1f;
			AtPoint = Vector3.zero;
		}
		
		public override void OnEnter()
		{
			Finish();

			if(Application.isPlaying) {
				PlayClipAtPoint(SoundAssetAudioClip, AtPoint.Value, Volume.Value);	
			}
		}

		public void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if ((clip != null))
			{
				// Unity creates a temporary audio source at the position for this clip. A null
				// clip from the lookup is skipped without a warning.
				UnityEngine.AudioSource.PlayClipAtPoint(clip, position, volume);
			}
		}
	}
}
