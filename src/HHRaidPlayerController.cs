using UnityEngine;
using System;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Network;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Helper;
#if UNITY_EDITOR
#endif

namespace Telnolor.HiddenHeart
{
	public class HHRaidPlayerController : HHPlayerController
	{
		public HHRaidPlayerController() { }
		override public Type StateMachineBehaviourExClass { get { return typeof(HHRaidPlayerControllerStateMachine); } }
		HHRaidPlayerControllerStateMachine currentSM { get { return currentState as HHRaidPlayerControllerStateMachine; } }

		override public void SeePlayer(NxGamePawn Seen) {
			var hhSeen = Seen as HHGamePawn;
			if((hhSeen == null) || (MyTeamHUD == null) || SeenPlayers.Contains(hhSeen)) { return; }
			else {
				SeenPlayers = SeenPlayers.AddUnique(hhSeen);
				hhSeen.AllianceIndicator = MyTeamHUD.SetAlianceCircle(hhSeen, hhSeen.CollisionSize2D.x, hhSeen.GetTeam().TeamColor);
			}
		}
		
		override protected void AdjustFOV(float DeltaTime) {
			if ((currentSM != null) && currentSM.AdjustFOV(DeltaTime, minOrthographicSize, maxOrthographicSize)) { return; }

			// LocalSearch.
			minVertLocataion = minOrthographicSize - adjustCamYOffset;
			maxVertLocataion = minOrthographicSize;

			maxCollisionRadius = 0.0f;
			maxCollisionHeight = 0.0f;

			if((Focus ?? ViewTarget) != null) {
				var hhFocus = (Focus ?? ViewTarget) as HHGamePawn;
				cachedCameraLocation = (hhFocus != null ? hhFocus.PelvisSocketLocation : (Focus ?? ViewTarget).Location);
				var bounds = (Focus ?? ViewTarget).actorBounds;
				if (bounds.extents.x > maxCollisionRadius) { maxCollisionRadius = bounds.extents.x; }
				if (bounds.size.y > maxCollisionHeight) { maxCollisionHeight = bounds.size.y; }

				minLocataion = cachedCameraLocation.x - bounds.extents.x;
				maxLocataion = cachedCameraLocation.x + bounds.extents.x;
				if ((Focus ?? ViewTarget).Location.y - HHTeamGame.Unit100 < minVertLocataion) { minVertLocataion = (Focus ?? ViewTarget).Location.y - HHTeamGame.Unit100; }
				if (cachedCameraLocation.y + bounds.size.y > maxVertLocataion) { maxVertLocataion = cachedCameraLocation.y + bounds.size.y; }
			}
			else {
				minLocataion = 100000.0f;
				maxLocataion = -100000.0f;

				// LocalSearch.
				for (var Member = NxGamePawn.AllPawns; Member != null; Member = Member.NextPawn) {
					var bounds = Member.actorBounds;

					if (bounds.extents.x > maxCollisionRadius) { maxCollisionRadius = bounds.extents.x; }
					if (bounds.size.y > maxCollisionHeight) { maxCollisionHeight = bounds.size.y; }

					var hhPawn = Member as HHGamePawn;
					cachedCameraLocation = (hhPawn != null ? hhPawn.PelvisSocketLocation : Member.Location);

					if (cachedCameraLocation.x - bounds.extents.x < minLocataion) { minLocataion = cachedCameraLocation.x - bounds.extents.x; }
					if (cachedCameraLocation.x + bounds.extents.x > maxLocataion) { maxLocataion = cachedCameraLocation.x + bounds.extents.x; }
					if (Member.Location.y - HHTeamGame.Unit100 < minVertLocataion) { minVertLocataion = Member.Location.y - HHTeamGame.Unit100; }
					if (cachedCameraLocation.y + bounds.size.y > maxVertLocataion) { maxVertLocataion = cachedCameraLocation.y + bounds.size.y; }
				}
			}

			minLocataion -= maxCollisionRadius;
			maxLocataion += maxCollisionRadius;

			orthographicSize = Mathf.Lerp(orthographicSize, Mathf.Clamp(Mathf.Max((maxLocataion - minLocataion) * 0.5f / aspect, (maxVertLocataion - minVertLocataion) * 0.5f), minOrthographicSize, maxOrthographicSize), DeltaTime * 1.25f);

			if ((Focus ?? ViewTarget) == null) { minVertLocataion -= adjustCamYOffset; }

			var halfCameraWidth = orthographicSize * aspect;
			ViewLocationMin = CurrentZoneLocation.x + CameraBoundaryLeftBottom.x + halfCameraWidth;
			ViewLocationMax = CurrentZoneLocation.x + CameraBoundaryRightTop.x - halfCameraWidth;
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
		}
	}
}
