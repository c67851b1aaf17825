/*
 * Extends the AI state machine for coop player controllers. Local avoidance is switched off for
 * the whole BattlezoneEnd state and restored on exit. When the players win, the pawn plays its
 * victory animation once it is free of other special moves.
 */
namespace Telnolor.HiddenHeart
{
    using System.Collections;
    using Telnolor.Core;

    public class HHAIPlayerControllerStateMachine : HHAIControllerStateMachine
    {
        #region Constructors
        public HHAIPlayerControllerStateMachine()
        {
        }
        #endregion

        #region Common Method

        /// <summary>
        /// The owner cast to HHAIPlayerController; it is null for other owner types.
        /// </summary>
        private HHAIPlayerController cachedAIPlayerController { get; set; }

        public override void SetOwner(NxActor newOwner)
        {
            base.SetOwner(newOwner);

            this.cachedAIPlayerController = newOwner as HHAIPlayerController;
        }

        protected override void BattlezoneEnd_EnterState()
        {
            base.BattlezoneEnd_EnterState();

            // IMPORTANT
            if (null != this.myAIController)
                this.myAIController.bIgnoreLocaclAvoidance = true;
        }

        protected override void BattlezoneEnd_Update()
        {
        }

        /// <summary>
        /// BattlezoneEnd counts as a scripted move for this controller.
        /// </summary>
        protected bool BattlezoneEnd_IsInScriptedMove()
        {
            return true;
        }

        protected override void BattlezoneEnd_ExitState()
        {
            base.BattlezoneEnd_ExitState();

            if (null != this.myAIController)
                this.myAIController.bIgnoreLocaclAvoidance = false;
        }
        #endregion

        #region Common method
        protected override IEnumerator MatchOver_EnterState()
        {
            // Wait for one frame, HHTeamGame.NotifyPawnDeath == EndGame() happens in the same frame.
            yield return null;
            
            // Only a team game that the players won leads to the animation.
            HHTeamGame myTeamGame = this.WorldInfo.GameInfo as HHTeamGame;

            if (null == myTeamGame || !myTeamGame.bPlayerWin)
                yield break;

            // Skips pawns that are gone, have no win animation, or are already playing it.
            if (null == this.myAIController.myGamePawn || this.myAIController.myGamePawn.bDeleteMe
                || !this.myAIController.myGamePawn.HasWonTheMatchAnim
                || this.myAIController.myGamePawn.IsDoingSpecialMove(HHGamePawn.ESpecialMove.SM_WonTheMatch))
                yield break;

            // run a few more frames
            yield return null;

            // Polls each frame until the pawn is free of special moves, then plays the win
            // animation once. The loop ends silently if the pawn is deleted first.
            while (null != this.myAIController.myGamePawn && !this.myAIController.myGamePawn.bDeleteMe)
            {
                if (!this.myAIController.myGamePawn.IsDoingASpecialMove())
                {
                    this.myAIController.myGamePawn.PlayWonTheMatchAnimation();
                    yield break;
                }

                yield return null;
            }
        }
        #endregion
    }
}
