/*
 * Runs the AI for a boss character and uses HHAIBossControllerStateMachine as its state machine.
 * The boss is flagged in its replication info when that info is created. If the boss has no
 * entrance animation, its entrance slides it in from one screen-width-half off the level's nearer
 * edge. When its enemy is killed or drops out of sight, it picks a new one. It ignores pawns that
 * are outside the world, and ShowSelf does nothing while the match is paused or not in progress.
 */
using UnityEngine;
using System;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Network;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart
{
	public class HHAIBossController : HHAIController
	{
		public HHAIBossController() { }
		override public Type StateMachineBehaviourExClass { get { return typeof(HHAIBossControllerStateMachine); } }

		/// <summary>
		/// The base call is expected to set myPRI, which is flagged when present; the method
		/// returns the PlayerReplicationInfo property, not myPRI.
		/// </summary>
		override public NxPlayerReplicationInfo CreatePRI() {
			base.CreatePRI();
            if (myPRI != null) { myPRI.IsBoss = true; }
			return PlayerReplicationInfo;
		}

		override public void PlayPlayerEnteranceScene(int SlotIndex) {
			if (HasEnteranceAnimation() == false) {
				var pawnLoc = Pawn.Location;
				// Half the visible width is the camera's largest orthographic size times its
				// aspect: a size of 5 at aspect 1.6 gives 8. A pawn left of the level centre is
				// pushed 8 units further left, and one on the right is pushed 8 units right.
				var oSzHalfX = HHNetworkPlayer.LocalPC.maxOrthographicSize * HHNetworkPlayer.LocalPC.PlayerCamera.aspect;
				var levelCenter = HHLevelManager.GetBoundsCenter();
				var locX = pawnLoc.x; if (pawnLoc.x < levelCenter.x) { locX -= oSzHalfX; } else { locX += oSzHalfX; }
				Pawn.SetLocation(new Vector3(locX, pawnLoc.y, pawnLoc.z));
				// Keeps the controller's Location in step with the pawn it has just moved, so both
				// agree before the route starts.
				Location = Pawn.Location;

				// Move In
				cachedRoute.Duration = 1.0f;
				cachedRoute.NextSpot = null;
				// The route target is the spawn spot saved before the offset, so the pawn walks
				// back from off-screen to where it began over one second.
				cachedRoute.Spot = pawnLoc;
				RouteList = cachedRoute;
			}
		}

		public void PlayBossEnteranceScene() { PushState(HHAIControllerStateMachine.EHHAIControllerState.PlayerEnteranceScene); }

		override public void NotifyKilled(NxController Killer, NxController Killed, NxGamePawn KilledPawn, string damageTyp) {
			if(Squad != null) { Squad.RemoveEnemy(KilledPawn); }
			// Only the boss's current enemy triggers a retarget; bHuntPlayer is cleared first so
			// that SelectEnemy starts from a fresh choice.
			if(Enemy == KilledPawn) { Enemy = null; bHuntPlayer = false; SelectEnemy(); }
			if(SeenPlayer == KilledPawn) { SeenPlayer = null; }
		}

		override public void EnemyNotVisible() { SelectEnemy(); }
		override protected void ShowSelf() {
			// Showing is skipped when there is no pawn, the controller is being deleted, there is
			// no game info, the game is paused, the match is not in progress, or the controller is
			// outside the world.
			if((Pawn == null) || bDeleteMe || WorldInfo.GameInfo == null || WorldInfo.GameInfo.gamePaused || (WorldInfo.GameInfo.MatchIsInProgress() == false)
				|| AtOutsideOfWorld()) { return; }

			base.ShowSelf();
		}
		override public bool SeePawn(NxGamePawn Other, bool bMaySkipChecks) {
			if((Pawn == null) || (Other == null)) { return false; }
			if(AtOutsideOfWorld() || (Other.Controller == null) || Other.Controller.AtOutsideOfWorld()) { return false; }

			// The camera check runs only when checks may not be skipped.
			if((bMaySkipChecks == false) && CheckOutOfCamera(Other != null)) { return false; }

			return true;
		}

		/// <summary>
		/// The next attack countdown is the interval shifted by a random amount between -0.35 and
		/// 0.15, so an interval of 1.0 gives 0.65 to 1.15.
		/// </summary>
		public override void ResetAttackCounter() { AttackCounter = AttackCounterInterval + NxWorldInfo.Random.Range(-0.35f, 0.15f); }
	}
}
