/*
 * Raid-boss variant of the boss pawn that turns off most per-pawn reactions: no knockdown,
 * knockback or momentum, no distance limit on attacks, no teleport effect, no selection circle and
 * no overlay sign. It uses a raid-boss death special move and, on awake, adds the no-weapon AI
 * attack flag.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Pool;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
    public class HHAIRaidBossPawn : HHAIBossPawn
    {
        #region TelnolorFactory

        public HHAIRaidBossPawn()
        {
        }
        #endregion

        #region  Monobehaviour

        #endregion

        #region SM

        protected override System.Type SM_DeathAnimClass
        {
            get { return typeof(HSM_DeathRaidBoss); }
        }

        #endregion

        protected override void OnAwake()
        {
            base.OnAwake();

            // OR-ed in after base.OnAwake, so flags set earlier are kept.
            CanAIAttackFlags |= CommonConstant.EAIAttackFlag.EAIAttackFlag_NoWeapon;
        }

        public override bool IsRaidBoss
        {
            get
            {
                return true;
            }
        }

        public override void SetSelectionEnemyIndicator()
        {
        }

        public override void PlayTeleportEffect(bool bOut, bool bSound)
        {
        }

        public override bool CanKnockdown()
        {
            return false;
        }

        public override bool CanKnockback()
        {
            return false;
        }
        
        /// <summary>
        /// Both overloads return false, so distance never blocks an attack; this replaces the boss
        /// rule based on collision diameter.
        /// </summary>
        public override bool TooCloseToAttack(NxActor Other)
        {
            return false;
        }

        public override bool TooCloseToAttack(NxActor Other, float fAdjustDistance)
        {
            return false;
        }

        /// <summary>
        /// Zero momentum for both, in line with CanKnockdown and CanKnockback returning false.
        /// </summary>
        public override float knockbackMomentum { get { return 0.0f; } }
        public override float knockdownMomentum { get { return 0.0f; } }

        #region Renderer

        /// <summary>
        /// Empty, so the boss sign from HHAIBossPawn is never placed for a raid boss.
        /// </summary>
        public override void DrawRenderOverlay(NxPlayerController PC, NxHUD H, Vector3 CameraPosition, Vector3 CameraDir)
        {
        }
        #endregion
    }
}
