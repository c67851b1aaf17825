/*
 * Human arena player controller that frames the whole fight in an orthographic camera and can take
 * over an AI teammate's pawn. AdjustFOV measures a horizontal and vertical extent, either around
 * the Focus or ViewTarget actor or across every pawn still in the world. It pads that extent by
 * the widest collision radius, eases the orthographic size towards a size that fits it, and
 * derives camera limits from the zone's camera boundary. CalcCamera then eases the camera towards
 * the centre of that extent. Both methods first let the current arena state machine handle the
 * work and stop if it does. RemoteControllerChanged hands the pawn, replication info and squad
 * leadership to the chosen AI controller.
 */
using System;
using UnityEngine;
using Telnolor.Network;
using Telnolor.Helper;
using Telnolor.Engine;
using Telnolor.Core;
using Telnolor.HiddenHeart;

namespace Telnolor.QuariTra
{
	public class HHArenaPlayerController : HHPlayerController
	{

		private HHAIPlayerController _remoteController;
		public override System.Type StateMachineBehaviourExClass
		{
			get{return typeof(HHArenaPlayerControllerStateMachine);}
		}

		public override HHAIPlayerController remoteController
		{
			get { return _remoteController;}
			set {_remoteController = value;}
		}

        /// <summary>
        /// Null whenever the current state is not the arena state machine, and then the default
        /// camera logic runs.
        /// </summary>
        private HHArenaPlayerControllerStateMachine currentSM
        {
            get{return currentState as HHArenaPlayerControllerStateMachine;}
        }

		public override void SeePlayer(NxGamePawn Seen)
		{
            HHGamePawn gamePawn = Seen as HHGamePawn;
            // Each pawn gets one alliance circle, whose radius is the pawn's 2D collision width,
            // tinted with its team colour.
            if (gamePawn == null || MyTeamHUD == null || SeenPlayers.Contains(gamePawn))
				return;
            SeenPlayers = SeenPlayers.AddUnique(gamePawn);
			gamePawn.AllianceIndicator = MyTeamHUD.SetAlianceCircle(gamePawn, gamePawn.CollisionSize2D.x / 1f,  gamePawn.GetTeam().TeamColor);
		}


        public override bool CalcCamera(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV)
        {
            if(currentSM != null && currentSM.CalcCamera(fDeltaTime, ref out_CamLoc, ref out_CamRot, ref out_FOV))
                return true;

            // Mathf.Lerp clamps t to 0..1, so each frame the camera closes a deltaTime fraction of
            // the gap to the centre; at 60 fps that is about 1/60 of the remaining distance per
            // frame.
            out_CamLoc.x = Mathf.Lerp(out_CamLoc.x, minLocataion + (maxLocataion - minLocataion) * 0.5f, fDeltaTime);
            out_CamLoc.y = Mathf.Lerp(out_CamLoc.y, minVertLocataion + (maxVertLocataion - minVertLocataion) * 0.5f, fDeltaTime);
            // Z moves back one unit for each unit of zoom above the minimum; at the minimum size z
            // equals adjustCamZOffset.
            out_CamLoc.z = adjustCamZOffset - (orthographicSize - minOrthographicSize);
            return true;
        }

        protected override void AdjustFOV(float DeltaTime)
        {
            if(currentSM != null && currentSM.AdjustFOV(DeltaTime, minOrthographicSize, maxOrthographicSize))
                return;

            // Vertical limits start from a band below the minimum size, so the framed height
            // starts at adjustCamYOffset and only grows.
            minVertLocataion = minOrthographicSize - adjustCamYOffset;
            maxVertLocataion = minOrthographicSize;


            // Reset every frame so the padding follows the current largest actor.
            maxCollisionRadius = 0;
            maxCollisionHeight = 0;
            NxActor Best = Focus ?? ViewTarget;
            if (Best != null)
            {
                HHGamePawn gamePawn = Best as HHGamePawn;
                // The pelvis socket is used as the framing point for game pawns; other actors use
                // their location.
                cachedCameraLocation = (gamePawn != null) ? gamePawn.PelvisSocketLocation : Best.Location;

                Bounds bbox = Best.actorBounds;
                if (bbox.extents.x > maxCollisionRadius)
                    maxCollisionRadius = bbox.extents.x;
                if (bbox.size.y > maxCollisionHeight)
                    maxCollisionHeight = bbox.size.y;

                minLocataion = cachedCameraLocation.x - bbox.extents.x;
                maxLocataion = cachedCameraLocation.x + bbox.extents.x;

                // The bottom edge reaches Unit100 below the actor's location, leaving room under
                // its feet.
                if (Best.Location.y - HHTeamGame.Unit100 < minVertLocataion)
                    minVertLocataion = Best.Location.y - HHTeamGame.Unit100;
                if (cachedCameraLocation.y + bbox.size.y > maxVertLocataion)
                    maxVertLocataion = cachedCameraLocation.y + bbox.size.y;
            }
            else
            {
               // Opposite sentinels let the first pawn set both edges; if no pawn is in the world,
               // min stays above max and the vertical term decides the size.
               minLocataion = 100000f;
               maxLocataion = -100000f;
                for (NxGamePawn nowPawn = NxGamePawn.AllPawns; nowPawn != null; nowPawn = nowPawn.NextPawn)
                {
                    if (nowPawn.AtOutsideOfWorld())
                        continue;
                    Bounds bbox = nowPawn.actorBounds;

                    if (bbox.extents.x > maxCollisionRadius)
                        maxCollisionRadius = bbox.extents.x;

                    HHGamePawn gamePawn = nowPawn as HHGamePawn;
                    cachedCameraLocation = (gamePawn != null) ? gamePawn.PelvisSocketLocation : nowPawn.Location;

                    if (cachedCameraLocation.x - bbox.extents.x < minLocataion)
                        minLocataion = cachedCameraLocation.x - bbox.extents.x;
                    if (cachedCameraLocation.x + bbox.extents.x > maxLocataion)
                        maxLocataion = cachedCameraLocation.x + bbox.extents.x;

                    if (nowPawn.Location.y - HHTeamGame.Unit100 < minVertLocataion)
                        minVertLocataion = nowPawn.Location.y - HHTeamGame.Unit100;
                    if (cachedCameraLocation.y + bbox.size.y > maxVertLocataion)
                        maxVertLocataion = cachedCameraLocation.y + bbox.size.y;
                }
            }

            // Both sides are padded by the widest half-extent found, on top of each pawn's own
            // extent.
            minLocataion -= maxCollisionRadius;
            maxLocataion += maxCollisionRadius;

            // The target size is the larger of half the width divided by aspect and half the
            // height, clamped to the allowed range. Example: width 20, aspect 2, height 8 give
            // max(5, 4) = 5 before clamping and easing.
            orthographicSize = Mathf.Lerp(orthographicSize, 
                Mathf.Clamp( Mathf.Max((maxLocataion - minLocataion)  * 0.5f / aspect, (maxVertLocataion  - minVertLocataion) * 0.5f), minOrthographicSize, maxOrthographicSize), DeltaTime);

            float OrthographicX = orthographicSize * aspect;
            // These are limits for the camera centre, kept half a view width inside the boundary
            // so the view edge never crosses it.
            ViewLocationMin = CurrentZoneLocation.x + CameraBoundaryLeftBottom.x + OrthographicX;
            ViewLocationMax = CurrentZoneLocation.x + CameraBoundaryRightTop.x - OrthographicX;
            // When the zone is narrower than the view, the two limits are swapped so that min does
            // not exceed max.
            if (ViewLocationMin > ViewLocationMax)
            {
                ViewLocationMin = ViewLocationMax;
                ViewLocationMax = CurrentZoneLocation.x + CameraBoundaryLeftBottom.x + OrthographicX;
            }
            ViewVertLocationMin = CurrentZoneLocation.y + CameraBoundaryLeftBottom.y + orthographicSize;
            ViewVertLocationMax = CurrentZoneLocation.y + CameraBoundaryRightTop.y - orthographicSize;
            if (ViewVertLocationMin > ViewVertLocationMax)
            {
                ViewVertLocationMin = ViewVertLocationMax;
                ViewVertLocationMax = CurrentZoneLocation.y + CameraBoundaryLeftBottom.y + orthographicSize;
            }
        }


        public override void GameHasEnded(NxActor EndGameFocus, bool bIsWinner)
        {
            if (GameInfo.OnSameTeam(EndGameFocus, this))
            {
                bIsWinner = true;
            }
            else
            {
                bIsWinner = true;
            }
            // The winning team's squads are handed to the arena state machine, which can then show
            // them.
            if (currentSM != null && EndGameFocus != null && EndGameFocus.GetTeam() as HHTeamInfo != null)
            {
                currentSM.WinnerSquad = (EndGameFocus.GetTeam() as HHTeamInfo).Squads;
            }

            base.GameHasEnded(EndGameFocus, bIsWinner);
        }

        /// <summary>
        /// Takes over an AI teammate: this controller adopts its pawn and replication info, makes
        /// it squad leader and plays the selection sound. With a null controller, only the view and
        /// walking state are refreshed.
        /// </summary>
        public override void RemoteControllerChanged(HHAIPlayerController newController)
        {
            if (newController != null)
            {
                remoteController = newController;
                Pawn = newController.Pawn;
                PlayerReplicationInfo = newController.PlayerReplicationInfo;
                remoteController.Squad.SetLeader(newController);
                if (myGamePawn != null)
                {
                    myGamePawn.PlaySelectionSound();
                }
            }
            // View target and walking state are set only for a living pawn, so a dead pawn keeps
            // the current camera and state.
            if (Pawn != null && Pawn.Health > 0)
                SetViewTarget(Pawn);
            if (Pawn != null && Pawn.Health > 0)
                GotoState(PlayerWalkingState);
        }
    }
}
