/*
 * Drives the local player's side of a squad game. The controller owns no pawn of its own: it
 * forwards pawn, replication info, team and special-move queries to the squad leader, so switching
 * leaders with NextRemoteController or SwapRemoteController switches everything the player
 * controls. On each fixed tick the local controller runs input, then movement, then AdjustFOV,
 * then the camera position calculation. AdjustFOV measures either the focused actor or every squad
 * member and enemy to choose an orthographic size and a clamp window; LimitViewLocation then keeps
 * the computed position inside that window. The window comes from the current battle zone's
 * boundary, which is set in OnAwake and refreshed by the level manager's pre-start event. Hit and
 * kill notifications become HUD calls.
 */
#region

using System;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Engine.Game;
using Telnolor.Helper;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Network;
using UnityEngine;

#endregion

namespace Telnolor.HiddenHeart
{
    public class HHPlayerController : NxMobilePlayerController
    {
        /// <summary>
        /// Vertical framing offset. ApplyPlayerCameraConfig multiplies this field in place by
        /// HHGame.MakePixelPerfectUnit, so AdjustFOV works with the scaled value, where it lowers
        /// the vertical framing bound.
        /// </summary>
        [NxConfig] public float adjustCamYOffset = 0f;

        /// <summary>
        /// Both widths feed ApplyPlayerCameraConfig as width/1.777777777*0.005, which becomes the
        /// zoom range. With the defaults both give about 4.5, so min and max are equal and the zoom
        /// stays fixed unless the config changes one of them.
        /// </summary>
        [NxConfig] protected float TargetScreenWidth = 1600f;
        [NxConfig] protected float TargetMaxScreenWidth = 1600f;
        [NxConfig] protected float nearClipPlane = 0.3f;
        [NxConfig] protected float farClipPlane = 1000f;
        /// <summary>
        /// Exposed through isOrthoGraphic; nothing in this class reads it.
        /// </summary>
        protected bool orthographic = true;
        /// <summary>
        /// Base camera depth. CalcCamera pulls the camera back further by however much
        /// orthographicSize exceeds minOrthographicSize.
        /// </summary>
        [NxConfig] public float adjustCamZOffset = -2.5f;

        /// <summary>
        /// Recorded once by ApplyPlayerCameraConfig as the starting camera rig position.
        /// </summary>
        public Vector3 DefaultCameraPosition = Vector3.zero;

        /// <summary>
        /// Scratch point for the actor currently being measured in AdjustFOV. A game pawn
        /// contributes its pelvis socket; any other actor contributes its Location.
        /// </summary>
        protected Vector3 cachedCameraLocation;

        /// <summary>
        /// These starting values hold only until ApplyPlayerCameraConfig replaces both from the
        /// configured screen widths.
        /// </summary>
        private float _minOrthographicSize = 3.6f;
        private float _maxOrthographicSize = 4.2f;

        /// <summary>
        /// Only NotifyKilled touches this list in this class; it removes a killed pawn.
        /// </summary>
        protected NxLinkedList<HHGamePawn> SeenPlayers;


        public HHPlayerController()
        {
        }

        /// <summary>
        /// The replication-info type is still declared, but CreatePRI returns null below, so
        /// replication info is read from the remote controller instead.
        /// </summary>
        protected override Type PlayerReplicationInfoClass
        {
            get { return typeof (HHPlayerReplicationInfo); }
        }

        #region Player Properties

        public HHCamera GameCamera { get; protected set; }

        public bool isOrthoGraphic
        {
            get { return orthographic; }
            set { orthographic = value; }
        }

        public HHTeamInfo Team { get; set; }

        public virtual HHTeamHUD MyTeamHUD
        {
            get { return MyHUD as HHTeamHUD; }
        }

        /// <summary>
        /// Resolves through remoteController each time it is read, so it changes as soon as the
        /// squad leader changes.
        /// </summary>
        public HHGamePawn myGamePawn
        {
            get
            {
                if (remoteController != null)
                    return remoteController.myGamePawn;
                return null;
            }
        }

        public HHPlayerReplicationInfo myPRI
        {
            get
            {
                if (remoteController != null)
                {
                    return remoteController.myPRI;
                }
                return null;
            }
        }

        /// <summary>
        /// Reads Squad.SquadLeader on every access. If the squad has no leader, it asks the squad
        /// to pick one first, so reading this property can change squad state. The result is null
        /// when Squad is null or the leader is not an HHAIPlayerController. The setter discards
        /// values, so the leader is the only source.
        /// </summary>
        public virtual HHAIPlayerController remoteController
        {
            get
            {
                if (Squad != null)
                {
                    if (Squad.SquadLeader == null)
                        Squad.PickNewLeader();
                    return Squad.SquadLeader as HHAIPlayerController;
                }
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// When a remote controller exists, both getters return its values. The setters write base
        /// storage, which is only returned while there is no remote controller.
        /// </summary>
        public override NxGamePawn Pawn
        {
            get
            {
                if (remoteController == null)
                {
                    return base.Pawn;
                }
                return remoteController.Pawn;
            }
            set { base.Pawn = value; }
        }

        public override NxPlayerReplicationInfo PlayerReplicationInfo
        {
            get
            {
                if (remoteController == null)
                {
                    return base.PlayerReplicationInfo;
                }
                return remoteController.PlayerReplicationInfo;
            }
            set { base.PlayerReplicationInfo = value; }
        }

        /// <summary>
        /// Smoothed zoom value written by AdjustFOV and copied to the camera on each local tick.
        /// </summary>
        public float orthographicSize { get; set; }
        /// <summary>
        /// Captured once from the camera in InitPlayerCamera. AdjustFOV divides by it to turn the
        /// framed width into an orthographic size.
        /// </summary>
        public float aspect { get; protected set; }

        public NxSquadAI Squad { get; set; }

        public HHGame GameInfo { get; protected set; }

        protected HHLevelManager LevelManager { get; set; }

        /// <summary>
        /// World origin of the active battle zone. The camera boundary corners are offsets from it.
        /// </summary>
        public Vector3 CurrentZoneLocation { get; protected set; }

        #endregion

        public override Type StateMachineBehaviourExClass
        {
            get { return typeof (HHPlayerControllerStateMachine); }
        }

        public override object InitialState
        {
            get { return PlayerWalkingState; }
        }

        /// <summary>
        /// Wires this controller to the world, game and level manager. It also sets the first
        /// camera boundary and subscribes to battle zone events; OnDestroy removes those
        /// subscriptions.
        /// </summary>
        protected override void OnAwake()
        {
            if (audio == null)
            {
                gameObject.AddComponent<AudioSource>();
            }

            gameObject.AddComponent<AudioSource>();

            base.OnAwake();

            // Publishes this instance as the static local controller. OnPreDestroy and OnDestroy
            // set that static back to null.
            if (this.isLocalPlayerController() == true)
            {
                HHNetworkPlayer.LocalPC = this;
            }

            WorldInfo = NxWorldInfo.instance;

            GameInfo = WorldInfo.GameInfo as HHGame;

            LevelManager = NxSingleton<HHLevelManager>.instance;

            // Without a level manager or an active zone creator, the boundary falls back to a box
            // at the origin. Its width is TargetMaxScreenWidth pixel units and its height is
            // 0.5625 of that; for 1600 that is 1600 by 900 before the unit scale.
            if (LevelManager == null || LevelManager.CurrentBattleZoneCreator == null)
            {
                CurrentZoneLocation = Vector3.zero;
                CameraBoundaryLeftBottom = Vector3.zero;
                CameraBoundaryRightTop = new Vector2(TargetMaxScreenWidth*HHGame.MakePixelPerfectUnit,
                    0.5625f*TargetMaxScreenWidth*HHGame.MakePixelPerfectUnit);
            }
            else
            {
                CurrentZoneLocation = LevelManager.CurrentBattleZoneCreator.Location;
                // The zone's camera boundary is scaled into the pixel-perfect unit space used by
                // the camera. OnPreStartBattleZone applies the same formula.
                CameraBoundaryLeftBottom = LevelManager.CurrentBattleZoneCreator.CameraBoundary.min*
                                           HHGame.MakeUU2PixelPerfectUU;
                CameraBoundaryRightTop = LevelManager.CurrentBattleZoneCreator.CameraBoundary.max*
                                         HHGame.MakeUU2PixelPerfectUU;
            }

            if (LevelManager != null)
            {
                LevelManager.OnPreStartBattleZone += OnPreStartBattleZone;
                LevelManager.OnPostStartBattleZone += OnPostStartBattleZone;
            }
        }

        /// <summary>
        /// Restarting, PRI creation and possession are disabled here. The controlled pawn and
        /// replication info come from the squad leader through remoteController.
        /// </summary>
        public override bool CanRestartPlayer()
        {
            return false;
        }

        public override NxPlayerReplicationInfo CreatePRI()
        {
            return null;
        }

        public override NxPlayerReplicationInfo CreatePRI(NetworkViewID PRINetViewID)
        {
           return null;
        }

        public override void OnPreDestroy()
        {
            base.OnPreDestroy();

            HHNetworkPlayer.LocalPC = null;
        }

        /// <summary>
        /// Unsubscribes the handlers that OnAwake added, so the level manager does not call back
        /// into a destroyed controller.
        /// </summary>
        public override void OnDestroy()
        {
            if (LevelManager != null)
            {
                LevelManager.OnPreStartBattleZone -= OnPreStartBattleZone;
                LevelManager.OnPostStartBattleZone -= OnPostStartBattleZone;
            }

            base.OnDestroy();

            HHNetworkPlayer.LocalPC = null;
        }

        /// <summary>
        /// Looks up WorldInfo again only if it is still null, then refreshes GameInfo from it
        /// before the base start runs.
        /// </summary>
        protected override void OnStart()
        {
            if (WorldInfo == null)
            {
                WorldInfo = NxWorldInfo.instance;
            }

            GameInfo = WorldInfo.GameInfo as HHGame;

            base.OnStart();
        }

        /// <summary>
        /// Sight updates are turned off for this controller; see also the observation overrides
        /// below.
        /// </summary>
        protected override void UpdateSight(float deltaTime)
        {
        }

        /// <summary>
        /// Runs once per fixed tick. Only the local controller processes input and camera; every
        /// instance then follows its pawn's location.
        /// </summary>
        protected override void OnFixedUpdate(float deltaTime)
        {
            if (bDeleteMe)
            {
                return;
            }

            // Takes the pawn's time dilation when there is a pawn, otherwise keeps the current
            // value.
            CustomTimeDilation = Pawn != null ? Pawn.CustomTimeDilation : CustomTimeDilation;
            // The incoming delta is replaced with the fixed ONE_FRAME_LENGTH, so input, movement,
            // zoom and camera smoothing advance by the same step each tick.
            deltaTime = ONE_FRAME_LENGTH;

            if (this.isLocalPlayerController() == true)
            {
                if (PlayerInput != null && PlayerInput.enabled == true)
                {
                    PlayerInput.Tick(ONE_FRAME_LENGTH);
                    PlayerInput.PlayerInput(ONE_FRAME_LENGTH);
                }

                PlayerMove(deltaTime);

                if (PlayerCamera != null)
                {
                    // AdjustFOV must run before the camera position calculation: it updates
                    // orthographicSize, the framing extents that CalcCamera lerps toward, and the
                    // ViewLocation limits that LimitViewLocation clamps against.
                    AdjustFOV(deltaTime);

                    PlayerCamera.orthographicSize = orthographicSize;

                    // The current rig position seeds the calculation, so the lerps in CalcCamera
                    // move from where the camera is now instead of jumping.
                    out_cachedLocation = PlayerCameraTransform.position;
                    out_cachedRotation = PlayerCameraTransform.rotation;

                    // Priority order: Focus first, then ViewTarget, then this controller's own
                    // CalcCamera. Whichever path is taken, the result is clamped to the zone
                    // window.
                    if (Focus != null && Focus.CalcCamera(deltaTime, ref out_cachedLocation, ref out_cachedRotation, ref FOVAngle))
                    {
                        out_cachedLocation = LimitViewLocation(out_cachedLocation);
                    }
                    else if (ViewTarget != null && ViewTarget.CalcCamera(deltaTime, ref out_cachedLocation, ref out_cachedRotation, ref FOVAngle))
                    {
                        out_cachedLocation = LimitViewLocation(out_cachedLocation);
                    }
                    else
                    {
                        // The fallback ignores the return value of CalcCamera and always clamps
                        // the result.
                        CalcCamera(deltaTime, ref out_cachedLocation, ref out_cachedRotation, ref FOVAngle);
                        out_cachedLocation = LimitViewLocation(out_cachedLocation);
                    }

                    PlayerCameraTransform.position = out_cachedLocation;
                }

                PlayerInput.Tick(-1f);
            }

            // The controller's own location follows the controlled pawn, so location queries on
            // the controller match the character.
            if (Pawn != null)
                SetLocation(Pawn.Location);
        }



        /// <summary>
        /// The check depends on the HUD type converting to bool; it yields false when MyHUD is not
        /// an HHTeamHUD.
        /// </summary>
        public bool IsReadyHUD
        {
            get
            {
                if (MyHUD as HHTeamHUD)
                {
                    return (MyHUD as HHTeamHUD).IsReady;
                }
                return false;
            }
        }


        public override void Possess(NxGamePawn inPawn, bool bVehicleTransition)
        {
        }

        public override void UnPossess()
        {
        }

        public bool IsDoingASpecialMove()
        {
            return myGamePawn != null && myGamePawn.IsDoingASpecialMove();
        }

        public bool IsDoingSpecialMove(HHGamePawn.ESpecialMove AMove)
        {
            return myGamePawn != null && myGamePawn.IsDoingSpecialMove(AMove);
        }

        /// <summary>
        /// SM_None is always allowed, even without a pawn. Any other move needs a pawn that accepts
        /// it.
        /// </summary>
        public bool CanDoSpecialMove(HHGamePawn.ESpecialMove AMove, bool bForceCheck)
        {
            return AMove == HHGamePawn.ESpecialMove.SM_None || (myGamePawn != null && myGamePawn.CanDoSpecialMove(AMove, bForceCheck));
        }

        public void DoSpecialMove(HHGamePawn.ESpecialMove NewMove, bool bForceMove, HHGamePawn InInteractionPawn,
            int InSpecialMoveFlags)
        {
            // Repeating the move already running with the same interaction pawn bypasses the
            // CanDoSpecialMove check. Nothing happens if myGamePawn is null.
            if (myGamePawn == null)
            {
                return;
            }
            bool bSameMove = myGamePawn.SpecialMove == NewMove && myGamePawn.InteractionPawn == InInteractionPawn;
            if (bForceMove == true || bSameMove == true || CanDoSpecialMove(NewMove, false) == true)
            {
                HHGamePawn.SMStruct SM = myGamePawn.FillSMStructFromParams(NewMove, InInteractionPawn, InSpecialMoveFlags);
                myGamePawn.DoSpecialMoveFromStruct(SM, bForceMove);
            }
        }

        /// <summary>
        /// Only a pawn that is locally controlled and currently in a special move is told to end
        /// it.
        /// </summary>
        public void EndSpecialMove()
        {
            if (IsDoingASpecialMove() == true && myGamePawn != null && myGamePawn.IsLocallyControlled() == true)
            {
                myGamePawn.LocalEndSpecialMove();
            }
        }


        public void SpecialMoveStarted(HHGamePawn.ESpecialMove NewMove)
        {
        }

        public bool CanStunned()
        {
            return myGamePawn != null && myGamePawn.CanStunned();
        }

        public bool IsStunned()
        {
            return myGamePawn != null && myGamePawn.IsStunned();
        }

        public void Stun()
        {
            if (myGamePawn != null)
            {
                myGamePawn.Stun();
            }
        }

        public void RecoveryFromStun()
        {
            if (myGamePawn != null)
            {
                myGamePawn.RecoveryFromStun();
            }
        }


        public virtual bool CanKnockback()
        {
            return myGamePawn != null && myGamePawn.CanKnockback();
        }

        public bool IsKnockback()
        {
            return myGamePawn != null && myGamePawn.IsKnockback();
        }

        public void Knockback(string DamageType, Vector3 Momentum)
        {
            if (myGamePawn != null)
            {
                myGamePawn.Knockback(DamageType, Momentum);
            }
        }

        public bool CanKnockdown()
        {
            return myGamePawn != null && myGamePawn.CanKnockdown();
        }

        public bool IsKnockdown()
        {
            return myGamePawn != null && myGamePawn.IsKnockdown();
        }

        public void Knockdown(string DamageType, Vector3 Momentum)
        {
            if (myGamePawn != null)
            {
                myGamePawn.Knockdown(DamageType, Momentum);
            }
        }

        /// <summary>
        /// The current state cast to the player state machine, or null if it is another type.
        /// CalcCamera and AdjustFOV give that state machine the first chance to handle the camera.
        /// </summary>
        private HHPlayerControllerStateMachine currentSM
        {
            get { return currentState as HHPlayerControllerStateMachine; }
        }

        public float minOrthographicSize
        {
            get { return _minOrthographicSize; }
            protected set { _minOrthographicSize = value; }
        }

        public float maxOrthographicSize
        {
            get { return _maxOrthographicSize; }
            protected set { _maxOrthographicSize = value; }
        }

        /// <summary>
        /// Working values rebuilt by AdjustFOV on every call. The Locataion pairs are the
        /// horizontal and vertical extents to frame. The ViewLocation pairs are the allowed
        /// camera-centre range inside the zone.
        /// </summary>
        public float maxCollisionRadius { get; set; }
        public float maxCollisionHeight { get; set; }
        public float minLocataion { get; set; }
        public float maxLocataion { get; set; }

        public float minVertLocataion { get; set; }
        public float maxVertLocataion { get; set; }

        public float ViewLocationMin { get; set; }
        public float ViewLocationMax { get; set; }
        public float ViewVertLocationMin { get; set; }
        public float ViewVertLocationMax { get; set; }
        /// <summary>
        /// Zone-relative corners of the camera boundary, set in OnAwake and OnPreStartBattleZone.
        /// </summary>
        public Vector2 CameraBoundaryLeftBottom { get; set; }
        public Vector2 CameraBoundaryRightTop { get; set; }

        /// <summary>
        /// Clamps only x and y to the window from AdjustFOV; z passes through unchanged.
        /// </summary>
        public Vector3 LimitViewLocation(Vector3 ViewLocation)
        {
            ViewLocation.x = Mathf.Clamp(ViewLocation.x, ViewLocationMin, ViewLocationMax);
            ViewLocation.y = Mathf.Clamp(ViewLocation.y, ViewVertLocationMin, ViewVertLocationMax);
            return ViewLocation;
        }

        public override bool CalcCamera(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot,
            ref float out_FOV)
        {
            // If the current state machine produces the camera itself, its result is used as is.
            if (currentSM != null && currentSM.CalcCamera(fDeltaTime, ref out_CamLoc, ref out_CamRot, ref out_FOV))
            {
                return true;
            }
            // Eases toward the centre of the framed extents, with separate rates on each axis. For
            // example, extents 2..12 give a target x of 7, and each call closes deltaTime*1.5 of
            // the remaining gap.
            out_CamLoc.x = Mathf.Lerp(out_CamLoc.x, minLocataion + (maxLocataion - minLocataion) * 0.5f, fDeltaTime * 1.5f);
            out_CamLoc.y = Mathf.Lerp(out_CamLoc.y, minVertLocataion + (maxVertLocataion - minVertLocataion) * 0.5f, fDeltaTime * 1.2f);
            // For example, adjustCamZOffset -2.5, minOrthographicSize 4.5 and orthographicSize 5.0
            // give z = -3.0.
            out_CamLoc.z = adjustCamZOffset - (orthographicSize - minOrthographicSize);
            return true;
        }

        /// <summary>
        /// Computes the region to frame and eases the zoom toward it, then derives the
        /// camera-centre limits for the current zone.
        /// </summary>
        protected override void AdjustFOV(float DeltaTime)
        {
            // A state machine that handles the zoom skips all of this, including the limit update,
            // so the previous limits stay in force.
            if (currentSM != null && currentSM.AdjustFOV(DeltaTime, minOrthographicSize, maxOrthographicSize) == true)
            {
                return;
            }

            // The vertical extents start from a baseline built from the minimum size. Each framed
            // actor can only widen them.
            minVertLocataion = minOrthographicSize - adjustCamYOffset;
            maxVertLocataion = minOrthographicSize;

            maxCollisionRadius = 0.0f;
            maxCollisionHeight = 0.0f;

            // A single Focus or ViewTarget actor overrides squad-wide framing.
            NxActor OtherActor = Focus != null ? Focus : ViewTarget;

            if (OtherActor != null)
            {
                HHGamePawn FocusedPawn = OtherActor as HHGamePawn;

                cachedCameraLocation = FocusedPawn != null ? FocusedPawn.PelvisSocketLocation : OtherActor.Location;

                Bounds NxBounds = OtherActor.actorBounds;

                if (NxBounds.extents.x > maxCollisionRadius)
                {
                    maxCollisionRadius = NxBounds.extents.x;
                }
                if (NxBounds.size.y > maxCollisionHeight)
                {
                    maxCollisionHeight = NxBounds.size.y;
                }
                minLocataion = cachedCameraLocation.x - NxBounds.extents.x;
                maxLocataion = cachedCameraLocation.x + NxBounds.extents.x;

                // The bottom is the actor's own Location minus HHTeamGame.Unit100. The top is the
                // measured point plus the bounds height.
                if (OtherActor.Location.y - HHTeamGame.Unit100 < minVertLocataion)
                {
                    minVertLocataion = OtherActor.Location.y - HHTeamGame.Unit100;
                }
                if (cachedCameraLocation.y + NxBounds.size.y > maxVertLocataion)
                {
                    maxVertLocataion = cachedCameraLocation.y + NxBounds.size.y;
                }
            }
            else
            {
                // Sentinels that the first measured point replaces. With no squad or no members
                // they stay in place: the horizontal width is then negative, so the vertical
                // half-height decides the zoom, and CalcCamera's midpoint target works out to x =
                // 0.
                minLocataion = 100000.0f;
                maxLocataion = -100000.0f;

                // Walks the squad's linked member list and includes each member's pawn and each
                // member's current enemy.
                for (NxAIController c = Squad != null ? Squad.SquadMembers : null; c != null; c = c.NextSquadMember)
                {
                    if (c.Pawn != null)
                    {
                        Bounds NxBounds = c.Pawn.actorBounds;

                        if (NxBounds.extents.x > maxCollisionRadius)
                        {
                            maxCollisionRadius = NxBounds.extents.x;
                        }

                        HHGamePawn FocusedPawn = c.Pawn as HHGamePawn;
                        cachedCameraLocation = FocusedPawn != null ? FocusedPawn.PelvisSocketLocation : c.Pawn.Location;

                        if (cachedCameraLocation.x - NxBounds.extents.x < minLocataion)
                        {
                            minLocataion = cachedCameraLocation.x - NxBounds.extents.x;
                        }
                        if (cachedCameraLocation.x + NxBounds.extents.x > maxLocataion)
                        {
                            maxLocataion = cachedCameraLocation.x + NxBounds.extents.x;
                        }

                        if (c.Pawn.Location.y - HHTeamGame.Unit100 < minVertLocataion)
                        {
                            minVertLocataion = c.Pawn.Location.y - HHTeamGame.Unit100;
                        }
                        if (cachedCameraLocation.y + NxBounds.size.y > maxVertLocataion)
                        {
                            maxVertLocataion = cachedCameraLocation.y + NxBounds.size.y;
                        }
                    }

                    // An enemy widens the horizontal extents by its centre point only. Its width
                    // enters later through maxCollisionRadius, which pads both sides.
                    if (c.Enemy != null)
                    {
                        Bounds NxBounds = c.Enemy.actorBounds;

                        if (NxBounds.extents.x > maxCollisionRadius)
                        {
                            maxCollisionRadius = NxBounds.extents.x;
                        }

                        HHGamePawn FocusedPawn = c.Enemy as HHGamePawn;
                        cachedCameraLocation = FocusedPawn != null ? FocusedPawn.PelvisSocketLocation : c.Enemy.Location;

                        if (cachedCameraLocation.x < minLocataion)
                        {
                            minLocataion = cachedCameraLocation.x;
                        }
                        if (cachedCameraLocation.x > maxLocataion)
                        {
                            maxLocataion = cachedCameraLocation.x;
                        }

                        if (c.Enemy.Location.y - HHTeamGame.Unit100 < minVertLocataion)
                        {
                            minVertLocataion = c.Enemy.Location.y - HHTeamGame.Unit100;
                        }
                        if (cachedCameraLocation.y + NxBounds.size.y > maxVertLocataion)
                        {
                            maxVertLocataion = cachedCameraLocation.y + NxBounds.size.y;
                        }
                    }
                }
            }

            // The largest half-width seen is added to both sides as padding.
            minLocataion -= maxCollisionRadius;
            maxLocataion += maxCollisionRadius;

            // Eases toward the larger of (half the width divided by aspect) and (half the height),
            // clamped to the zoom range. For example, with aspect 2, width 10 and height 6, the
            // candidates are 2.5 and 3; with a range of 4.5..6 the target becomes 4.5.
            orthographicSize =
                Mathf.Lerp(orthographicSize,
                    Mathf.Clamp(
                        Mathf.Max((maxLocataion - minLocataion)*0.5f/aspect, (maxVertLocataion - minVertLocataion)*0.5f),
                        minOrthographicSize, maxOrthographicSize), DeltaTime*1.25f);

            // In squad framing the bottom offset is applied after the zoom is computed, so it
            // moves CalcCamera's target but does not affect the size.
            if (OtherActor == null)
            {
                minVertLocataion -= adjustCamYOffset;
            }

            // The camera centre must stay at least half a view width inside each side of the zone
            // boundary.
            float CameraHalfWidth = orthographicSize*aspect;

            ViewLocationMin = CurrentZoneLocation.x + CameraBoundaryLeftBottom.x + CameraHalfWidth;
            ViewLocationMax = CurrentZoneLocation.x + CameraBoundaryRightTop.x - CameraHalfWidth;

            // When the zone is narrower than the view, the bounds are swapped so the clamp still
            // gets min <= max. For example, zone x 0..8 with half-width 4.5 gives 4.5..3.5, which
            // becomes 3.5..4.5.
            if (ViewLocationMin > ViewLocationMax)
            {
                ViewLocationMin = ViewLocationMax;
                ViewLocationMax = CurrentZoneLocation.x + CameraBoundaryLeftBottom.x + CameraHalfWidth;
            }

            // Vertically, orthographicSize itself is the half-height, and a too-short zone is
            // swapped the same way.
            ViewVertLocationMin = CurrentZoneLocation.y + CameraBoundaryLeftBottom.y + orthographicSize;
            ViewVertLocationMax = CurrentZoneLocation.y + CameraBoundaryRightTop.y - orthographicSize;

            if (ViewVertLocationMin > ViewVertLocationMax)
            {
                ViewVertLocationMin = ViewVertLocationMax;
                ViewVertLocationMax = CurrentZoneLocation.y + CameraBoundaryLeftBottom.y + orthographicSize;
            }
        }

        /// <summary>
        /// Runs only for the controller that isMine reports as this client's. It sets up the rig,
        /// caches the camera globally and points input at it.
        /// </summary>
        protected override void InitPlayerCamera()
        {
            if (isMine == false)
            {
                return;
            }

            base.InitPlayerCamera();

            aspect = PlayerCamera.aspect;

            GameCamera = PlayerCamera.GetComponent<HHCamera>();
            ApplyPlayerCameraConfig();

            // Static caches of the scene camera and its rig transform for other code.
            NxGameInfo.cacheSceneCamera = PlayerCamera;
            HHTeamGame.cacheSceneCameraTransform = PlayerCameraTransform;

            if (PlayerInput != null)
            {
                PlayerInput.CurCamera = PlayerCamera;
            }
        }


        protected HHCameraShake ViewShakeHelper { get; set; }

        /// <summary>
        /// Sets the zoom range, clip planes and starting position, and places the camera under a
        /// new rig object that all later camera moves go through.
        /// </summary>
        protected virtual void ApplyPlayerCameraConfig()
        {
            if (PlayerCamera != null)
            {
                if (GameInfo == null)
                {
                    GameInfo = WorldInfo.GameInfo as HHGame;
                }
                // For example, 1600/1.777777777*0.005 is about 4.5, which becomes both the current
                // and the minimum size.
                orthographicSize = TargetScreenWidth/1.777777777f*0.005f;
                minOrthographicSize = orthographicSize;
                maxOrthographicSize = TargetMaxScreenWidth/1.777777777f*0.005f;
                PlayerCamera.orthographicSize = orthographicSize;
                PlayerCamera.nearClipPlane = nearClipPlane;
                PlayerCamera.farClipPlane = farClipPlane;

                Vector3 CamLocation = Vector3.zero;
                adjustCamYOffset *= HHGame.MakePixelPerfectUnit;
                // The starting x is half the target width in pixel units. The starting y is one
                // orthographic half-height plus the scaled vertical offset.
                CamLocation.x = 0.5f*TargetScreenWidth*HHGame.MakePixelPerfectUnit;
                CamLocation.y = orthographicSize + adjustCamYOffset;
                CamLocation.z = adjustCamZOffset;

                // The camera is zeroed under a new parent, so moving PlayerCameraTransform moves
                // the camera by the same amount.
                var PlayerCameraGO = new GameObject("PlayerCamera");
                PlayerCameraTransform = PlayerCameraGO.transform;
                PlayerCamera.transform.parent = PlayerCameraTransform;
                PlayerCamera.transform.position = Vector3.zero;
                PlayerCamera.transform.localPosition = Vector3.zero;
                PlayerCameraTransform.position = CamLocation;

                DefaultCameraPosition = CamLocation;

                // Shake comes from the HHCamera component, if there is one, and is reset on setup.
                ViewShakeHelper = GameCamera != null ? GameCamera.CameraShake : null;

                if (ViewShakeHelper != null)
                {
                    ViewShakeHelper.Reset();
                }
            }
        }

        public override void UpdateRotation(float DeltaTime)
        {
        }


        /// <summary>
        /// Plays a screen flash whose colour, strength, on and off durations and loop count come
        /// from the damage type's settings. It plays only when bFlashlight is true for that type
        /// and an HHCamera instance exists.
        /// </summary>
        protected override void DamageShake(int Damage, string damageType)
        {
            if (WorldInfo.GetDamageTypeValue<bool>(damageType, "bFlashlight") == true)
            {
                Color FlashColor = WorldInfo.GetDamageTypeValue<Color>(damageType, "FlashLineColor");
                float FlashStrength = WorldInfo.GetDamageTypeValue<float>(damageType, "FlashStrength");
                float FlashDrationOn = WorldInfo.GetDamageTypeValue<float>(damageType, "FlashDrationOn");
                float FlashDurationOff = WorldInfo.GetDamageTypeValue<float>(damageType, "FlashDurationOff");
                int FlashLoopCount = WorldInfo.GetDamageTypeValue<int>(damageType, "FlashLoopCount");

                if (HHCamera.instance != null)
                {
                    HHCamera.instance.PlayFlash(this, FlashColor, FlashStrength, FlashDrationOn, FlashDurationOff,
                        FlashLoopCount);
                }
            }
        }

        protected override void DamageShake(int Damage, NxDamageType damageType)
        {
        }

        public override void ViewShake(ref Vector3 out_ViewLocation, float DeltaTime)
        {
        }

        public override void ViewShake(ref Vector3 out_ViewLocation, ref Vector3 out_ViewRotation, float DeltaTime)
        {
        }

        /// <summary>
        /// Points input at the new target's transform, or at this controller's own transform for
        /// null. It then notifies the old target before the field changes and the new target after.
        /// </summary>
        public override void SetViewTarget(NxActor newViewTarget)
        {
            if (PlayerInput != null && PlayerInput.enabled == true)
            {
                if (newViewTarget != null)
                {
                    PlayerInput.SetViewTarget(newViewTarget.gameObject.transform);
                }
                else
                {
                    PlayerInput.SetViewTarget(gameObject.transform);
                }
            }

            if (ViewTarget != null)
                ViewTarget.EndViewTarget(this);

            ViewTarget = newViewTarget;

            if (ViewTarget != null)
                ViewTarget.BecomeViewTarget(this);
        }

        /// <summary>
        /// The size written here holds only until the next local fixed tick, which copies
        /// orthographicSize back onto the camera. For example, a regionHeight of 9 gives a size of
        /// 4.5.
        /// </summary>
        protected void OrthoZoom(Vector2 center, float regionHeight)
        {
            PlayerCameraTransform.position = new Vector3(center.x, center.y, -2.5f);

            PlayerCamera.orthographicSize = regionHeight*0.5f;
        }

        /// <summary>
        /// Handled only for game pawns while a team HUD exists. A boss gets the boss death display;
        /// any other pawn gets the normal one. Overlays for the pawn are removed either way.
        /// </summary>
        public override void NotifyKilled(NxController Killer, NxController Killed, NxGamePawn KilledPawn, string damageType)
        {
            HHGamePawn p = KilledPawn as HHGamePawn;

            if (p != null && MyTeamHUD != null)
            {
                SeenPlayers = SeenPlayers.Remove(p);

                if (p.IsBoss == true)
                {
                    MyTeamHUD.DiedBoss(p);
                }
                else
                {
                    MyTeamHUD.Died(p);
                }

                MyTeamHUD.RemoveActiveRenderOverlays(KilledPawn);
            }
        }

        /// <summary>
        /// Each hit notification chooses a HUD damage category. Hits on a pawn of the same team use
        /// the FromSibling variant.
        /// </summary>
        public void NotifyTakeHit(NxGamePawn injured, NxController InstigatedBy, Vector3 HitLocation, int Damage,
            string damageType, Vector3 Momentum, bool bDamageAbsorbRateWhenDuringSkill)
        {
            MyTeamHUD.DisplayHit(HitLocation, Damage, damageType, Momentum,
                IsSameTeam(injured) == true
                    ? HUDDamageType.EHUDDamageType.NormalDamageFromSibling
                    : HUDDamageType.EHUDDamageType.NormalDamage, bDamageAbsorbRateWhenDuringSkill);
        }

        public void NotifyTakeSkillHit(NxGamePawn injured, NxController InstigatedBy, Vector3 HitLocation, int Damage,
            string damageType, Vector3 Momentum, bool bDamageAbsorbRateWhenDuringSkill)
        {
            MyTeamHUD.DisplayHit(HitLocation, Damage, damageType, Momentum,
                IsSameTeam(injured) == true
                    ? HUDDamageType.EHUDDamageType.SkillDamageFromSibling
                    : HUDDamageType.EHUDDamageType.SkillDamage, bDamageAbsorbRateWhenDuringSkill);
        }

        public void NotifyTakeSkillCriticalHit(NxGamePawn injured, NxController InstigatedBy, Vector3 HitLocation,
            int Damage, string damageType, Vector3 Momentum, bool bDamageAbsorbRateWhenDuringSkill)
        {
            MyTeamHUD.DisplayHit(HitLocation, Damage, damageType, Momentum,
                IsSameTeam(injured) == true
                    ? HUDDamageType.EHUDDamageType.SkillCriticalFromSibling
                    : HUDDamageType.EHUDDamageType.SkillCritical, bDamageAbsorbRateWhenDuringSkill);
        }

        /// <summary>
        /// Evades and recoveries show with an upward direction and with no absorb-rate flag; an
        /// evade also shows zero damage.
        /// </summary>
        public void NotifyEvadeHit(NxGamePawn injured, NxController InstigatedBy, Vector3 HitLocation,
            string damageType)
        {
            MyTeamHUD.DisplayHit(HitLocation, 0, damageType, Vector3.up, HUDDamageType.EHUDDamageType.Evade, false);
        }

        public void NotifyRecovery(NxGamePawn injured, NxController InstigatedBy, Vector3 HitLocation, int Damage,
            string damageType)
        {
            MyTeamHUD.DisplayHit(HitLocation, Damage, damageType, Vector3.up,
                HUDDamageType.EHUDDamageType.Recovery, false);
        }

        public void NotifyCriticalHit(NxGamePawn injured, NxController InstigatedBy, Vector3 HitLocation, int Damage,
            string damageType, Vector3 Momentum, bool bDamageAbsorbRateWhenDuringSkill)
        {
            MyTeamHUD.DisplayHit(HitLocation, Damage, damageType, Momentum,
                IsSameTeam(injured) == true
                    ? HUDDamageType.EHUDDamageType.CriticalFromSibling
                    : HUDDamageType.EHUDDamageType.Critical, bDamageAbsorbRateWhenDuringSkill);
        }

        public virtual void NotifyBossPawnSpawned(NxController BossController)
        {
        }


        /// <summary>
        /// Ensures there is an input component and binds it to this controller. For mobile input it
        /// then registers the required input groups, activates the first one and initializes the
        /// zones.
        /// </summary>
        protected override void InitInputSystem()
        {
            if (PlayerInput == null)
            {
                PlayerInput = gameObject.AddComponent<NxMobilePlayerInput>();
            }

            if (PlayerInput != null)
            {
                PlayerInput.Controller = this;

                PlayerInput.enabled = true;
                MPI = PlayerInput as NxMobilePlayerInput;

                if (MPI != null)
                {
                    // NOTE: Initialize MobileInputGroups and Associate Zones
                    if (RequireMobileInputGroups != null)
                    {
                        // Only groups not already present are added. Each zone name is resolved,
                        // or created, through FindorAddZone, and null zones are left out of the
                        // group.
                        for (int i = 0, iMax = RequireMobileInputGroups.Length; i < iMax; ++i)
                        {
                            RequieMobileInputGroup Group = RequireMobileInputGroups[i];

                            if (MPI.MobileInputGroupsContains(Group.GroupName) == false)
                            {
                                NxMobilePlayerInput.MobileInputGroup NewMobileInputGroup =
                                    new NxMobilePlayerInput.MobileInputGroup();
                                NewMobileInputGroup.GroupName = Group.GroupName;

                                for (int j = 0, jMax = Group.AssociatedZoneNames != null ? Group.AssociatedZoneNames.Length : 0;
                                    j < jMax;
                                    ++j)
                                {
                                    NxMobileInputZone Zone = MPI.FindorAddZone(Group.AssociatedZoneNames[j]);

                                    if (Zone != null)
                                    {
                                        NewMobileInputGroup.AssociatedZones.Add(Zone);
                                    }
                                }

                                MPI.MobileInputGroups.Add(NewMobileInputGroup);
                            }
                        }

                        // Expects at least one required group, since entry 0 is activated whenever
                        // the array is non-null.
                        MPI.ActivateInputGroup(RequireMobileInputGroups[0].GroupName);
                    }

                    MPI.InitializeInputZones(true);
                }
            }
        }

        #region Console Commands

        [NxConsoleCommand]
        public void InputGroup(string GroupName)
        {
            ActivateInputGroup(GroupName);
        }

        #endregion

        public bool ReachedDestination()
        {
            if (Pawn != null)
                return Pawn.ReachedDestination(DestinationLocation, DestinationLocation, MoveTarget, false);
            return false;
        }

        #region Console Commands

        [NxConsoleCommand]
        protected void HUDEnabled(bool isEnabled)
        {
            HHGameHUDHelper.HUDEnabled(isEnabled);
        }

        #endregion

        #region Observation

        /// <summary>
        /// Any live player pawn counts as seen, with no line-of-sight test. Enemy finding and sight
        /// reactions are turned off for this controller.
        /// </summary>
        public override bool SeePawn(NxGamePawn Other, bool bMaySkipChecks)
        {
            return Other != null && !Other.bDeleteMe && Other.bIsPlayer;
        }

        public override bool ShouldCheckVisibilityOf(NxController C)
        {
            return C != null && C.Pawn != null && C.Pawn && C.bIsPlayer;
        }

        protected override NxActor FindEnemy()
        {
            return null;
        }

        public override void EnemyNotVisible()
        {
        }

        public override void SeeMonster(NxGamePawn Seen)
        {
        }

        public override void SeePlayer(NxGamePawn Seen)
        {
        }

        public override void SetEnemy(NxGamePawn newEnemy)
        {
        }

        /// <summary>
        /// Pushes the end-of-zone state. BattlezoneMoved pops it once the next zone is in place.
        /// </summary>
        public virtual void HasBattlezoneEnded()
        {
            PushState(HHGameStateMachine.EHHGameState.BattlezoneEnd);
        }

        public virtual void BattlezoneMoved(bool bBossZone)
        {
            if (IsInState(HHGameStateMachine.EHHGameState.BattlezoneEnd) == true)
            {
                currentState.PopState();
            }

            // The boss intro state is pushed only once, even if several moves report a boss zone.
            if (bBossZone == true && IsInState(HHGameStateMachine.EHHGameState.BossSpawnScene) == false)
            {
                PushState(HHGameStateMachine.EHHGameState.BossSpawnScene);
            }
        }

        /// <summary>
        /// Moves the camera window to the zone about to start, with the same scaling as OnAwake.
        /// AdjustFOV uses the new limits from the next tick.
        /// </summary>
        protected virtual void OnPreStartBattleZone(HHLevelZoneCreator ZoneCreator)
        {
            if (ZoneCreator == null)
            {
                return;
            }

            CurrentZoneLocation = ZoneCreator.Location;
            CameraBoundaryLeftBottom = ZoneCreator.CameraBoundary.min*HHGame.MakeUU2PixelPerfectUU;
            CameraBoundaryRightTop = ZoneCreator.CameraBoundary.max*HHGame.MakeUU2PixelPerfectUU;
        }

        protected virtual void OnPostStartBattleZone(HHLevelZoneCreator ZoneCreator)
        {
        }
        #endregion

        public virtual bool bCanMovable
        {
            get
            {
                if (myGamePawn != null)
                    return myGamePawn.bCanMovable;
                return false;
            }
        }

        /// <summary>
        /// SetLeader must run first: remoteController and myGamePawn are read from the squad
        /// leader, so the selection sound, the view target and the walking state then apply to the
        /// new pawn.
        /// </summary>
        public virtual void RemoteControllerChanged(HHAIPlayerController newController)
        {
            if (newController != null) {
                remoteController.Squad.SetLeader(newController);
                if ( myGamePawn != null )
                {
                    myGamePawn.PlaySelectionSound();
                }
            }

            if (myGamePawn != null && myGamePawn.Health > 0)
            {
                SetViewTarget(myGamePawn);
            }

            
            if (myGamePawn != null && myGamePawn.Health > 0)
                GotoState(PlayerWalkingState);
        }

        /// <summary>
        /// Cycles forward from the current leader, wrapping to the head of the list. It skips
        /// entries that are not HHAIPlayerController, are dead, or have no pawn with health above
        /// zero. For example, with members A (current), B (dead) and C, it selects C.
        /// </summary>
        public virtual bool NextRemoteController()
        {
            if (remoteController == null || remoteController.Squad == null)
                return false;

            NxAIController ac = remoteController.NextSquadMember ?? remoteController.Squad.SquadMembers;
            while (ac != null)
            {
                // Coming back round to the current leader means no other member qualifies, so
                // nothing changes.
                if (ac == remoteController)
                    return false;
                HHAIPlayerController c = ac as HHAIPlayerController;

                if (c == null || ac.IsDead() == true || ac.Pawn == null
                    || ac.Pawn.Health <= 0)
                {
                    ac = ac.NextSquadMember;
                    if (ac == null)
                        ac = remoteController.Squad.SquadMembers;
                    continue;
                }

                RemoteControllerChanged(c);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A linear scan for a living member in the given slot. It returns true if one is found,
        /// even when that member is already the leader, and then makes no change.
        /// </summary>
        public virtual bool SwapRemoteController(int slotIndex)
        {
            if (remoteController == null || remoteController.Squad == null)
                return false;

            NxAIController ac = remoteController.Squad.SquadMembers;
            while (ac != null)
            {
                var c = ac as HHAIPlayerController;

                if (c == null || c.GetSlotIndex() != slotIndex || ac.IsDead() == true || ac.Pawn == null
                    || ac.Pawn.Health <= 0)
                {
                    ac = ac.NextSquadMember;
                    continue;
                }

                if (remoteController != ac)
                {
                    RemoteControllerChanged(c);
                }

                return true;
            }


            return false;
        }

        /// <summary>
        /// Team lookups go to the remote controller first, then the cached HHTeamInfo, then the
        /// base.
        /// </summary>
        public override byte GetTeamNum()
        {
            if (remoteController != null)
            {
                return remoteController.GetTeamNum();
            }
            if (Team != null)
                return Team.GetTeamNum();
            return base.GetTeamNum();
        }

        public override NxTeamInfo GetTeam()
        {
            if (remoteController != null)
            {
                return remoteController.GetTeam();
            }
            if (Team != null)
                return Team.GetTeam();
            return base.GetTeam();
        }

        /// <summary>
        /// Team becomes null when the new team is not an HHTeamInfo.
        /// </summary>
        public override void SetTeam(NxTeamInfo newTeam)
        {
            base.SetTeam(newTeam);

            Team = newTeam as HHTeamInfo;
        }

        #region Mobile Gesture

        /// <summary>
        /// Each gesture command is passed to the current state only when that state is an
        /// HHPlayerControllerStateMachine.
        /// </summary>
        [NxConsoleCommand]
        protected void Gesture_U2()
        {
            if (currentState as HHPlayerControllerStateMachine)
            {
                (currentState as HHPlayerControllerStateMachine).Gesture(EGesture.EGesture_U2);
            }
        }

        [NxConsoleCommand]
        protected void Gesture_U()
        {
            if (currentState as HHPlayerControllerStateMachine)
            {
                (currentState as HHPlayerControllerStateMachine).Gesture(EGesture.EGesture_U);
            }
        }

        [NxConsoleCommand]
        protected void Gesture_X()
        {
            if (currentState as HHPlayerControllerStateMachine)
            {
                (currentState as HHPlayerControllerStateMachine).Gesture(EGesture.EGesture_X);
            }
        }

        [NxConsoleCommand]
        protected void Gesture_Z()
        {
            if (currentState as HHPlayerControllerStateMachine)
            {
                (currentState as HHPlayerControllerStateMachine).Gesture(EGesture.EGesture_Z);
            }
        }

        [NxConsoleCommand]
        protected void Gesture_T()
        {
            if (currentState as HHPlayerControllerStateMachine)
            {
                (currentState as HHPlayerControllerStateMachine).Gesture(EGesture.EGesture_T);
            }
        }

        [NxConsoleCommand]
        protected void Gesture_O()
        {
            if (currentState as HHPlayerControllerStateMachine)
            {
                (currentState as HHPlayerControllerStateMachine).Gesture(EGesture.EGesture_O);
            }
        }

        #endregion

        /// <summary>
        /// Counts the box on the HUD only when its UID is nonzero and a team HUD exists.
        /// </summary>
        public void AnnouncePickup(HHTreasureBoxInventory Inv)
        {
            if (Inv != null && Inv.TreasureBoxUID != 0 && MyTeamHUD != null)
            {
                MyTeamHUD.AddTreasureBoxCount(Inv.TreasureBoxUID);
            }
        }

    }
}
