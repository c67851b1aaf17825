/*
 * An AI pawn that stays in place: its speed, movement physics, movement checks and knockback are
 * all overridden to do nothing or return zero or false. It can still be knocked down, but only
 * when it has a "Down" animation and passes the immunity and random checks. When its class is set
 * from family info, it turns off burrowing and root-motion translation, finds a nav obstacle under
 * its mesh, and marks its local avoidance agent for deletion.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.PolyNav2D;

namespace Telnolor.HiddenHeart
{
    public class HHTurretPawn : HHAIPawn
    {
        private PolyNavObstacle thisPolyNavObstacle { get; set; }

        #region AoE preview related functions
        public override bool TooCloseToAttack(NxActor Other)
        {
            return false;
        }
        public override bool TooCloseToAttack(NxActor Other, float fAdjustDistance)
        {
            return false;
        }
        #endregion //#region AoE preview related functions

        #region Ability Stuff

        // knockback
        public override bool CanKnockback()
        {
            return false;
        }

        // knockdown
        public override bool CanKnockdown()
        {
            // A turret with no "Down" animation, or one that is burrowed, is never knocked down.
            if (null == GetAnimation("Down")
                || bBurrowed
                )
            {
                return false;
            }

            // The checks short-circuit in order, so the random value is drawn only for a pawn that
            // is vulnerable and not immune. With ImmuneKnockdownRate 0.3, a draw of 0.5 passes and
            // a draw of 0.2 blocks the knockdown.
            return !bIsInvulnerable
                   && !bImmuneKnockdown
                   && NxWorldInfo.Random.value > ImmuneKnockdownRate
                   && CanDoSpecialMove(ESpecialMove.SM_Knockdown, false)
                   ;
        }

        //knockback by special move
        public override bool CanKnockbackBySM(HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint)
        {
            return false;
        }
        public override bool PerformKnockbackBySM(HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint)
        {
            return false;
        }
        #endregion //#region Ability Stuff

        #region Basic Movement
        public override float GetPawnSpeed()
        {
            return 0.0f;
        }

        public override void physWalking(float deltaTime, int Iterations)
        {
        }

        protected override void CalcVelocity(ref Vector3 AccelDir, float DeltaTime, float MaxSpeed, float Friction, int bFluid, bool bBrake, int bBuoyant)
        {
        }

        public override bool IsMoving()
        {
            return false;
        }

        public override bool bCanMovable { get { return false; } }

        public override float MovementSpeed
        {
            get
            {
                return 0.0f;
            }
            set
            {
                // The setter still stores the value through the base, but reads through this
                // property always return 0.
                base.MovementSpeed = value;
            }
        }

        public override float knockbackMomentum
        {
            get
            {
                return 0.0f;
            }
        }
        public override float knockdownMomentum
        {
            get
            {
                return 0.0f;
            }
        }

        #endregion //#region Basic Movement

        #region Basic AI stuff
        protected override void SetCharacterClassFromInfo(HHFamilyInfo Info)
        {
            base.SetCharacterClassFromInfo(Info);

            // Runs the base setup first, then applies the turret-only changes on top of it.
            HasBurrowedMove = false;

            if (null != spineAnimation)
            {
                spineAnimation.bEnableRootMotionTranslation = false;
            }
            if (null != PawnMesh)
            {
                // GetComponentInChildren also searches the mesh object itself and gives null when
                // no obstacle is found.
                thisPolyNavObstacle = PawnMesh.gameObject.GetComponentInChildren<PolyNavObstacle>();
            }

            if (null != LocalAvoidanceAgent)
            {
                // Only flags the agent; the flag is acted on elsewhere, and the agent is skipped
                // when it is null.
                LocalAvoidanceAgent.bDeleteMe = true;
            }
        }
        #endregion //#region Basic AI stuff

    } //class HHTurretPawn
}
