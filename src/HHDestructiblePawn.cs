/*
 * Makes an AI pawn that stays in place and can be destroyed: movement, speed, knockback,
 * knockdown, attack-range checks and weapon creation are overridden to report no motion or to do
 * nothing. On awake the pawn is marked not to be possessed. Once a family info is applied, it
 * turns off root-motion translation, finds a navigation obstacle under the mesh and flags the
 * local avoidance agent for deletion. TakeDamage runs the hit pipeline: evasion, defense by damage
 * type, invulnerability, game-level reduction and adjustment, hit notifications, then health loss.
 * At zero health, bPlayDeath decides between calling Died, which releases weapon, AI commands and
 * inventory before PlayDying, and only playing hit effects.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Game;
using Telnolor.Engine.Controller;
using Telnolor.PolyNav2D;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart 
{
    // ================================================
    /// <summary>
    /// Base Class for Destructible Ai Pawn
    /// </summary>
    //=================================================
    public class HHDestructiblePawn : HHAIPawn
    {
        /// <summary>
        /// Reports the pawn as unable to move, alongside the movement overrides below that report
        /// no motion.
        /// </summary>
        public override bool bCanMovable
        {
            get { return false; }
        }

        /// <summary>
        /// Holds the PolyNavObstacle found among the mesh's children; it stays null when there is
        /// no mesh or no such component.
        /// </summary>
        PolyNavObstacle thisPolyNavObstacle { get; set; }

        protected override void OnAwake()
        {
            base.OnAwake();

            // Runs after base.OnAwake so subclasses can override ModifyDefaultConfig and change
            // defaults the base set up.
            ModifyDefaultConfig();
        }
        
        protected virtual void ModifyDefaultConfig()
        {
            this.bDontPossess = true;
        }

        #region Avoidance
        /// <summary>
        /// Never too close, so range checks do not push an attacker away from a pawn that cannot
        /// reposition.
        /// </summary>
        public override bool TooCloseToAttack( NxActor Other )
        {
            return false;
        }

        public override bool TooCloseToAttack(NxActor Other, float fAdjustDistance)
        {
            return false;
        }

        #endregion

        #region Knockback / Knockdown / Mechanics

        /// <summary>
        /// Runs the base setup first so the spine animation, mesh and avoidance agent exist before
        /// they are changed here.
        /// </summary>
        protected override void SetCharacterClassFromInfo(HHFamilyInfo Info)
        {
            base.SetCharacterClassFromInfo(Info);

            if (this.spineAnimation != null)
            {
                // Keeps animations from moving the pawn through root motion.
                this.spineAnimation.bEnableRootMotionTranslation = false;
            }

            if (this.PawnMesh != null)
            {
                this.thisPolyNavObstacle = this.PawnMesh.gameObject.GetComponentInChildren<PolyNavObstacle>();
            }

            if (this.LocalAvoidanceAgent != null)
            {
                // Flags the avoidance agent for deletion because a stationary pawn has no path to
                // steer.
                this.LocalAvoidanceAgent.bDeleteMe = true;
            }
        }

        public override bool IsMoving()
        {
            return false;
        }

        public override float GetPawnSpeed()
        {
            return 0f;
        }

        /// <summary>
        /// Left empty so walking physics never moves the pawn.
        /// </summary>
        public override void physWalking(float deltaTime, int Iterations)
        {

        }

        protected override void CalcVelocity(ref Vector3 AccelDir, float DeltaTime, float MaxSpeed, float Friction, int bFluid, bool bBrake, int bBuoyant)
        {

        }

        /// <summary>
        /// Returning null means no weapon is ever created for this pawn.
        /// </summary>
        protected override HHGameWeapon CreateGameWeapon(HHGameWeaponArchetype newGameWeaponArchetype)
        {
            return null;
        }
        #endregion

        #region Health & Hit & Damage

        /// <summary>
        /// Knockback and knockdown are refused from every entry point, including the special-move
        /// ones.
        /// </summary>
        public override bool CanKnockback()
        {
            return false;
        }

        public override bool CanKnockdown()
        {
            return false;
        }

        public override bool CanKnockbackBySM(HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint)
        {
            return false;
        }

        public override bool PerformKnockbackBySM(HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint)
        {
            return false;
        }

        
        /// <summary>
        /// Applies evasion, defense and damage reduction, then plays hit feedback or dies
        /// </summary>
        /// <param name="DamageAmount"></param>
        /// <param name="InstigatedBy"></param>
        /// <param name="HitLocation"></param>
        /// <param name="Momentum"></param>
        /// <param name="damageType"></param>
        /// <param name="DamageCauser"></param>
        /// <param name="HitInfo"></param>
        public override void TakeDamage(int DamageAmount, NxController InstigatedBy, Vector3 HitLocation, Vector3 Momentum, string damageType, NxActor DamageCauser, ref NxActor.NxHitInfo HitInfo)
        {
            NxController newController = null;

            // Ignores hits once the game info is gone or the pawn is already dead, so a dead pawn
            // never gets a second Died call.
            if (NxWorldInfo.instance.GameInfo == null || Health <= 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(damageType))
            {
                damageType = typeof(NxDamageType).Name;
            }

            // A hit carries a skill archetype only when its OptionObject is an HHHitInfo; that
            // choice later picks the skill or plain hit notifications.
            HHSkillInventoryArchetype skillArcs = HitInfo.OptionObject is HHHitInfo ? ((HHHitInfo)HitInfo.OptionObject).thisSkillInventoryArchetype : null;
            // Checking evasion
            if (TotalEvasionRate >= NxWorldInfo.Random.value)
            {
                // An evaded hit is reported locally and to the local network player, then ends
                // with no damage or health change.
                NotifyEvadeHit(InstigatedBy, HitLocation, damageType);
                Telnolor.HiddenHeart.Networks.HHNetworkPlayer.LocalPC.NotifyEvadeHit(this, InstigatedBy, HitLocation, damageType);
                return;
            }

            bool bAttackPhysical = WorldInfo.GetDamageTypeValue<bool>(damageType, "bPhysical");
            bool bAttackMagical = WorldInfo.GetDamageTypeValue<bool>(damageType, "bMagical");
            int DamageDefense = 0;

            // Physical hits check physical defense and magical hits check magic defense; physical
            // wins when a type is flagged as both.
            if (bAttackPhysical)
            {
                DamageDefense = TotalPhysicsDefensePower;
            }
            else if (bAttackMagical)
            {
                DamageDefense = TotalMagicDefensePower;
            }
            else if (!WorldInfo.GetDamageTypeValue<bool>(damageType, "bArmorStops"))
            {
                // Damage that is neither physical nor magical and lacks bArmorStops loses the
                // physical defense by subtraction, clamped at zero: 30 damage against 12 defense
                // leaves 18.
                DamageAmount = Mathf.Max(0, DamageAmount - Mathf.Max(0, TotalPhysicsDefensePower));
            }

            if (bIsInvulnerable)
            {
                // Invulnerability zeroes damage after the evasion check, so invulnerable pawns can
                // still evade.
                DamageAmount = 0;
            }
            else if (bAttackMagical || bAttackPhysical)
            {
                // Scales by damageCoefficient and divides by defence. Example: 100 × 1.5 / 50
                // gives 3. A zero DamageDefense is treated as 1.
                DamageAmount = (int)(DamageAmount * damageCoefficient / (DamageDefense != 0 ? DamageDefense : 1));
            }

            if (HitLocation == Vector3.zero)
            {
                // A zero vector counts as no hit location, so feedback plays at the hit-point
                // socket.
                HitLocation = HitPointSocketLocation;
            }

            // Negative results are clamped to zero before the game's damage reduction runs.
            int actualDamage = Mathf.Max(0, DamageAmount);
            // 데미지 리듀스
            NxSingleton<NxWorldInfo>.instance.GameInfo.ReduceDamage(ref actualDamage, this, InstigatedBy, HitLocation, ref Momentum, damageType, DamageCauser);

            if (actualDamage > 0)
            {
                // AdjustDamage is skipped for zero damage.
                AdjustDamage(ref actualDamage, ref Momentum, InstigatedBy, HitLocation, damageType, ref HitInfo, DamageCauser);
            }

            // Play Hit Feedback
            if (skillArcs != null)
            {
                if (bTakenCriticalHit)
                {
                    Telnolor.HiddenHeart.Networks.HHNetworkPlayer.LocalPC.NotifyTakeSkillCriticalHit(this, InstigatedBy, HitLocation, actualDamage, damageType, Momentum, bDamageAbsorbRateWhenDuringSkill);
                }
                else
                {
                    Telnolor.HiddenHeart.Networks.HHNetworkPlayer.LocalPC.NotifyTakeSkillHit(this, InstigatedBy, HitLocation, actualDamage, damageType, Momentum, bDamageAbsorbRateWhenDuringSkill);
                }
            }
            else
            {
                if (bTakenCriticalHit)
                {
                    NotifyCriticalHit(InstigatedBy, HitLocation, actualDamage, damageType, Momentum);
                    Telnolor.HiddenHeart.Networks.HHNetworkPlayer.LocalPC.NotifyCriticalHit(this, InstigatedBy, HitLocation, actualDamage, damageType, Momentum, bDamageAbsorbRateWhenDuringSkill);
                }
                else
                {
                    NotifyTakeHit(InstigatedBy, HitLocation, actualDamage, damageType, Momentum);
                    Telnolor.HiddenHeart.Networks.HHNetworkPlayer.LocalPC.NotifyTakeHit(this, InstigatedBy, HitLocation, actualDamage, damageType, Momentum, bDamageAbsorbRateWhenDuringSkill);
                }
            }

            // Health can go below zero here; the steps below decide whether that is lethal.
            Health -= actualDamage;

            if (Health <= 0 && SpecialMoves[(int)SpecialMove] is HSM_SkillMoveBase)
            {
                // A lethal hit during a skill special move leaves the pawn at 1 health, so the
                // death branch below is skipped until a later hit.
                Health = Mathf.Max(Health, 1);
            }

            if (actualDamage > 0 && InstigatedBy != null && InstigatedBy.PlayerReplicationInfo != null)
            {
                // Credits dealt damage to the instigator's stats only when the instigator has
                // replication info.
                InstigatedBy.PlayerReplicationInfo.IncreaseStatName("DamageDealAmount", actualDamage);
            }

            // 죽음 처리
            if (this.Health <= 0)
            {
                // With bPlayDeath false the pawn dies at once; otherwise it only records the
                // attacker and plays hit effects, leaving Died to other code.
                if (this.bPlayDeath == false)
                {
                    newController = InstigatedBy;
                    this.Died(newController, damageType, Momentum);
                }
                else
                {
                    if (InstigatedBy != null && InstigatedBy != this.Controller)
                    {
                        this.LastHitBy = InstigatedBy;
                    }
                    this.PlayTakeHitEffects(actualDamage, InstigatedBy, HitLocation, Momentum, damageType, DamageCauser, ref HitInfo);
                }
            }
            else
            {
                if (actualDamage > 0)
                {
                    // AddPulse is empty in this class, so this only does something in a subclass
                    // that overrides it.
                    this.AddPulse();
                }
                if (InstigatedBy != null && InstigatedBy != this.Controller)
                {
                    // Self-inflicted hits do not replace LastHitBy, which Died uses to credit
                    // world-caused kills.
                    this.LastHitBy = InstigatedBy;
                }

                this.PlayTakeHitEffects(actualDamage, InstigatedBy, HitLocation, Momentum, damageType, DamageCauser, ref HitInfo);
            }
        }

        
        /// <summary>
        /// Has no pulse
        /// </summary>
        public override void AddPulse()
        {
            
        }

        /// <summary>
        /// Has no pulse
        /// </summary>
        public override void RemovePulse()
        {
            
        }

        /// <param name="Killer"></param>
        /// <param name="damageType"></param>
        /// <param name="HitLocation"></param>
        /// <returns></returns>
        protected override bool Died(NxController Killer, string damageType, Vector3 HitLocation)
        {
            // 속성 파싱
            if (string.IsNullOrEmpty(damageType))
            {
                // A missing damage type falls back to the base NxDamageType name, as in
                // TakeDamage.
                damageType = typeof(NxDamageType).Name;
            }

            // 이미 삭제 처리가 되었거나, 게임이 끝났으면 종료
            if (this.bDeleteMe || NxWorldInfo.instance.GameInfo == null)
            {
                // Returns early if the pawn is already flagged for deletion or the game has ended,
                // so death runs once.
                return false;
            }

            if (this.WorldInfo.GetDamageTypeValue<bool>(damageType, "bCausedByWorld"))
            {
                // For world-caused damage with no killer, or with the pawn itself as killer, the
                // kill goes to the last attacker, if one is recorded.
                if (Killer == null || Killer == this.Controller)
                {
                    if (this.LastHitBy != null)
                    {
                        Killer = this.LastHitBy;
                    }
                }
            }

            // A null killer keeps the previous LastHitBy.
            this.LastHitBy = (Killer != null) ? Killer : this.LastHitBy;
            // Caps health at zero so later checks see the pawn as dead even if health was still
            // positive.
            this.Health = Mathf.Min(0, this.Health);

            if (this.Weapon != null)
            {
                this.Weapon.HolderDied();
            }

            if (myAIController != null)
            {
                myAIController.bHoldPosition = false;
                myAIController.ResetCommandList();
            }

            if (this.InvManager != null)
            {
                this.InvManager.OwnerDied();
            }

            // Clears the inventory reference after OwnerDied so the dead pawn no longer reaches
            // its inventory.
            myInvManager = null;
            PlayDying(damageType, HitLocation);
            
            return true; // has no meaning
        }
        #endregion
    }
}
