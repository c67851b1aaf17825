/*
 * Drives an arena player controller. When the match is over, it frames the camera on the winning
 * squad. MatchOver_AdjustFOV scans the squad's in-world pawns to find their horizontal and
 * vertical extents, eases orthographicSize toward a size that fits them, and limits the camera
 * centre range to the zone boundaries. MatchOver_CalcCamera then eases the camera toward the
 * centre of those extents. While walking, starting to fire only caches the remote controller, and
 * stopping fire or switching weapons does nothing.
 */
using UnityEngine;
using System.Collections;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
	public class HHArenaPlayerControllerStateMachine : HHPlayerControllerStateMachine
	{
		/// <summary>
		/// Must be assigned before the match-over framing can run; while it is null,
		/// MatchOver_AdjustFOV returns false and changes nothing.
		/// </summary>
		public NxSquadAI WinnerSquad { get; set; }

		public HHArenaPlayerControllerStateMachine() { }

		override protected void PlayerWalking_StartFire(byte FireModeNum) {
			if (remoteController == null) { remoteController = myPC.remoteController; }
		}
		override protected void PlayerWalking_StopFire(byte FireModeNum) { }
		override protected void PlayerWalking_SwitchWeapon(byte index) { }

		override protected IEnumerator MatchOver_EnterState() { yield break; }
		override protected bool MatchOver_CalcCamera(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV) {
			// The pull toward the midpoint of the extents scales with frame time: at 60 fps, 1.5
			// times 1/60 moves about 2.5% of the gap each frame.
			out_CamLoc.x = Mathf.Lerp(out_CamLoc.x, minLocataion + (maxLocataion - minLocataion) * 0.5f, fDeltaTime * 1.5f); 
			out_CamLoc.y = Mathf.Lerp(out_CamLoc.y, minVertLocataion + (maxVertLocataion - minVertLocataion) * 0.5f, fDeltaTime * 1.2f);
			// A size of 7 against a minimum of 5 puts z at adjustCamZOffset minus 2.
			out_CamLoc.z = adjustCamZOffset - (orthographicSize - minOrthographicSize); // Step back

			return true;
		}

		override protected bool MatchOver_AdjustFOV(float DeltaTime, float minOrthographicSize, float maxOrthographicSize) {
			// LocalSearch.
			if (WinnerSquad == null) { return false; }

			// These values sit far outside any pawn position, so the first member scanned replaces
			// both.
			minLocataion = 100000.0f;
			maxLocataion = -100000.0f;

			// The vertical range starts as a fixed band ending at the minimum size, so members can
			// only widen it.
			minVertLocataion = minOrthographicSize - adjustCamYOffset;
			maxVertLocataion = minOrthographicSize;

			maxCollisionRadius = 0.0f;
			maxCollisionHeight = 0.0f;

			// For Participant
			// LocalSearch.
			for (var Member = WinnerSquad.SquadMembers; Member != null; Member = Member.NextSquadMember) {
				if (Member.Pawn != null) {

					// Pawns parked outside the world are left out of the framing.
					if (Member.Pawn.AtOutsideOfWorld()) { continue; }

					var bounds = Member.Pawn.actorBounds;

					if (bounds.extents.x > maxCollisionRadius) { maxCollisionRadius = bounds.extents.x; }
					if (bounds.size.y > maxCollisionHeight) { maxCollisionHeight = bounds.size.y; }

					var hhPawn = Member.Pawn as HHGamePawn;
					var prevPelvisSocketLocationX = HHAIController.RestrictLocation(cachedCameraLocation);
					cachedCameraLocation.x = prevPelvisSocketLocationX.x;
					cachedCameraLocation = (hhPawn != null ? hhPawn.PelvisSocketLocation : Member.Pawn.Location);

					if (cachedCameraLocation.x - bounds.extents.x < minLocataion) { minLocataion = cachedCameraLocation.x - bounds.extents.x; }
					if (cachedCameraLocation.x + bounds.extents.x > maxLocataion) { maxLocataion = cachedCameraLocation.x + bounds.extents.x; }
					// The bottom edge comes from the pawn's own location less one Unit100 of
					// margin, while the top edge comes from the camera point plus the full bounds
					// height.
					if (Member.Pawn.Location.y - HHTeamGame.Unit100 < minVertLocataion) { minVertLocataion = Member.Pawn.Location.y - HHTeamGame.Unit100; }
					if (cachedCameraLocation.y + bounds.size.y > maxVertLocataion) { maxVertLocataion = cachedCameraLocation.y + bounds.size.y; }
				}
			}

			// A margin of the widest radius is added on top of each member's own extents.
			minLocataion -= maxCollisionRadius;
			maxLocataion += maxCollisionRadius;

			// The target is the larger of the half-width divided by aspect and the half-height,
			// clamped to the given limits. For example, x from -6 to 6 at aspect 2 gives 3, and y
			// from -1 to 7 gives 4, so 4 is used. The size then moves toward it by DeltaTime times
			// 1.25.
			orthographicSize = Mathf.Lerp(orthographicSize, Mathf.Clamp(Mathf.Max((maxLocataion - minLocataion) * 0.5f / aspect, (maxVertLocataion - minVertLocataion) * 0.5f), minOrthographicSize, maxOrthographicSize), DeltaTime * 1.25f);

			var halfCameraWidth = orthographicSize * aspect;
			ViewLocationMin = CurrentZoneLocation.x + CameraBoundaryLeftBottom.x + halfCameraWidth;
			ViewLocationMax = CurrentZoneLocation.x + CameraBoundaryRightTop.x - halfCameraWidth;
			// When the zone is narrower than the camera, the two ends are swapped so the range
			// stays ordered. With a left edge of 0, a right edge of 10 and a half-width of 8, the
			// range runs from 2 to 8.
			if (ViewLocationMin > ViewLocationMax) {
				ViewLocationMin = ViewLocationMax;
				ViewLocationMax = CurrentZoneLocation.x + CameraBoundaryLeftBottom.x + halfCameraWidth;
			}

			ViewVertLocationMin = CurrentZoneLocation.y + CameraBoundaryLeftBottom.y + orthographicSize;
			ViewVertLocationMax = CurrentZoneLocation.y + CameraBoundaryRightTop.y - orthographicSize;
			if (ViewVertLocationMin > ViewVertLocationMax) {
				ViewVertLocationMin = ViewVertLocationMax;
				ViewVertLocationMax = CurrentZoneLocation.y + CameraBoundaryLeftBottom.y + orthographicSize;
			}

			return true;
		}
	}
}
