/*
 * Runs an arena squad whose members fight one at a time. participantCount rises at match start and
 * when a waiting member is brought in, and it falls when a non-summoned pawn of the squad's own
 * team is removed. PickBestParticipant advances the slot index and brings in the living member in
 * that slot who is waiting outside the world. That member is brought in through
 * NotifyChangedCharacter, which returns them to the arena, plays their entrance and makes them
 * select an enemy. Enemies are chosen by the highest AssessThreat score.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Network;
using Telnolor.Helper;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
	public class HHArenaSquadAI : HHSquadAI
	{
		private HHAIArenaPlayerController participateController { get; set; }
		/// <summary>
		/// Starts at slot 1, the slot PickNewLeader chooses, so the first call to
		/// PickBestParticipant looks for slot 2.
		/// </summary>
		private byte _currentParticipantIndex = 1;

		public int participantCount { get; set; }
		public HHArenaSquadAI OpponentArenaSquadAI { get; set; }

		public byte currentParticipantIndex {
			get { return _currentParticipantIndex; }
			private set {
				_currentParticipantIndex = value;
			}
		}

		public HHArenaSquadAI() { }

		public override void SetLeader(NxController C) {
			base.SetLeader(C);
			participateController = C as HHAIArenaPlayerController;
		}

		public override void PickNewLeader() {
			for (var player = SquadMembers; player != null; player = player.NextSquadMember) {
				var hhPlayer = player as HHAIController;
				// If no member sits in slot 1, the leader is left unchanged.
				if ((hhPlayer != null) && (hhPlayer.GetSlotIndex() == 1)) { SetLeader (hhPlayer); break; }
			}
		}

		public override void RemoveEnemy(NxGamePawn E) {
			// Only non-summoned pawns on this squad's own team lower the count.
			if ((E as HHGamePawn) && !((E as HHGamePawn).IsSummoned) && (GetTeam() == E.GetTeam())) { participantCount--; }
			base.RemoveEnemy(E);
		}

		public override void NotifyChangedCharacter(NxController From, NxController To) {
			participateController = To as HHAIArenaPlayerController;
			// Only a living controller that is still outside the world is brought in; otherwise
			// the field is updated and nothing else happens.
			if ((participateController == null) || (participateController.Pawn == null) || (participateController.Pawn.Health <= 0) || (participateController.AtOutsideOfWorld() == false)) { return; }

			participantCount++;
			participateController.RetrunFromOutsideOfArena ();
			participateController.PlayPlayerEnteranceScene(1);
			participateController.SelectEnemy ();
		}

		public override void MatchStarting() {
			participantCount++;
			base.MatchStarting();
		}

		public bool PickBestParticipant() {
			if (SquadMembers == null) { return false; }

			// The index advances before the search, so a slot with no eligible member is used up
			// and the next call tries the slot after it.
			_currentParticipantIndex++;

			for (var Member = SquadMembers; Member != null; Member = Member.NextSquadMember) {
				var hhAIController = Member as HHAIArenaPlayerController;
				if ((hhAIController != null) && 
					(hhAIController.Pawn != null) && 
					(hhAIController.Pawn.Health > 0) && 
					hhAIController.AtOutsideOfWorld() && 
					(hhAIController.GetSlotIndex () == currentParticipantIndex)) 
				{
					NotifyChangedCharacter (null, hhAIController);
					return true;
				}
			}

			return false;
		}

		public override bool FindNewEnemyFor(NxAIController B, bool bSeeEnemy) {
			NxGamePawn OldBestTarget, BestTarget;
			float BestThreat = 0, NewThreat;

			//First ignore uninteresting enemies
			if (B.Pawn == null) { return true; }
			OldBestTarget = B.Enemy;
			BestTarget = B.Enemy;
			if (BestTarget != null) {
				// A current enemy that is dead or has no controller is dropped before the others
				// are compared.
				if ((BestTarget.Health <= 0) || (BestTarget.Controller == null)) { B.SetEnemy(null); BestTarget = null; }
				else { BestThreat = AssessThreat(B, BestTarget, bSeeEnemy); }
			}

			for (int i = 0; i < Enemies.Length; i++) {
				// Entries that are dead, have no controller or are on the same team are cleared
				// from Enemies while it is scanned.
				if ((Enemies[i] != null) && (Enemies[i].Health > 0) && (Enemies[i].Controller != null) && !WorldInfo.GameInfo.OnSameTeam(Enemies[i], B)) {
					if (BestTarget == null) {
						BestTarget = Enemies[i];
						bSeeEnemy = true;
						BestThreat = AssessThreat(B, BestTarget, bSeeEnemy);
					}
					else if (Enemies[i] != BestTarget) {
						NewThreat = AssessThreat(B, Enemies[i], true);
						// The comparison is strict, so on a tie the earlier target stays.
						if (NewThreat > BestThreat) {
							BestTarget = Enemies[i];
							BestThreat = NewThreat;
							bSeeEnemy = true;
						}
					}
				}
				else { Enemies[i] = null; }
			}
			B.SetEnemy(BestTarget);
			// Returns true only when the enemy has changed to a non-null pawn.
			if ((B.Enemy != OldBestTarget) && (B.Enemy != null)) {
				B.EnemyChanged(bSeeEnemy);
				return true;
			}
			return false;
		}

		public override float AssessThreat(NxController C, NxGamePawn NewThreat, bool bThreatVisible) {
			var newHHThreat = NewThreat as HHGamePawn;

			if (newHHThreat == null) { return 0.5f; } // default threat to other pawns.

			float threat = 0.5f;

			// For example, an OVERWATCH pawn at full health that can attack scores 0.5, plus 5,
			// plus 0 for health, plus 5, which makes 10.5.
			switch(newHHThreat.GetCharacterCategory) {
				case CharacterCategory.RIFLEMAN:
					threat += 1.0f;
					break;
				case CharacterCategory.SOLDIER:
					threat += 1.5f;
					break;
				case CharacterCategory.CRITICAL:
					threat += 2.0f;
					break;
				case CharacterCategory.SNIPER:
					threat += 2.5f;
					break;
				case CharacterCategory.OVERWATCH:
					threat += 5.0f;
					break;
			}

			threat += 10.0f * (1.0f - NewThreat.Health / NewThreat.HealthMax);

			if (NewThreat.CanAttack(C.Pawn)) { threat += 5.0f; }

			return threat;
		}
	}
}
