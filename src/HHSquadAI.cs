/*
 * Runs a squad: keeps members near the leader, picks each bot's enemy by a category-weighted
 * threat score among enemies in line of sight, chooses the leader by a weighted score, and
 * periodically has members try heal skills. A repeating timer calls OnFixedUpdate, whose countdown
 * tries healing when any member is at or below 70% health. SetEnemy adds to the shared Enemies
 * list and then reruns FindNewEnemyFor, which ranks candidates with AssessThreat.
 */
namespace Telnolor.HiddenHeart {
	using UnityEngine;
	using System.Collections.Generic;
	
	using Telnolor;
	using Telnolor.Helper;
	using Telnolor.Core;
	using Telnolor.Engine;
	using Telnolor.Engine.Game;
	using Telnolor.Engine.Controller;
	
	public class HHSquadAI : NxSquadAI {
		private HHPlayerController _SquadLeaderPC;
		public HHPlayerController SquadLeaderPC { get { return _SquadLeaderPC; } set{ _SquadLeaderPC = value; } }

		/// <summary>
		/// Seconds left before the next skill attempt; reduced by the timer's delta and refilled
		/// once it falls below zero.
		/// </summary>
		protected float SkillCounter;
		protected float SkillCounterInterval = 2.5f;
		
		private float sqrFormationSize;
		public HHSquadAI() {
			this.FormationSize = 300f * HHGame.MakePixelPerfectUnit;
			this.sqrFormationSize = this.FormationSize * this.FormationSize;

			// The first attempt comes after 2.0 to 3.0 seconds, which staggers squads created
			// together.
			this.SkillCounter = this.SkillCounterInterval + NxWorldInfo.Random.Range(-0.5f, 0.5f);
			// OnFixedUpdate runs on a repeating 0.33 timer rather than every frame and receives
			// the elapsed time as deltaTime.
			base.SetTimer(0.33f, true, OnFixedUpdate, 0.33f);
		}
		
		private void OnFixedUpdate(float deltaTime) {
			if(this.SkillCounter < 0f) {
				// With an interval of 2.5 the refill is 1.875 plus 1.0 to 1.5, so 2.875 to 3.375
				// seconds; adding rather than assigning carries any overshoot below zero.
				this.SkillCounter += (0.75f * this.SkillCounterInterval + 0.5f * (this.SkillCounterInterval + NxWorldInfo.Random.Range(-0.5f, 0.5f)));
				this.SpellSkill();
			}
			
			this.SkillCounter -= deltaTime;
		}

	#region version 1.5
	    public override void RemoveEnemy(NxGamePawn E)
	    {
		    // The enemy leaves the shared list even after the game has ended; only the per-member
		    // targets are left as they are.
		    NxActorBaseExtensions.Remove(Enemies, E);
	        if(WorldInfo.GameInfo.bGameEnded) return;
	
	        for (var B = SquadMembers; B != null; B = B.NextSquadMember)
	        {
	            if (B.Enemy == E)
	            {
	                B.SetEnemy(null);
	            }
	        }
	    }

        public NxGamePawn GetLeadersEnemy() {

        	if( (SquadLeader == null) || (SquadLeader.Pawn == null) )
				return null;
				
			return SquadLeader.Enemy;
        }

		/// <summary>
		/// P counts as close when there is nothing to measure against (no P, no living leader pawn,
		/// or P is the leader) or when P is in a special move; otherwise a squared distance exactly
		/// equal to the cached square still counts as close.
		/// </summary>
		public override bool CloseToLeader(NxGamePawn P) {
	        if (P == null || SquadLeader == null || SquadLeader.Pawn == null || SquadLeader.Pawn.Health <= 0 || SquadLeader.Pawn == P)
	            return true;
	            
	        if ((P as HHGamePawn).IsDoingASpecialMove())
            	return true;
	        
	    	if (MathHelperInternal.SizeSquared2D(P.Location - SquadLeader.Pawn.Location) <= this.sqrFormationSize)
				return true;
				
			return false;
		}
		
		public override bool TellBotToFollow(NxAIController B, NxController C) {
			if( B == null || C == null )
				return false;

			return false;
		}

		/// <summary>
		/// Returns NxHelper.outOfTheWay for an unusable bot or leader, or when the bot is the
		/// leader; otherwise it calls FindEmptySpotNearby around the leader at three shrinking
		/// distances and returns the first spot found.
		/// </summary>
		public Vector3 FindFormationSpot(NxAIController B) {
			if (B == null || B.Pawn == null || B.AtOutsideOfWorld() || B.Pawn.bDeleteMe || B.bDeleteMe)
	            return NxHelper.outOfTheWay;
	            
       		if (SquadLeader == null || SquadLeader.Pawn == null || SquadLeader.Pawn == B.Pawn || SquadLeader.AtOutsideOfWorld())
				return NxHelper.outOfTheWay;
			
			// Example: a leader collision radius of 40 and a FormationSize of 300 give tries at 36
			// + 225 = 261, then 36 + 150 = 186, then 150.
			float distToTarget = SquadLeader.Pawn.GetCollisionRadius() * 0.9f;
			Vector3 spot = HHAIController.FindEmptySpotNearby(SquadLeader as HHAIController, B as HHAIController, distToTarget + this.FormationSize * 0.75f);
			if (NxHelper.outOfTheWay == spot)
				spot = HHAIController.FindEmptySpotNearby(SquadLeader as HHAIController, B as HHAIController, distToTarget + this.FormationSize * 0.5f);
			
			if (NxHelper.outOfTheWay == spot)
				spot = HHAIController.FindEmptySpotNearby(SquadLeader as HHAIController, B as HHAIController, this.FormationSize * 0.5f );
			
			return spot;
		}
		
		public override bool MustKeepEnemy(NxGamePawn E)
        {
            return E != null && MustKeepEnemy(E.Controller, E);
        }
        
        /// <summary>
        /// An enemy is kept only when its controller is an AI controller with bIgnoreEnemyChange
        /// set; E itself is not examined.
        /// </summary>
        public override bool MustKeepEnemy(NxController C, NxGamePawn E)
        {
            return (C as NxAIController) != null && (C as NxAIController).bIgnoreEnemyChange;
        }
		
   
        public override bool FindNewEnemyFor(NxPlayerController PC, bool bSeeEnemy)
        {
            return false;
        }
        
	    /// <summary>
	    /// Returns true only when B ends with a different, non-null enemy, after EnemyChanged has
	    /// been called; a bot without a pawn returns true with nothing changed, and an enemy kept
	    /// by MustKeepEnemy returns false.
	    /// </summary>
	    public override bool FindNewEnemyFor(NxAIController B, bool bSeeEnemy)
	    {
	        NxGamePawn OldEnemy, BestEnemy;
	        bool bSeeNewEnemy = false;
	        float BestThreat = 0f;
	        float NewThreat = 0f;
	
	        if (B.Pawn == null)
	            return true;
	        if (B.Enemy != null && MustKeepEnemy(B.Enemy))
	            return false;
	        HHAIController HB = B as HHAIController;
	        OldEnemy = B.Enemy;
	        BestEnemy = B.Enemy;
	        if (BestEnemy != null)
	        {
	            // The current enemy is dropped if it is dead, has no controller or is out of line
	            // of sight. Health of exactly 0 counts as dead here, as in the loop below.
	            if (BestEnemy.Health <= 0 || BestEnemy.Controller == null || !HHAIController.CheckLOS(HB.Location, BestEnemy.Location))
	            {
	                B.Enemy = null;
	                BestEnemy = null;
	            }
	            else
	            {
	                // A current enemy scoring above 60 is kept without a search. Example: a
	                // visible Mon with HealthMax 1000 that can attack scores 5 + 10 + 50 + 10 = 75
	                // and stays; a hidden NPC with the same HealthMax that cannot attack scores 10
	                // + 30 = 40.
	                if (ModifyThreat(0, BestEnemy, bSeeEnemy, B) > 60)
	                    return false;
	                // This score is the bar a challenger must strictly exceed, so ties keep the
	                // current enemy.
	                BestThreat = AssessThreat(B, BestEnemy, bSeeEnemy);
	            }
	        }
	
	        for (int i = 0, max = this.Enemies.Length; i < max; ++i)
	        {
	            // Null, dead, uncontrolled or same-team entries are nulled in the shared array, so
	            // each call also prunes it; entries that are only out of sight are skipped but
	            // kept.
	            if (this.Enemies[i] != null && Enemies[i].Health > 0 && Enemies[i].Controller != null && !WorldInfo.GameInfo.OnSameTeam(Enemies[i], B))
	            {
	                if (!HHAIController.CheckLOS(HB.Location, Enemies[i].Location))
	                    continue;
	                if (BestEnemy == null)
	                {
	                    BestEnemy = Enemies[i];
	                    bSeeEnemy = B.CanSee(Enemies[i]);
	                    BestThreat = AssessThreat(B, BestEnemy, bSeeEnemy);
	                }
	                else if (Enemies[i] != BestEnemy)
	                {
	                    bSeeNewEnemy = B.CanSee(Enemies[i]);
	                    NewThreat = AssessThreat(B, Enemies[i], bSeeNewEnemy);
	                    if (NewThreat > BestThreat)
	                    {
	                        BestEnemy = Enemies[i];
	                        BestThreat = NewThreat;
	                        bSeeEnemy = bSeeNewEnemy;
	                    }
	                }
	            }
	            else
	            {
	                Enemies[i] = null;
	            }
	        }
	
	        // Assigned even when null, so a dropped enemy with no replacement leaves B without one
	        // and the call returns false.
	        B.Enemy = BestEnemy;
	        if (B.Enemy != OldEnemy && B.Enemy != null)
	        {
	            B.EnemyChanged(bSeeEnemy);
	            return true;
	        }
	        else
	        {
	            return false;
	        }
	    }
	    
	    public override bool SetEnemy(NxAIController B, NxGamePawn NewEnemy)
        {
            bool bNewEnemy = false;
            // Nothing happens when NewEnemy is already B's enemy, fails ValidEnemy, or is rejected
            // by AddEnemy.
            if (((B != null && NewEnemy == B.Enemy) || !ValidEnemy(NewEnemy)) || !AddEnemy(NewEnemy))
                return bNewEnemy;
            // Full reselection follows, so NewEnemy competes with every known enemy and may lose;
            // AcquireTime is stamped only when it wins.
            bNewEnemy = FindNewEnemyFor(B, B.Enemy != null);
            if (bNewEnemy && B.Enemy == NewEnemy)
                B.AcquireTime = Time.time;

            return bNewEnemy;
        }
	    
	    /// <summary>
	    /// The score is 5 if visible, plus 1% of HealthMax, plus the category bonus, plus 10 if the
	    /// pawn can attack C's pawn; current is returned only for targets that are not HHGamePawn.
	    /// Example: a visible Boss with HealthMax 2000 that can attack scores 5 + 20 + 40 + 10 =
	    /// 75.
	    /// </summary>
	    public override float ModifyThreat(float current, NxGamePawn NewThreat, bool bThreatVisible, NxController C)
	    {
			HHGamePawn target = NewThreat as HHGamePawn;
			if( target == null )
				return current;

	        float newThreat = (bThreatVisible ? 5 : 0) + NewThreat.HealthMax * 0.01f;
			switch( target.GetCharacterCategory ) {
			case CharacterCategory.Mon: 	newThreat += 50; break;
			case CharacterCategory.Boss: 	newThreat += 40; break;
			case CharacterCategory.SpecialMon:	newThreat += 20; break;
			case CharacterCategory.NPC: 	newThreat += 30; break;
			case CharacterCategory.PC: 		newThreat += 60; break;
			}
	        if (NewThreat.CanAttack(C.Pawn))
	            newThreat += 10;
	        
	        return newThreat;
	    }
	
	    public override float AssessThreat(NxController C, NxGamePawn NewThreat, bool bThreatVisible)
	    {
	    	// Uses the same formula as ModifyThreat, but a pawn that is not HHGamePawn scores 0.5,
	    	// or 1.0 when visible.
	    	HHGamePawn target = NewThreat as HHGamePawn;
			if( target == null ) {
				return 0.5f + (bThreatVisible ? 0.5f : 0) ;
			}
	    	
	        float newThreat = (bThreatVisible ? 5f : 0) + NewThreat.HealthMax * 0.01f;
			switch( target.GetCharacterCategory ) {
			case CharacterCategory.Mon: 	newThreat += 50; break;
			case CharacterCategory.Boss: 	newThreat += 40; break;
			case CharacterCategory.SpecialMon:	newThreat += 20; break;
			case CharacterCategory.NPC: 	newThreat += 30; break;
			case CharacterCategory.PC: 		newThreat += 60; break;
			}
	        if (NewThreat.CanAttack(C.Pawn))
	            newThreat += 10;
	        return newThreat;
	    }
	    
	    public virtual void NotifyChangedCharacter(NxController From, NxController To)
	    {
	    }
	
	    public virtual void NotifyHealthChanged(NxController InInstigator) {}

	#endregion

		private void SpellSkill() {
		 	if (RequireSpellHeal()) {
		 	
				SpellHeal();
				
			}
		}

		// ---------------------------------------------------------------------------------------
		#region Require Spell 

			private bool RequireSpellHeal() {
				
				bool bRequire = false;
				for(var B = SquadMembers; B != null; B = B.NextSquadMember )	{
					// True at the first member with a pawn at or below 70% of HealthMax, so 70 of
					// 100 qualifies and 71 does not; members without a pawn are skipped.
					if( B.Pawn != null && (float)B.Pawn.Health / (float)B.Pawn.HealthMax <= 0.7f ) {
						bRequire = true;
						break;
					}
				}
				
				return bRequire;
			}

		#endregion

		
		// ---------------------------------------------------------------------------------------
		#region Spell Skill for Healer

			private void SpellHeal() {
				// Each AI member with ToggleAISkillAttack on tries its own heal skill if
				// CanHealSkill returns one, so several members may heal on the same tick.
				HHSkillInventory skill = null;
				for(var B = SquadMembers; B != null; B = B.NextSquadMember ) {
					HHAIController HB = B as HHAIController;
					if( HB != null && HB.ToggleAISkillAttack ) {
						skill = HB.CanHealSkill() ;
						if (skill != null)
							HB.TrySpellSkill( skill );
					}
				}
			}
			
			private void SpellBuff() {
				HHSkillInventory skill = null;
				for(var B = SquadMembers; B != null; B = B.NextSquadMember ) {
					HHAIController HB = B as HHAIController;
					if( HB != null && HB.ToggleAISkillAttack ) {
						skill = HB.CanBuffSkill() ;
						if (skill != null)
							HB.TrySpellSkill( skill );
					}
				}
			}
			
			private void SpellDebuff() {
				HHSkillInventory skill = null;
				for(var B = SquadMembers; B != null; B = B.NextSquadMember ) {
					HHAIController HB = B as HHAIController;
					if( HB != null && HB.ToggleAISkillAttack ) {
						skill = HB.CanDebuffSkill( );
						if (skill != null)
							HB.TrySpellSkill( skill );
					}
				}
			}

			private void SpellAttackMagic() {
				HHSkillInventory skill = null;
				for(var B = SquadMembers; B != null; B = B.NextSquadMember ) {
					HHAIController HB = B as HHAIController;
					if( HB != null && HB.ToggleAISkillAttack ) {
						skill = HB.CanAttackSkill( );
						if (skill != null)
							HB.TrySpellSkill( skill );
					}
				}
			}
		#endregion
		

		// ---------------------------------------------------------------------------------
		#region Override CHANGE leader

			public override void PickNewLeader() {
				// Takes the member with the highest SuitableLeader score above 0; the strict
				// comparison gives ties to the earlier member, and the current leader stays if
				// every score is 0. The change applies only when the winner has a pawn and differs
				// from the leader.
				NxAIController B = null;
				NxController C = SquadLeader;
				float leaderpower = 0.0f;
				
				for(B = SquadMembers; B != null; B = B.NextSquadMember ) {
					float power = SuitableLeader(B) ;
					if ( leaderpower < power ) {
						leaderpower = power;
						C = B;
					}
				}
				
				if( C != null && C.Pawn != null && SquadLeader != C ) {
					SquadLeader = C;
					if( SquadLeader == null ) {
						LeaderPRI = null;
					}
					else {
						LeaderPRI = SquadLeader.PlayerReplicationInfo;
					}
				}
			}
			
			
			private float SuitableLeader(NxController C) {
				
				var character = C.Pawn as HHGamePawn;
				if( character == null || C.IsDead() )
					return 0.0f;
					
				// The category bonus is the largest term, followed by grade times 10,000,000,
				// HealthMax times 100, and the CID. Example: a PC of grade 3 with HealthMax 500
				// and CID 12 adds 600,000,000 + 30,000,000 + 50,000 + 12.
				float point = (float)character.HealthMax * 100f + (float)character.GetGrade() * 10000000f + (float)character.GetCID() ;
			
				switch( character.GetCharacterCategory ) {
				case CharacterCategory.Mon		:	point += 400000000f; break;
				case CharacterCategory.Boss		:	point += 300000000f; break;
				case CharacterCategory.SpecialMon	:	point += 100000000f; break;
				case CharacterCategory.NPC		:	point += 200000000f; break;
				case CharacterCategory.PC		:	point += 600000000f; break;
				}
				
				return point;
			}		
		#endregion

	}
}
