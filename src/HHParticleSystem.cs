/*
 * Extends the engine particle wrapper so that a Unity ParticleSystem and an optional AudioSource
 * start, pause, resume and stop together. The effect follows its owner because its transform is
 * parented to the owner. Sound only starts or resumes when the player's SFX volume is above zero,
 * but stopping happens regardless of volume.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine;
using Telnolor.Pool;
using Telnolor.Engine.Effects;

using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
    public class HHParticleSystem : NxParticleSystemEx
    {
        #region 音效
        [SerializeField]
        private AudioSource audioSource;
        #endregion 音效

        private void OnEnable()
        {
            bRecursive = true;

            // The shader reload runs once per instance; the flag makes later enables skip it.
            if (!bShaderReloaded)
            {
                shaderReloaderRecursive(transform);
            }
            bShaderReloaded = true;
        }

        public override void Attach(Transform Owner)
        {
            base.Attach(Owner);
            transform.parent = Owner;
        }

        public override void Detach()
        {
            transform.parent = null;
            // Clearing local rotation keeps the next use from inheriting the last owner's
            // orientation.
            transform.localRotation = Quaternion.identity;
            base.Detach();
        }

        public override void Reset()
        {
            // Detaching first means the base reset runs on an unparented effect.
            if (attachedOwner != null)
            {
                Detach();
            }

            base.Reset();
        }

        public override void PauseSystem()
        {
            // The bPaused flag keeps repeated pause calls from pausing the audio twice.
            if (IsActive && cachedParticleSystem != null && !bPaused)
            {
                bPaused = true;
                if (audioSource != null && HHPlayerSetting.instance.VolumeSFX > 0)
                {
                    audioSource.Pause();
                }
            }
        }

        public override void ResumeSystem()
        {
            if (IsActive && cachedParticleSystem != null && bPaused)
            {
                bPaused = false;
                if (audioSource != null && HHPlayerSetting.instance.VolumeSFX > 0)
                {
                    audioSource.Play();
                }
            }
        }

        public override void ActivateSystem()
        {
            if (SetActivate(true))
            {
                // Simulate with restart set rewinds the system and its children to time zero
                // before Play, so a reused effect starts fresh.
                cachedParticleSystem.Simulate(0, true, true);
                cachedParticleSystem.Play(true);
                // A non-looping system gets one CheckIfAlive coroutine, only in play mode and only
                // while bCheckIfAlive is false.
                if (Application.isPlaying && !loop && !bCheckIfAlive)
                {
                    StartCoroutine(CheckIfAlive());
                }

                if (audioSource != null && HHPlayerSetting.instance.VolumeSFX > 0)
                {
                    audioSource.Play();
                }
            }
        }

        public override void DeactivateSystem()
        {
            if (SetActivate(false))
            {
                cachedParticleSystem.Stop(true);
                // Clear removes particles already emitted, so nothing lingers after the stop.
                cachedParticleSystem.Clear(true);

                if (audioSource != null && audioSource.isPlaying)
                {
                    audioSource.Stop();
                }
            }
        }
    }
}
