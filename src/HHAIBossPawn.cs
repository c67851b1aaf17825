/*
 * Specializes an AI pawn as a boss. It reports itself as a boss, swaps in boss death and
 * hit-reaction special-move classes, and sets fixed knockback and knockdown momentum while
 * refusing special-move knockback. When the animation tree is built, it registers a roar special
 * move and hides the mesh if an entrance animation is set. It then tells the team game (if any)
 * and the PlayMaker broadcaster that a boss spawned. On each overlay draw, a boss sign is either
 * pinned to the screen side while the boss is off camera or attached to its pelvis socket.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Pool;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
    public class HHAIBossPawn : HHAIPawn
    {
        #region TelnolorFactory

        public HHAIBossPawn()
        {
        }

        #endregion

        #region  Monobehaviour


        #endregion

        #region SM

        public override bool IsBoss
        {
            get { return true; }
        }

        protected override System.Type SM_DeathAnimClass
        {
            get { return typeof (HSM_DeathBoss); }
        }

        protected override System.Type SM_HitReactionAnimClass
        {
            get { return typeof (HSM_HitReactionBoss); }
        }

        #endregion

        /// <summary>
        /// Both values scale by HHGame.MakePixelPerfectUnit, so knockdown momentum is always twice
        /// knockback momentum whatever that unit is.
        /// </summary>
        public override float knockbackMomentum { get { return 50f * HHGame.MakePixelPerfectUnit; } }
        public override float knockdownMomentum { get { return 100f * HHGame.MakePixelPerfectUnit; } }

        public override bool TooCloseToAttack (NxActor Other, float fAdjustDistance)
        {
            // The caller's fAdjustDistance is ignored: a melee-weapon boss passes 0, and any other
            // boss passes its own collision diameter as the adjustment.
            return base.TooCloseToAttack(Other, bMeleeWeapon ? 0.0f : GetCollisionDiameter());
        }

        protected override void InitAnimTree()
        {
            base.InitAnimTree();

            // Created after base.InitAnimTree, so the SM_Roar slot in SpecialMoves exists before
            // PlayRoarAnimation casts it to HSM_Roar.
            CreateSM<HSM_Roar>(ESpecialMove.SM_Roar);

            if (HasEnteranceAnimation)
            {
                // When an entrance animation is set, the mesh is hidden from the moment the
                // animation tree is built.
                HidePawnMesh();
            }

            // The team game is notified only when GameInfo is an HHTeamGame; the PlayMaker
            // broadcast below runs in every case.
            if ((WorldInfo.GameInfo as HHTeamGame) != null)
            {
                (WorldInfo.GameInfo as HHTeamGame).NotifyBossPawnSpawned(Controller);
            }
            Telnolor.HiddenHeart.PlayMaker.playMakerEventBroadcaster.NotifyBossSpawned(Controller);
        }

        #region Renderer

        public override void DrawRenderOverlay (NxPlayerController PC, NxHUD H, Vector3 CameraPosition, Vector3 CameraDir)
        {
            // Precondition: PC.MyHUD must be an HHTeamHUD whenever PawnIndicator is still null,
            // because HUD is dereferenced at that point.
            var HUD = PC.MyHUD as HHTeamHUD;

            // Off camera and inside the world, the sign is detached and moved to the screen side;
            // off camera but outside the world, it stays attached to the pelvis socket.
            if (CheckOutOfCamera(false))
            {
                if (!AtOutsideOfWorld())
                {
                    if (PawnIndicator == null)
                    {
                        PawnIndicator = HUD.BossSignPrefab;
                    }

                    if (PawnIndicator != null)
                    {
                        if (PawnIndicator.IsAttached())
                        {
                            PawnIndicator.Detach();
                        }

                        // Flipped when the camera is left of the boss; e.g. camera x 3 and boss x
                        // 10 gives true.
                        PawnIndicator.bFlipped = PC.PlayerCameraTransform.position.x < Location.x;
                        // The last argument is half the visible width: orthographicSize is half
                        // the camera height, times aspect; e.g. size 5 and aspect 1.6 give 8.
                        PawnIndicator.SetLocation(PelvisSocketLocation,
                            PC.PlayerCameraTransform.position.x,
                            PC.PlayerCamera.orthographicSize * PC.PlayerCamera.aspect);
                    }
                }
                else if(null != PawnIndicator)
                {
                    if (!PawnIndicator.IsAttached())
                    {
                        PawnIndicator.Attach(PelvisSocket, actorBounds.extents.y);
                    }
                }
            }
            else
            {
                if (PawnIndicator == null)
                {
                    // Only this branch sets enabled, and only when the sign is first taken from
                    // the HUD.
                    PawnIndicator = HUD.BossSignPrefab;
                    if (PawnIndicator != null)
                        PawnIndicator.enabled = true;
                }

                if (PawnIndicator != null)
                {
                    if (!PawnIndicator.IsAttached())
                    {
                        PawnIndicator.Attach(PelvisSocket, actorBounds.extents.y);
                    }
                }
            }
        }

        #endregion

        #region Animation

        /// <summary>
        /// Both overrides return false, so the knockback special move never starts for a boss,
        /// whatever the instigator or momentum.
        /// </summary>
        public override bool CanKnockbackBySM( HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint ) {
            return false;
        }
        public override bool PerformKnockbackBySM( HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint ) {
            return false;
        }

        protected override void PlayDying(string damageTypeName, Vector3 HitLoc)
        {
            // Makes a repeated dying call a no-op once bPlayDeath is set.
            if( bPlayDeath ) { return; }

            base.PlayDying(damageTypeName, HitLoc);
        }

        #endregion

		#region 에니메이션
		public override float PlayRoarAnimation()
		{
			// When CanDoSpecialMove allows the roar, the move starts and the float from
			// HSM_Roar.PlayRoarAnimation is returned; otherwise 0.
			if(CanDoSpecialMove( ESpecialMove.SM_Roar, false )) {
				DoSpecialMove( ESpecialMove.SM_Roar, true );
				return ((HSM_Roar)SpecialMoves[ (int)ESpecialMove.SM_Roar ]).PlayRoarAnimation( );
			}
			return 0f;
		}
		#endregion

		/// <summary>
		/// Replaces HHAIPawn's skeleton emitter with nothing, so a boss removed alive in
		/// OnPreDestroy shows no effect.
		/// </summary>
		public override void PlayTeleportEffect (bool bOut, bool bSound)
		{
			return;
		}
    }
}
