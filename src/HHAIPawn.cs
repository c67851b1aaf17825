/*
 * Base for AI-controlled pawns. It holds default stats and a team number assigned from outside,
 * notifies the PlayMaker broadcaster on start, and raises a one-shot destroyed event. Teardown
 * starts in OnPreDestroy: it raises the event, plays the teleport-in effect if the pawn is removed
 * while alive, unpossesses the controller, and drops the red enemy selection circle before the
 * base call. OnDestroy raises the event only if it is still set. The selection circle comes from
 * the local player's team HUD and is released on death, dying and teardown.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Pool;
using Telnolor.Network;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
    public class HHAIPawn : HHGamePawn
    {
        #region AI

        [System.NonSerialized, HideInInspector]
        public System.Type _DefaultControllerClass = typeof (HHAIController);

        [System.NonSerialized, HideInInspector]
        public int DefaultCID;

        [System.NonSerialized, HideInInspector]
        public int DefaultHP;

        [System.NonSerialized, HideInInspector]
        public float DefaultATK;

        [System.NonSerialized, HideInInspector]
        public float DefaultPDEF;

        [System.NonSerialized, HideInInspector]
        public float DefaultMDEF;

        public int DefaultImmuneKnockdownRate { get; set; }

        public int DefaultImmuneKnockbackRate { get; set; }

        public int DefaultImmuneStunRate { get; set; }
        
        public int DefaultImmunePowerdownRate { get; set; }

        [System.NonSerialized, HideInInspector]
        public byte DefaultTeamNumber = 11;

        /// <summary>
        /// Non-null means a circle is held; SetSelectionEnemyIndicator checks this so it never
        /// requests a second one.
        /// </summary>
        protected SpriteRenderer SelectionEnemyCirle;

        public delegate void PawnDestroyedEvent(HHAIPawn AIPawn);

        /// <summary>
        /// Raised at most once: both OnPreDestroy and OnDestroy clear it right after raising it.
        /// </summary>
        public event PawnDestroyedEvent OnPawnDestroyed;

        #endregion



        #region TelnolorFactory
        #endregion

        #region Monobehaviour

        protected override void OnStart()
        {
            base.OnStart();


            Telnolor.HiddenHeart.PlayMaker.playMakerEventBroadcaster.NotifyPawnSpawned( this.Controller, this );
        }

        public override void PlayTeleportEffect(bool bOut, bool bSound)
        {
            // Nothing is spawned when CheckOutOfCamera() is true or for the out-teleport; only the
            // in-teleport gets the pooled emitter.
            if(CheckOutOfCamera())
            {
                return;
            }

            if (bOut) { return; }

            string effectDataPath = string.Empty;
            effectDataPath        = "Effects.SpellSkill.P_00011SkeletonData";

            var effect = NxSingleton<NxEmitterPool>.instance.GetEmitter(effectDataPath);
            if (effect != null)
            {
                // Unparented, so the emitter is not carried by the pawn's transform; it is placed
                // at the pawn's current position with identity rotation.
                effect.transform.parent    = null;
                effect.Location            = transform.position;
                effect.Rotation            = Quaternion.identity;
                effect.SetOwner(this);
                effect.ActivateSystem();
            }
        }

        /// <summary>
        /// Empty override, so the pawn creates no default controller.
        /// </summary>
        public override void SpawnDefaultController()
        {
        }

        public override void OnPreDestroy()
        {
            // Cleared after raising, so the OnDestroy check below finds it null and does not raise
            // it twice.
            if (OnPawnDestroyed != null)
            {
                OnPawnDestroyed(this);
                OnPawnDestroyed = null;
            }

            // A pawn removed while alive gets the in-teleport effect; e.g. Health 40 with
            // bPlayDeath false plays it, while Health 0 does not.
            if (bPlayDeath == false &&
                Health > 0)
            {
                PlayTeleportEffect(false, false);
            }

            // The controller is unpossessed and the reference cleared before base.OnPreDestroy
            // runs.
            if (Controller != null)
            {
                Controller.UnPossess();
                Controller = null;
            }

            //Release Enemy Deselection Indicator
            SetDeselectionEnemyIndicator();

            base.OnPreDestroy();
        }

        public override void OnDestroy()
        {
            if (OnPawnDestroyed != null)
            {
                OnPawnDestroyed(this);
                OnPawnDestroyed = null;
            }

            base.OnDestroy();
        }


        protected override bool Died(NxController Killer, string damageType, Vector3 HitLocation)
        {
            //Release Enemy Deselection Indicator
            SetDeselectionEnemyIndicator();
            // The selection circle is dropped before the base death handling.
            return base.Died(Killer, damageType, HitLocation);
        }

        public override void SetSelectionEnemyIndicator()
        {
            // The two early returns keep at most one circle per pawn and none for a pawn already
            // playing death.
            if (SelectionEnemyCirle != null)
                return;

            if (bPlayDeath)
                return;
            
            HHTeamHUD teamHUD = HHNetworkPlayer.LocalPC.MyHUD as HHTeamHUD;
            if (teamHUD != null)
            {
                // The size argument is CollisionSize2D.x and the color is red; the HUD returns the
                // renderer stored here.
                SelectionEnemyCirle = teamHUD.SetSelectionEnemyIndicator(this, CollisionSize2D.x / 1f, Color.red);
            }

        }

        public virtual void SetDeselectionEnemyIndicator()
        {
            if (SelectionEnemyCirle != null)
            {
                // Only unparents the renderer from the pawn and forgets it; the renderer itself is
                // not destroyed here.
                SelectionEnemyCirle.transform.parent = null;
                SelectionEnemyCirle = null;
            }
        }

        protected override void PlayDying( string damageTypeName, Vector3 HitLoc ) {
            // The same bPlayDeath guard as in the boss makes a repeated dying call skip both the
            // circle release and the base call.
            if( bPlayDeath ) { return; }

            //Release Enemy Deselection Indicator
            SetDeselectionEnemyIndicator();
            base.PlayDying( damageTypeName, HitLoc );
        }
        #endregion
    }
}
