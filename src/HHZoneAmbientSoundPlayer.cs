using System.Collections;
using Telnolor.AssetBundleHelper;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Networks;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Plays the ambient sound of the battle zone that is on (the zone's AmbientSoundPackge), in a
	/// loop on an AudioSource of its own, at the master volume: DefaultMasterVolume times the
	/// player's sound-effect volume. The level manager preloads the package with the zone's other
	/// sounds; a package that is not loaded yet is loaded and played when it is in. The result
	/// screen turns the volume down while it shows (SetVolume) and back up to the master volume.
	/// </summary>
	public class HHZoneAmbientSoundPlayer : NxSingleton<HHZoneAmbientSoundPlayer>
	{
		/// <summary>The ambient sound's loudness at full sound-effect volume, 0 to 1.</summary>
		[SerializeField]
		float DefaultMasterVolume = 1f;

		AudioSource _AudioSource;
		Coroutine _PendingPlay;

		/// <summary>The package that plays (or waits to be loaded to play); empty when none.</summary>
		public string CurrentSoundPackage { get; private set; } = string.Empty;

		public bool IsPlaying { get { return _AudioSource != null && _AudioSource.isPlaying; } }

		public float Volume { get { return _AudioSource != null ? _AudioSource.volume : 0f; } }

		/// <summary>The volume the ambient sound plays at: DefaultMasterVolume times the player's sound-effect volume.</summary>
		public float GetDefaultMasterVolume()
		{
			return Mathf.Clamp01(DefaultMasterVolume * Singleton<HHPlayerSetting>.instance.VolumeSFX);
		}

		/// <summary>Plays the package in a loop, in place of what played; the package that already plays goes on.</summary>
		public void Play(string soundPackage)
		{
			if (string.IsNullOrEmpty(soundPackage))
				return;

			if (string.Equals(CurrentSoundPackage, soundPackage) && (IsPlaying || _PendingPlay != null))
				return;

			Stop();
			CurrentSoundPackage = soundPackage;

			NxSoundAssetManager soundAssets = NxSingleton<NxSoundAssetManager>.instance;
			AudioClip clip = soundAssets.asset(soundPackage);
			if (clip != null)
			{
				PlayClip(clip);
				return;
			}

			soundAssets.LoadSoundAsset(soundPackage);
			_PendingPlay = StartCoroutine(PlayWhenLoaded(soundPackage));
		}

		public void Stop()
		{
			if (_PendingPlay != null)
			{
				StopCoroutine(_PendingPlay);
				_PendingPlay = null;
			}

			if (_AudioSource != null)
			{
				_AudioSource.Stop();
				_AudioSource.clip = null;
			}
			CurrentSoundPackage = string.Empty;
		}

		/// <summary>Sets the volume of the ambient sound that plays (0 to 1).</summary>
		public void SetVolume(float volume)
		{
			GetAudioSource().volume = Mathf.Clamp01(volume);
		}

		IEnumerator PlayWhenLoaded(string soundPackage)
		{
			NxSoundAssetManager soundAssets = NxSingleton<NxSoundAssetManager>.instance;
			while (!soundAssets.IsLoadSoundCompleted && soundAssets.asset(soundPackage) == null)
				yield return null;

			_PendingPlay = null;
			AudioClip clip = soundAssets.asset(soundPackage);
			if (clip != null && string.Equals(CurrentSoundPackage, soundPackage))
				PlayClip(clip);
		}

		void PlayClip(AudioClip clip)
		{
			AudioSource source = GetAudioSource();
			source.clip = clip;
			source.loop = true;
			source.volume = GetDefaultMasterVolume();
			source.Play();
		}

		AudioSource GetAudioSource()
		{
			if (_AudioSource == null)
			{
				_AudioSource = GetComponent<AudioSource>();
				if (_AudioSource == null)
				{
					_AudioSource = gameObject.AddComponent<AudioSource>();
					_AudioSource.playOnAwake = false;
				}
			}
			return _AudioSource;
		}
	}
}
