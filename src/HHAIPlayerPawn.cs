/*
 * AI pawn that stands in for a player. It uses its own death special move, adds a won-the-match
 * special move, and refuses special-move knockback. While possessed, it caches the controller as
 * an HHAIPlayerController and clears it on unpossess. It also keeps its own alliance indicator. On
 * each overlay draw, a non-summoned team-0 pawn in a running match asks the team HUD for a
 * low-health warning.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Network;
using Telnolor.Pool;

namespace Telnolor.HiddenHeart
{
    public class HHAIPlayerPawn : HHAIPawn
    {
        #region AI

        public HHAIPlayerController myAIPC { get; private set; }

        #endregion

        #region SM

        protected override System.Type SM_DeathAnimClass
        {
            get { return typeof (HSM_DeathAIPlayer); }
        }

        protected override void InitAnimTree()
        {
            base.InitAnimTree();

            CreateSM<HSM_WonTheMatch>(ESpecialMove.SM_WonTheMatch);
        }

        public override bool CanKnockbackBySM( HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint ) {
            return false;
        }
        public override bool PerformKnockbackBySM( HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint ) {
            return false;
        }

        #endregion

        public override void PossessedBy(NxController C, bool bVehicleTransition)
        {
            base.PossessedBy(C, bVehicleTransition);

            // myAIPC is null when the possessing controller is not an HHAIPlayerController.
            myAIPC = C as HHAIPlayerController;
        }

        public override void UnPossessed()
        {
            // Cleared before the base unpossess, so the cached controller never outlives
            // possession.
            myAIPC = null;

            base.UnPossessed();
        }

        protected SpriteRenderer _AllianceIndicator;
        public override SpriteRenderer AllianceIndicator
        {
            get
            {
                return _AllianceIndicator;
            }
            set
            {
                _AllianceIndicator = value;
            }
        }

        #region 에니메이션
        public override float PlayWonTheMatchAnimation()
        {
            DoSpecialMove(ESpecialMove.SM_WonTheMatch, true);
            // No CanDoSpecialMove check here: the move always starts, and the float from
            // HSM_WonTheMatch.PlayWonTheMatchAnimation is returned.
            return ((HSM_WonTheMatch)SpecialMoves[(int)ESpecialMove.SM_WonTheMatch]).PlayWonTheMatchAnimation();
        }
        #endregion

        public override void DrawRenderOverlay(NxPlayerController PC, NxHUD H, Vector3 CameraPosition, Vector3 CameraDir)
        {
            base.DrawRenderOverlay(PC, H, CameraPosition, CameraDir);

            if (IsSummoned == false && GetTeamNum() == 0 && WorldInfo.GameInfo != null && WorldInfo.GameInfo.MatchIsInProgress())
            {
                // HUD is null when PC is null or its HUD is not an HHTeamHUD, and the warning is
                // then skipped.
                HHTeamHUD HUD = PC != null ? PC.MyHUD as HHTeamHUD : null;

                // Health over HealthMax, clamped to 0..1; e.g. 25 of 100 gives 0.25, which is at
                // or below 0.3, so the warning is requested on every draw while health stays that
                // low.
                float HealthPct = Mathf.Clamp01((float)Health / (float)HealthMax);
                if (HealthPct <= 0.3f && HUD != null)
                {
                    HUD.WarningLowHealth();
                }
            }
        }

    }
}
