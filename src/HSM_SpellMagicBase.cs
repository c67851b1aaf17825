/*
 * Holds trace helpers for spell-style moves and a boss summon move built on them. The start trace
 * sits above the caster, and the end trace lies ahead at weapon range, half a body height down.
 * HSM_Summon makes the owner immune to damage and control effects. On start it raises the summon
 * and skill flags, resets notify tracking and plays the animation without calling the base start.
 * Each notify asks the level manager to summon minions, and the end of the animation clears the
 * summon flag.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Core;
    using Telnolor.Helper;
    using Telnolor.HiddenHeart.SpineExtends;
    using Spine;
    using UnityEngine;

    /// <summary>
    /// HSM_SpellMagicBase
    /// </summary>
    public class HSM_SpellMagicBase : HSM_SkillMoveBase
    {
        /// <summary>
        /// HSM_SpellMagicBase
        /// </summary>
        public HSM_SpellMagicBase()
        {
        }

        /// <summary>
        /// SequencialFireStartTrace
        /// </summary>
        protected Vector3 SequencialFireStartTrace()
        {
            // Without an owner, the origin is returned instead of throwing.
            if (null == HHPawnOwner)
            {
                return Vector3.zero;
            }

            // The start is 1.5 collision heights above the owner. For example, a height of 2 puts
            // it 3 units up.
            return HHPawnOwner.Location + Vector3.up * (HHPawnOwner.GetCollisionHeight() * 1.5f);
        }

        /// <summary>
        /// SquencialFireEndTrace
        /// </summary>
        /// <param name="WeaponRange"></param>
        protected Vector3 SquencialFireEndTrace(float WeaponRange)
        {
            if (null == HHPawnOwner)
            {
                return Vector3.zero;
            }

            // The end is WeaponRange beyond the collision edge on the facing side, half a height
            // down. For example, unflipped at the origin with radius 0.5, range 3 and height 2, it
            // is (3.5, -1, 0).
            if (HHPawnOwner.IsFlip == false)
            {
                return HHPawnOwner.Location + (Vector3.right * (HHPawnOwner.GetCollisionRadius() + WeaponRange)) + (Vector3.down * (HHPawnOwner.GetCollisionHeight() * 0.5f));
            }

            return HHPawnOwner.Location + (Vector3.left * (HHPawnOwner.GetCollisionRadius() + WeaponRange)) + (Vector3.down * (HHPawnOwner.GetCollisionHeight() * 0.5f));
        }
    }

    /// <summary>
    /// HSM_Summon
    /// </summary>
    public class HSM_Summon : HSM_SpellMagicBase
    {
        /// <summary>
        /// HSM_Summon
        /// </summary>
        public HSM_Summon()
        {

        }

        /// <summary>
        /// bIsInvulnerable
        /// </summary>
        public override bool bIsInvulnerable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmuneStun
        /// </summary>
        public override bool bImmuneStun
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmuneKnockdown
        /// </summary>
        public override bool bImmuneKnockdown
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmuneKnockback
        /// </summary>
        public override bool bImmuneKnockback
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmunePowerDown
        /// </summary>
        public override bool bImmunePowerDown
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// AICommandClass
        /// </summary>
        public override System.Type AICommandClass
        {
            get
            {
                return HHHelper.AICmd_Skill_SummonClass;
            }
        }

        /// <summary>
        /// SpecialMoveStarted
        /// </summary>
        /// <param name="bForced"></param>
        /// <param name="PrevMove"></param>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            bDoingSummon = true;
            bDoingSkillAttack = true;
            // Clearing the event time and setting the index to -1 lets the first notify of this
            // cast register.
            lastEventTime = 0.0f;
            lastCurrentEventIndex = -1;
            // At least one notify is always expected, even when none was configured.
            NumNotifies = Mathf.Max(1, NumNotifies);

            if (null != HHPawnOwner)
            {
                if (0.0f < AnimationDuration)
                {
                    HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration);
                }
                else
                {
                    HHPawnOwner.SM_Play(AnimName, SpeedModifier);
                }
            }
        }

        /// <summary>
        /// SM_AnimEndNotify
        /// </summary>
        /// <param name="skeletonAnimation"></param>
        /// <param name="state"></param>
        /// <param name="trackIndex"></param>
        /// <param name="loopCount"></param>
        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
            bDoingSummon = false;
            base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
        }

        protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
            // Both casts yield null when the owner is not a boss. The values are passed on
            // unchecked.
            HHAIBossController BossController = AIOwner as HHAIBossController;
            HHAIBossPawn BossPawn = HHPawnOwner as HHAIBossPawn;

            NxSingleton<Level.HHLevelManager>.instance.SummonMinions(BossController, BossPawn);
        }
    }
}
