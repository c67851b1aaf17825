/*
 * Runs the AI for a raid boss. On possession it sets its attack interval from the pawn's archetype
 * speed, and it has no entrance move. It keeps the player it sees as its enemy only if it has no
 * valid enemy yet. Firing only turns the pawn, and a spell attempt tries heal, summon, attack
 * magic, buff and debuff in that order, stopping at the first that succeeds.
 */
using UnityEngine;
using System;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;

namespace Telnolor.HiddenHeart
{
	public class HHAIRaidBossController : HHAIBossController
	{
		public HHAIRaidBossController() { }
		override public Type StateMachineBehaviourExClass { get { return typeof(HHAIRaidBossControllerStateMachine); } }

		override public void Possess(NxGamePawn inPawn, bool bVehicleTransition) {
			base.Possess (inPawn, bVehicleTransition);
			// The interval scales the archetype's ASPD by 0.033, so an ASPD of 30 gives 0.99.
			if((myGamePawn != null) && (myGamePawn.thisCharacterInfoArchetype != null)) { AttackCounterInterval = myGamePawn.thisCharacterInfoArchetype.ASPD * 0.033f; }
			// The counter is refilled even when no archetype is found, using whatever interval was
			// already set.
			AttackCounter = AttackCounterInterval;
		}

		override public void PlayPlayerEnteranceScene(int SlotIndex) { }

		override public void SeePlayer(NxGamePawn Seen) {
			SeenPlayer = Seen;
			if (!HasValidEnemy()) { SetEnemy(Seen); }
		}

		override public bool BotFire(bool bFinished) {
			if (myGamePawn != null) { myGamePawn.ChangeDirection(); }
			return false;
		}

		override protected bool SpellSkill() {
			// A failed dice roll cancels the whole attempt before any spell is tried.
			if(myGamePawn == null || IsDead() || this.bDeleteMe || RollSpellSkellDice() == false) { return false; }

			if(SpellHeal()) { return true; }
			if(SpellSummon()) { return true; }
			if(SpellAttackMagic()) { return true; }
			if(SpellBuff()) { return true; }
			if(SpellDebuff()) { return true; }

			return false;
		}
	}
}
