/*
 * Holds a pawn's sound lists, one string per category such as selection, movement, roar, dying,
 * hit and the spell kinds, and plays a random clip from a list. Each category follows the same
 * path. An array property splits its string with HHHelper.ToStringArray on first use and caches
 * the result. A clip property picks a random name from that array and loads it through
 * NxSoundAssetManager. A static Play method then plays that clip from the given pawn at the
 * player's SFX volume. CopyFrom fills the strings from a base group, which should happen before
 * any array is read.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.AssetBundleHelper;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
    public class HHPawnSoundsGroup : cgt_PawnSoundGroup
    {
        /// <summary>
        /// Copies the fields by assignment; the cached arrays are not cleared here, so a string
        /// copied after its array was read does not reach that array.
        /// </summary>
        public void CopyFrom(cgt_PawnSoundGroup from)
        {
            Idx = from.Idx;
            PawnSoundGroupUID = from.PawnSoundGroupUID;
            SelectionSounds = from.SelectionSounds;
            MoveSounds = from.MoveSounds;
            RoarSounds = from.RoarSounds;
            DyingSounds = from.DyingSounds;
            HitSounds = from.HitSounds;
            SpellAttackSounds = from.SpellAttackSounds;
            SpellBuffSounds = from.SpellBuffSounds;
            SpellDebuffSounds = from.SpellDebuffSounds;
            SpellHealSounds = from.SpellHealSounds;
        }

        /// <summary>
        /// Stays null until the first read that finds SelectionSounds non-empty; while the string
        /// is null or empty, every read checks again and returns null.
        /// </summary>
        private string[] _arraySelectionSounds = null;
        #region Selection Sounds
        public string[] arraySelectionSounds
        {
            get
            {
                if (null == _arraySelectionSounds && !string.IsNullOrEmpty(SelectionSounds))
                {
                    _arraySelectionSounds = HHHelper.ToStringArray(SelectionSounds);
                }
                return _arraySelectionSounds;
            }
        }
        public AudioClip SelectionAudioClip
        {
            get
            {
                // Random.Range with int bounds excludes the upper bound, so the index runs from 0
                // to Length - 1; with three names each read picks 0, 1 or 2 anew. Returns null
                // when the list is missing or empty.
                if (null != arraySelectionSounds && arraySelectionSounds.Length > 0)
                {
                    return NxSoundAssetManager.instance.asset(arraySelectionSounds[UnityEngine.Random.Range(0, arraySelectionSounds.Length)]);
                }
                return null;
            }
        }

        public static void PlaySelectionSound(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            // Nothing plays when the pawn or the group is null, or when the SFX volume is zero or
            // below; otherwise the clip plays at the pawn's location at that volume.
            if (null != P && null != PawnSoundsGroup)
            {
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    P.PlayClipAtPoint(PawnSoundsGroup.SelectionAudioClip, P.Location, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }

        #endregion //#region Selection Sounds
        /// <summary>
        /// Built from MoveSounds the same lazy way, once the string is non-empty.
        /// </summary>
        private string[] _arrayMoveSounds = null;
        #region Move Sounds
        public string[] arrayMoveSounds
        {
            get
            {
                if (null == _arrayMoveSounds && !string.IsNullOrEmpty(MoveSounds))
                {
                    _arrayMoveSounds = HHHelper.ToStringArray(MoveSounds);
                }
                return _arrayMoveSounds;
            }
        }
        public AudioClip MoveAudioClip
        {
            get
            {
                // Each read can return a different clip, so reading this twice may give two
                // sounds.
                if (null != arrayMoveSounds && arrayMoveSounds.Length > 0)
                {
                    return NxSoundAssetManager.instance.asset(arrayMoveSounds[UnityEngine.Random.Range(0, arrayMoveSounds.Length)]);
                }
                return null;
            }
        }
        public static void PlayMoveSound(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            if (null != P && null != PawnSoundsGroup)
            {
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    // The clip is picked at the moment of the call, so repeated moves can vary in
                    // sound.
                    P.PlayClipAtPoint(PawnSoundsGroup.MoveAudioClip, P.Location, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }
        #endregion //#region Move Sounds

        /// <summary>
        /// Lazy split of RoarSounds, shared by both roar play methods below.
        /// </summary>
        private string[] _arrayRoarSounds = null;
        #region Roar Sounds
        public string[] arrayRoarSounds
        {
            get
            {
                if (null == _arrayRoarSounds && !string.IsNullOrEmpty(RoarSounds))
                {
                    _arrayRoarSounds = HHHelper.ToStringArray(RoarSounds);
                }

                return _arrayRoarSounds;
            }
        }
        public AudioClip RoarAudioClip
        {
            get
            {
                if (null != arrayRoarSounds && arrayRoarSounds.Length > 0)
                {
                    return NxSoundAssetManager.instance.asset(arrayRoarSounds[UnityEngine.Random.Range(0, arrayRoarSounds.Length)]);
                }
                return null;
            }
        }

        public static void PlayRoarSound3D(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            if (null != P && null != PawnSoundsGroup)
            {
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    // Passes the pawn's location with the clip, unlike PlayRoarSound, which plays
                    // on the pawn with no position.
                    P.PlayClipAtPoint(PawnSoundsGroup.RoarAudioClip, P.Location, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }
        public static void PlayRoarSound(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            if (null != P && null != PawnSoundsGroup)
            {
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    // Same volume checks as the other Play methods, but the clip goes to the
                    // pawn's PlayOneShot.
                    P.PlayOneShot(PawnSoundsGroup.RoarAudioClip, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }
        #endregion //#region Roar Sounds

        /// <summary>
        /// Lazy split of DyingSounds, kept for the object's lifetime once built.
        /// </summary>
        private string[] _arrayDyingSounds = null;
        #region Dying Sounds
        public string[] arrayDyingSounds
        {
            get
            {
                if (null == _arrayDyingSounds && !string.IsNullOrEmpty(DyingSounds))
                {
                    _arrayDyingSounds = HHHelper.ToStringArray(DyingSounds);
                }

                return _arrayDyingSounds;
            }
        }
        public AudioClip DyingAudioClip
        {
            get
            {
                // Null when DyingSounds was empty, and PlayDyingSound then passes that null on.
                if (null != arrayDyingSounds && arrayDyingSounds.Length > 0)
                {
                    return NxSoundAssetManager.instance.asset(arrayDyingSounds[UnityEngine.Random.Range(0, arrayDyingSounds.Length)]);
                }
                return null;
            }
        }
        public static void PlayDyingSound(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            if (null != P && null != PawnSoundsGroup)
            {
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    P.PlayClipAtPoint(PawnSoundsGroup.DyingAudioClip, P.Location, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }

        #endregion //#region Dying Sounds

        /// <summary>
        /// Lazy split of HitSounds.
        /// </summary>
        private string[] _arrayHitSounds = null;
        #region Hit Sounds
        public string[] arrayHitSounds
        {
            get
            {
                if (null == _arrayHitSounds && !string.IsNullOrEmpty(HitSounds))
                {
                    _arrayHitSounds = HHHelper.ToStringArray(HitSounds);
                }

                return _arrayHitSounds;
            }
        }
        public AudioClip HitAudioClip
        {
            get
            {
                // A fresh random pick on every read, so repeated hits can vary in sound.
                if (null != arrayHitSounds && arrayHitSounds.Length > 0)
                {
                    return NxSoundAssetManager.instance.asset(arrayHitSounds[UnityEngine.Random.Range(0, arrayHitSounds.Length)]);
                }
                return null;
            }
        }
        public static void PlayHitSound(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            if (null != P && null != PawnSoundsGroup)
            {
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    P.PlayClipAtPoint(PawnSoundsGroup.HitAudioClip, P.Location, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }

        #endregion //#region Hit Sounds

        /// <summary>
        /// Lazy split of SpellAttackSounds.
        /// </summary>
        private string[] _arraySpellAttackSounds = null;
        #region Spell Attack Sounds
        public string[] arraySpellAttackSounds
        {
            get
            {
                if (null == _arraySpellAttackSounds && !string.IsNullOrEmpty(SpellAttackSounds))
                {
                    _arraySpellAttackSounds = HHHelper.ToStringArray(SpellAttackSounds);
                }

                return _arraySpellAttackSounds;
            }
        }
        public AudioClip SpellAttackAudioClip
        {
            get
            {
                // Null when the list is missing or empty; otherwise a random name from it is
                // loaded.
                if (null != arraySpellAttackSounds && arraySpellAttackSounds.Length > 0)
                {
                    return NxSoundAssetManager.instance.asset(arraySpellAttackSounds[UnityEngine.Random.Range(0, arraySpellAttackSounds.Length)]);
                }
                return null;
            }
        }
        public static void PlaySpellAttackSound(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            if (null != P && null != PawnSoundsGroup)
            {
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    P.PlayClipAtPoint(PawnSoundsGroup.SpellAttackAudioClip, P.Location, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }

        #endregion //#region Spell Attack Sounds

        /// <summary>
        /// Lazy split of SpellBuffSounds.
        /// </summary>
        private string[] _arraySpellBuffSounds = null;
        #region Spell Buff Sounds
        public string[] arraySpellBuffSounds
        {
            get
            {
                if (null == _arraySpellBuffSounds && !string.IsNullOrEmpty(SpellBuffSounds))
                {
                    _arraySpellBuffSounds = HHHelper.ToStringArray(SpellBuffSounds);
                }

                return _arraySpellBuffSounds;
            }
        }
        public AudioClip SpellBuffAudioClip
        {
            get
            {
                // A fresh random pick on each read, from all entries of the buff list.
                if (null != arraySpellBuffSounds && arraySpellBuffSounds.Length > 0)
                {
                    return NxSoundAssetManager.instance.asset(arraySpellBuffSounds[UnityEngine.Random.Range(0, arraySpellBuffSounds.Length)]);
                }
                return null;
            }
        }
        public static void PlaySpellBuffSound(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            if (null != P && null != PawnSoundsGroup)
            {
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    P.PlayClipAtPoint(PawnSoundsGroup.SpellBuffAudioClip, P.Location, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }

        #endregion //#region Spell Buff Sounds

        /// <summary>
        /// Lazy split of SpellDebuffSounds.
        /// </summary>
        private string[] _arraySpellDebuffSounds = null;
        #region Spell Debuff Sounds
        public string[] arraySpellDebuffSounds
        {
            get
            {
                if (null == _arraySpellDebuffSounds && !string.IsNullOrEmpty(SpellDebuffSounds))
                {
                    _arraySpellDebuffSounds = HHHelper.ToStringArray(SpellDebuffSounds);
                }

                return _arraySpellDebuffSounds;
            }
        }
        public AudioClip SpellDebuffAudioClip
        {
            get
            {
                // The pick is uniform across the list, so a repeated name in the list doubles its
                // chance.
                if (null != arraySpellDebuffSounds && arraySpellDebuffSounds.Length > 0)
                {
                    return NxSoundAssetManager.instance.asset(arraySpellDebuffSounds[UnityEngine.Random.Range(0, arraySpellDebuffSounds.Length)]);
                }
                return null;
            }
        }
        public static void PlaySpellDebuffSound(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            if (null != P && null != PawnSoundsGroup)
            {
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    P.PlayClipAtPoint(PawnSoundsGroup.SpellDebuffAudioClip, P.Location, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }

        #endregion //#region Spell Debuff Sounds

        /// <summary>
        /// Lazy split of SpellHealSounds, the last category.
        /// </summary>
        private string[] _arraySpellHealSounds = null;
        #region Spell Heal Sounds
        public string[] arraySpellHealSounds
        {
            get
            {
                if (null == _arraySpellHealSounds && !string.IsNullOrEmpty(SpellHealSounds))
                {
                    _arraySpellHealSounds = HHHelper.ToStringArray(SpellHealSounds);
                }

                return _arraySpellHealSounds;
            }
        }
        public AudioClip SpellHealAudioClip
        {
            get
            {
                if (null != arraySpellHealSounds && arraySpellHealSounds.Length > 0)
                {
                    return NxSoundAssetManager.instance.asset(arraySpellHealSounds[UnityEngine.Random.Range(0, arraySpellHealSounds.Length)]);
                }
                return null;
            }
        }
        public static void PlaySpellHealSound(HHGamePawn P, HHPawnSoundsGroup PawnSoundsGroup)
        {
            if (null != P && null != PawnSoundsGroup)
            {
                // Reads VolumeSFX twice, once for the check and once as the play volume.
                if (HHPlayerSetting.instance.VolumeSFX > 0.0f)
                {
                    P.PlayClipAtPoint(PawnSoundsGroup.SpellHealAudioClip, P.Location, HHPlayerSetting.instance.VolumeSFX);
                }
            }
        }

        #endregion //#region Spell Heal Sounds
    }
}
