using System.ComponentModel;
using Spine;
using Telnolor.AssetBundleHelper;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;
using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// Plays one of its sounds (picked at random) at the owner when the notify fires. The sound
	/// names are the packages the character preloads (HHSkeletonAnimation.GetAttachedAnimNotifyAssets).
	/// </summary>
	public class HHSpineAnimNotifyScriptable_PlaySounds : HHSpineAnimNotifyScriptable
	{
		[Description("Sound packages, comma separated; one is picked at random each time.")]
		public string SoundPackage = string.Empty;

		private string[] _sounds;
		private string _soundsOf;

		/// <summary>The sound names of SoundPackage, split once (again when the field changes).</summary>
		public string[] Sounds
		{
			get
			{
				if (_soundsOf != SoundPackage)
				{
					_soundsOf = SoundPackage;
					_sounds = HHHelper.ToStringArray(SoundPackage);
				}
				return _sounds;
			}
		}

		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			// Like the effects, sounds of owners away from the view are not played; a muted player
			// plays none.
			if (Owner == null || !HHTeamGame.EffectIsRelevant(Owner.GetLocation()))
				return;

			float volume = HHPlayerSetting.instance.VolumeSFX;
			string[] sounds = Sounds;
			if (volume <= 0f || sounds == null || sounds.Length == 0)
				return;

			string soundName = sounds[Random.Range(0, sounds.Length)];
			if (string.IsNullOrEmpty(soundName))
				return;

			AudioClip clip = NxSoundAssetManager.instance.asset(soundName);
			if (clip != null)
				AudioSource.PlayClipAtPoint(clip, Owner.GetLocation(), volume);
		}
	}
}
