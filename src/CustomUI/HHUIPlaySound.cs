/*
 * Extends NGUI's UIPlaySound so that, when enabled with no clip assigned, it fetches its clip by
 * name from the sound asset manager in a coroutine, and so that every enable re-reads the effects
 * volume from player settings. Static SetVolumes pushes one volume onto every UIPlaySound found
 * under scene root objects.
 */
using System.Collections;
using Telnolor.AssetBundleHelper;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Networks;
using UnityEngine;

namespace Telnolor.HiddenHeart.CustomUI
{
    public class HHUIPlaySound : UIPlaySound
    {
        private const string AudioClipPath = "Sounds.Sounds.";

        public string AudioClipFile;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Loading runs only when no clip is already set and a file name was given.
            if (audioClip == null && !string.IsNullOrEmpty(AudioClipFile))
                StartCoroutine(LoadSound());

            volume = Singleton<HHPlayerSetting>.instance.VolumeSFX;
        }

        private IEnumerator LoadSound()
        {
            // For example, an AudioClipFile of "Click" gives the path "Sounds.Sounds.Click".
            string path = string.Format("{0}{1}", AudioClipPath, AudioClipFile);

            NxSoundAssetManager SoundAssetManager = NxSingleton<NxSoundAssetManager>.instance;
            if (SoundAssetManager != null)
            {
                audioClip = SoundAssetManager.asset(path);

                if (audioClip != null)
                    yield break;

                SoundAssetManager.LoadSoundAsset(path);
                // This waits on the manager's shared completion flag, not on this path alone, and
                // if the asset is still missing afterwards audioClip stays null.
                while (!SoundAssetManager.IsLoadSoundCompleted)
                    yield return null;
                audioClip = SoundAssetManager.asset(path);
            }
        }

        public void SetVolume()
        {
            SetVolume(Singleton<HHPlayerSetting>.instance.VolumeSFX);
        }

        public void SetVolume(float volume)
        {
            this.volume = volume;
        }

        public static void SetVolumes()
        {
            SetVolumes(Singleton<HHPlayerSetting>.instance.VolumeSFX);
        }

        public static void SetVolumes(float volume)
        {
            foreach (GameObject gameObject in Object.FindObjectsOfType(typeof(GameObject)))
            {
                // Only root objects are used, because GetComponentsInChildren already reaches
                // every descendant, so children are not visited twice.
                if (gameObject.transform.parent != null)
                    continue;

                var uiPlaySounds = gameObject.GetComponentsInChildren<UIPlaySound>();
                foreach (var uiPlaySound in uiPlaySounds)
                    uiPlaySound.volume = volume;
            }
        }
    }
}
