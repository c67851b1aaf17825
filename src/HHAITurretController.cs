/*
 * Drives a stationary turret pawn. It cannot move, skips entrance scenes and ignores the maximum
 * see distance. It targets the nearest visible hostile pawn, tries a spell before a turret attack,
 * and plays burrow or unburrow animations as its enemy comes and goes. Its pawn is given a tiny
 * LifeSpan when its player master is killed.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Core;
    using Telnolor.Engine;
    using Telnolor.Engine.Controller;
    using Telnolor.Helper;
    using UnityEngine;
    
    public class HHAITurretController : HHAIController
    {
        #region Constructors
        public HHAITurretController()
        {
        }
        #endregion

        #region Common method
        public override System.Type StateMachineBehaviourExClass
        {
            get
            {
                return typeof(HHAITurretControllerStateMachine);
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            // Turrets are not limited by the maximum see distance.
            this.bIgnoreMaxSeeDistance = true;
        }

        /// <summary>
        /// Turrets skip the entrance scene.
        /// </summary>
        public override void PlayPlayerEnteranceScene(int SlotIndex)
        {
          
        }

        /// <summary>
        /// Move requests are ignored, matching bCanMovable being false.
        /// </summary>
        public override void SetMoveTo(Vector3 to)
        {
            
        }

        public override bool bCanMovable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the killed pawn from the squad's enemies and clears it as Enemy or SeenPlayer.
        /// Losing the current enemy also turns off player hunting.
        /// </summary>
        public override void NotifyKilled(NxController Killer, NxController Killed, NxGamePawn KilledPawn, string damageTyp)
        {
            if (null != this.Squad)
            {
                this.Squad.RemoveEnemy(KilledPawn);
            }

            // IMPORTANT
            // Turret will suicide while master player died
			if (null != this.MasterController && this.MasterController.bIsPlayer && Killed == this.MasterController && null != this.Pawn)
			{
				this.Pawn.LifeSpan = 0.001f;
			}

            if (this.Enemy == KilledPawn)
            {
                this.SetEnemy(null);
                this.bHuntPlayer = false; // Don't hunt player anymore.
            }

            if (SeenPlayer == KilledPawn)
                SeenPlayer = null;
        }

        /// <summary>
        /// Returns the nearest pawn that is not on the turret's team and is visible, measured by 2D
        /// squared distance. It does not set Enemy, except in the guard that clears it when there
        /// is no pawn or weapon.
        /// </summary>
        protected override NxActor FindEnemy()
        {
            if (null == this.Pawn || this.bDeleteMe || null == this.Pawn.Weapon)
            {
                this.Enemy = null;
                return null;
            }

            #region Archived find player by team code

            // Squared values avoid square roots. For example, SightRadius 10 gives 100, so a pawn
            // at 2D distance 12 (144) is kept only if CanAttack allows it, while one at 8 (64)
            // always counts.
            float radius2 = MathHelperInternal.Squared(this.Pawn.SightRadius);
            // Starting value for the nearest distance: pawns whose squared 2D distance is at or
            // above 1,000,000 are never chosen.
            float kZMD = 1000000.0f;
            
            NxGamePawn visibleEnemy = null;
            for (NxGamePawn pawn = NxGamePawn.AllPawns; null != pawn; pawn = pawn.NextPawn)
            {
                if (this.Pawn == pawn || this.WorldInfo.GameInfo.OnSameTeam(this.Pawn, pawn) || !this.CanSee(pawn))
                    continue;

                float dist2 = MathHelperInternal.SizeSquared2D(this.Pawn.Location - pawn.Location);

                if (radius2 < dist2)
                    if (!this.CanAttack(pawn))
                        continue;

                if (kZMD > dist2)
                {
                    kZMD = dist2;
                    visibleEnemy = pawn;
                }
            }

            #endregion

            return visibleEnemy;
        }

        /// <summary>
        /// Fails outright on a lost dice roll, a dead or deleted controller, or no game pawn.
        /// Healing is tried only when the turret has no squad. The other skills are tried in order
        /// (attack magic, buff, debuff, summon), and the first that succeeds ends the call.
        /// </summary>
        protected override bool SpellSkill()
        {
            if (null == this.myGamePawn || this.IsDead() || this.bDeleteMe || false == RollSpellSkellDice())
                return false;

            if (null == Squad && SpellHeal())
                return true;

            if (this.SpellAttackMagic())
                return true;

            if (this.SpellBuff())
                return true;

            if (this.SpellDebuff())
                return true;

            if( this.SpellSummon() )
                return true;

            return false;
        }

        /// <summary>
        /// A burrowed turret without a burrowed attack does nothing this turn except unburrow when
        /// it has a valid enemy it can attack. Skills are tried only when skill attacks are toggled
        /// on and the turret is not out of camera. A basic turret attack follows only if no skill
        /// fired.
        /// </summary>
        public override void ChooseAttackMode()
        {
            if (this.myGamePawn.bBurrowed && false == this.myGamePawn.HasBurrowedAttack)
            {
                if (this.HasValidEnemy() && this.CanAttack(this.Enemy))
                {
                    this.myGamePawn.PlayUnburrowAnimation();
                    return;
                }

                return;
            }

            if (ToggleAISkillAttack && !this.CheckOutOfCamera() &&  this.SpellSkill())
            {
                return;
            }

            if (ToggleAIAttack)
            {
                HHAICmd_Attack_Turret.TurretAttack(this, this.Enemy);
            }
        }

        /// <summary>
        /// The possessed pawn cast to HHTurretPawn; it is null when the pawn is not a turret.
        /// </summary>
        public HHTurretPawn TurretPawn { get; set; }

        public override void Possess(NxGamePawn inPawn, bool bVehicleTransition)
        {
            base.Possess(inPawn, bVehicleTransition);
            this.TurretPawn = inPawn as HHTurretPawn;
        }

        /// <summary>
        /// After the base sets the enemy, burrow-capable pawns react to the change. Losing the
        /// enemy burrows a pawn that has the animation and is not yet burrowed. Gaining one
        /// unburrows a burrowed pawn that has no burrowed attack, has the unburrow animation, and
        /// can attack the enemy the base left in Enemy.
        /// </summary>
        public override void SetEnemy(NxGamePawn newEnemy)
        {
            base.SetEnemy(newEnemy);

            // Support Burrow animation
            if (null == myGamePawn || false == myGamePawn.CanBurrow)
            {
                return;
            }

            if (null == newEnemy)
            {
                if (myGamePawn.HasBurrowedAnim && false == myGamePawn.bBurrowed)
                {
                    myGamePawn.PlayBurrowAnimation();
                }
            }
            else if (false == myGamePawn.HasBurrowedAttack && myGamePawn.HasUnburrowAnim && myGamePawn.bBurrowed && this.CanAttack(this.Enemy))
            {
                myGamePawn.PlayUnburrowAnimation();
            }
        }

        /// <summary>
        /// HUNT RESET TARGET BECAUSE COULD NOT ACQUIRE A PATH
        /// </summary>
        public override void LoseEnemy()
        {
            // Enemy is cleared before the base runs. The pawn then burrows if no valid enemy
            // remains and it can burrow, has the animation, and is not already burrowed.
            this.Enemy = null;

            base.LoseEnemy();

            // Support Burrow animation
            if (!this.HasValidEnemy() && myGamePawn.CanBurrow && myGamePawn.HasBurrowedAnim && false == myGamePawn.bBurrowed)
            {
                myGamePawn.PlayBurrowAnimation();
            }
        }

        public override void EnemyNotVisible()
        {
            // Same burrow rule as LoseEnemy, applied after the base handles the lost sight.
            base.EnemyNotVisible();
            
            // Support Burrow animation
             if (!this.HasValidEnemy() && myGamePawn.CanBurrow && myGamePawn.HasBurrowedAnim && false == myGamePawn.bBurrowed)
            {
                myGamePawn.PlayBurrowAnimation();
            }
        }

        /// <summary>
        /// Rejects pawns when either side is outside the world. Unless checks may be skipped, it
        /// also rejects pawns that are out of camera, beyond SightRadius in 2D, or, with a locked
        /// direction, outside the vision cone.
        /// </summary>
        public override bool SeePawn( NxGamePawn Other, bool bMaySkipChecks )
        {
            if( this.Pawn == null || Other == null )
                return false;

            if( this.AtOutsideOfWorld() || Other.Controller == null || Other.Controller.AtOutsideOfWorld() )
                return false;

            if( bMaySkipChecks == false )
            {
                if( this.CheckOutOfCamera( Other != null ) )
                    return false;

                if( MathHelperInternal.SizeSquared2D( this.Location - Other.Location ) > MathHelperInternal.Squared( this.Pawn.SightRadius ) )
                    return false;

                if( this.bLockDirection )
                {
                    Vector3 targetDirection = (Other.Location - this.Pawn.Location).normalized;
                    
                    Vector3 casterDirection = this.myGamePawn.GetPawnDirection();

                    // Vector2.Dot drops the z parts. With PeripheralVision 0.5 and unit-length
                    // directions, targets more than 60 degrees off the pawn's facing fail.
                    float dot = Vector2.Dot( targetDirection, casterDirection );

                    if( dot < this.Pawn.PeripheralVision )
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Seeing a pawn makes it the enemy whenever the turret has no valid one.
        /// </summary>
        public override void SeePlayer(NxGamePawn Seen)
        {
            base.SeePlayer(Seen);
            
            if (false == HasValidEnemy())
            {
                SetEnemy(Seen);
            }
        }
        #endregion
    }
}
