/*
 * Heals a living pawn once by a percentage of its maximum health and reports the amount actually
 * restored to the local network player. It then plays a configured overlay effect and disposes
 * itself. The display name, the effect asset and the attachment socket are all looked up in
 * HHArchetypeDataManager by the type's full name.
 */
using UnityEngine;

using Newtonsoft.Json;

using Telnolor.Engine;
using Telnolor.Engine.Effects;

using Telnolor.Pool;

using Telnolor.Core;
using Telnolor.Helper;

using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart
{
    public class HHInvBuff_Cure : HHTimedInventory
    {
        /// <summary>
        /// After GivenTo this holds a fraction rather than a percent, so an appliedValue of 25
        /// gives 0.25.
        /// </summary>
        [JsonProperty, System.ComponentModel.Description("The percentage of healing.")]
        public float HealthRecoveryRate;

        public override string GetHumanReadableName()
        {
            return NxSingleton<HHArchetypeDataManager>.instance.GetCuriousSkillDescription(cachedType.FullName);
        }

        public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
        {
            base.GivenTo(thisPawn, bDoNotActivate);

            HealthRecoveryRate = thisTimedInventoryArchetype.appliedValue * 0.01f;
            HealthRecoveryRate = Mathf.Max(0.0f, HealthRecoveryRate);
            // A null or dead pawn (Health 0 or less) gets neither the heal nor the effect.
            if (myGamePawn != null && myGamePawn.Health > 0)
            {
                int Diff = myGamePawn.Health;
                // The heal is HealthMax times the rate, truncated to int and capped at HealthMax.
                // With HealthMax 200, Health 180 and a rate of 0.25, the sum is 180 + 50 = 230,
                // which is clamped to 200.
                myGamePawn.Health = Mathf.Clamp(myGamePawn.Health + (int)(myGamePawn.HealthMax * HealthRecoveryRate), 0, myGamePawn.HealthMax);
                // The reported amount is the real gain, 20 in that example, not the 50 requested.
                HHNetworkPlayer.LocalPC.NotifyRecovery(myGamePawn, myGamePawn.Controller, myGamePawn.PelvisSocketLocation, Mathf.Clamp(myGamePawn.Health - Diff, 0, myGamePawn.HealthMax), "HHDmgType_Recovery");

                PlayEffect(thisPawn as HHGamePawn);
            }

            Dispose();
        }

        private void PlayEffect(HHGamePawn Pawn)
        {
            if (Pawn == null)
            {
                return;
            }

            string PEAssetPath = NxSingleton<HHArchetypeDataManager>.instance.GetCuriousSkillOverlayEffect(cachedType.FullName);
            if (string.IsNullOrEmpty(PEAssetPath))
            {
                return;
            }

            NxEmitterBase MyEmitter = NxSingleton<NxEmitterPool>.instance.GetEmitter(PEAssetPath);
            if (MyEmitter != null)
            {
                string SocketName = NxSingleton<HHArchetypeDataManager>.instance.GetCuriousSkillOverlayEffectAttachmentSockekName(cachedType.FullName);

                Vector3 AttachmentLocation = Pawn.Location;
                Quaternion AttachmentRotation = Quaternion.identity;
                if (!string.IsNullOrEmpty(SocketName))
                {
                    Pawn.GetSocketWorldLocationAndRotation(SocketName, ref AttachmentLocation, ref AttachmentRotation);
                }
                // Depth is always taken from the pawn's own z, offset by
                // HHGame.MakePixelPerfectUnit, even when x and y came from a socket.
                AttachmentLocation.z = Pawn.Location.z - HHGame.MakePixelPerfectUnit;
                MyEmitter.SetLocation(AttachmentLocation);
                // Playback speed is set to the pawn's fire rate multiplier.
                MyEmitter.playbackSpeed = Pawn.FireRateMultiplier;
                // Size takes the smaller of radius * 1.45 and height * 0.35: a radius of 1 and a
                // height of 4 give min(1.45, 1.4) = 1.4.
                MyEmitter.startSizeMultiplier = Mathf.Min(Pawn.GetCollisionRadius() * 1.45f, Pawn.GetCollisionHeight() * 0.35f);

                MyEmitter.SetOwner(Pawn);
                MyEmitter.ActivateSystem();
            }
        }
    }
}
