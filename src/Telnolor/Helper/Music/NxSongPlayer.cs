using System;
using UnityEngine;

namespace Telnolor.Helper.Music
{
	/// <summary>
	/// Plays the background music: one song at a time on an AudioSource of its own game object
	/// (the world info's). Play(folder, song, loop) sets the song as the source's clip and starts
	/// it; asking for the song that is already playing leaves it playing. Stop stops it and
	/// forgets it. SetVolume sets the volume for this song and the ones after it.
	/// The player keeps what it plays (CurrentSong, CurrentSongPath, bLoop, Volume, IsPlaying);
	/// the clip is a named placeholder, since sound is not played here.
	/// </summary>
	public class NxSongPlayer : MonoBehaviour
	{
		AudioSource _AudioSource;
		float _Volume = 1f;

		/// <summary>The song's name as given to Play; empty when nothing plays.</summary>
		public string CurrentSong { get; private set; } = string.Empty;

		/// <summary>The song's address: the folder given to Play and the song's name.</summary>
		public string CurrentSongPath { get; private set; } = string.Empty;

		/// <summary>Whether the current song starts again when it ends.</summary>
		public bool bLoop { get; private set; }

		public float Volume
		{
			get { return _Volume; }
		}

		public bool IsPlaying
		{
			get { return _AudioSource != null && _AudioSource.isPlaying; }
		}

		/// <summary>
		/// Plays InSongName from the folder InMusicPath (an address ending in '/' or a path).
		/// Nothing happens for an empty name.
		/// </summary>
		public void Play(string InMusicPath, string InSongName, bool InbLoop)
		{
			if (string.IsNullOrEmpty(InSongName))
				return;

			string songPath = CombinePath(InMusicPath, InSongName);
			AudioSource source = GetAudioSource();
			bLoop = InbLoop;
			source.loop = InbLoop;
			source.volume = _Volume;

			if (source.isPlaying && string.Equals(CurrentSongPath, songPath, StringComparison.Ordinal))
				return;

			source.Stop();
			AudioClip clip = new AudioClip();
			clip.name = InSongName;
			source.clip = clip;

			CurrentSong = InSongName;
			CurrentSongPath = songPath;
			source.Play();
		}

		/// <summary>Stops the song and forgets it.</summary>
		public void Stop()
		{
			if (_AudioSource != null)
			{
				_AudioSource.Stop();
				_AudioSource.clip = null;
			}
			CurrentSong = string.Empty;
			CurrentSongPath = string.Empty;
		}

		/// <summary>Sets the music volume (0 to 1) of the song now and of the songs after it.</summary>
		public void SetVolume(float InVolume)
		{
			_Volume = Mathf.Clamp01(InVolume);
			if (_AudioSource != null)
				_AudioSource.volume = _Volume;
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

		static string CombinePath(string folder, string song)
		{
			if (string.IsNullOrEmpty(folder))
				return song;
			if (folder.EndsWith("/", StringComparison.Ordinal) || folder.EndsWith("\\", StringComparison.Ordinal))
				return folder + song;
			return folder + "/" + song;
		}
	}
}
