/*
 * Tracks whether a summoned player's pawn is the last living member of its squad. Possess clears
 * bTheOnlySurvivor and starts a repeating one-second check. UnPossess clears the flag and stops
 * the check.
 */
namespace Telnolor.HiddenHeart
{
    using UnityEngine;
    using Telnolor.Core;
    using Telnolor.Engine;
    using Telnolor.Engine.Controller;
    using Telnolor.HiddenHeart.Networks;

    /// <summary>
    /// Coop player = New AI controller
    /// </summary>
    public class HHAISummonPlayerController : HHAIPlayerController
    {
        #region Constructors
        public HHAISummonPlayerController()
        {
        }
        #endregion
        
        #region Common Method

        protected bool bTheOnlySurvivor { get; set; }

        public override void Possess(NxGamePawn inPawn, bool bVehicleTransition)
        {
            base.Possess(inPawn, bVehicleTransition);

            this.bTheOnlySurvivor = false;

            this.SetTimer(1.0f, true, "CheckTheOnlySurvivor");
        }

        public override void UnPossess()
        {
            this.bTheOnlySurvivor = false;
            this.ClearTimer("CheckTheOnlySurvivor");

            base.UnPossess();
        }

        /// <summary>
        /// Walks the squad's linked member list, skipping its own pawn. Any living member returns
        /// early and leaves the timer running for the next second. If none is found, the flag is
        /// set and the timer stops, so it stays true until the next possess or unpossess. A squad
        /// holding only this controller is marked on the first tick.
        /// </summary>
        protected void CheckTheOnlySurvivor()
        {
            if (null == this.Squad || null == this.Pawn || this.Pawn.bDeleteMe || this.Pawn.Health <= 0)
                return;

            for (NxAIController squadMember = this.Squad.SquadMembers; squadMember != null; squadMember = squadMember.NextSquadMember)
            {
                if (squadMember.Pawn == this.Pawn)
                    continue;

                if (!squadMember.IsDead() && null != squadMember.Pawn && squadMember.Pawn.Health > 0)
                    return;
            }

            this.bTheOnlySurvivor = true;
            this.ClearTimer("CheckTheOnlySurvivor");
        }
        #endregion
    }
}
