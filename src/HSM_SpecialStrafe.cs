/*
 * A melee strike that needs no target. Each animation notify checks for a team game, an owner and
 * a weapon, then strikes in front of the owner with the damage type for that notify.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Core;
    using UnityEngine;

    /// <summary>
    /// HSM_SpecialStrafe
    /// </summary>
    public class HSM_SpecialStrafe : HSM_SpecialMeleeAttack
    {
        /// <summary>
        /// HSM_SpecialStrafe
        /// </summary>
        public HSM_SpecialStrafe()
        {
        }

        /// <summary>
        /// RequireTarget
        /// </summary>
        public override bool RequireTarget
        {
            get
            {
                return false;
            }
        }

        protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
            HHTeamGame game = NxSingleton<NxWorldInfo>.instance.GameInfo as HHTeamGame;
            if (null == game || null == HHPawnOwner || null == HHPawnOwner.myWeapon)
            {
                return;
            }

            // Fills in a missing WorldInfo from the singleton, so the owner has a world reference
            // before InstantFireFront runs.
            if (null == HHPawnOwner.WorldInfo)
            {
                HHPawnOwner.WorldInfo = NxSingleton<NxWorldInfo>.instance;
            }

            InstantFireFront(GetDamageType(NotifyIndex));
        }
    }
}
