/*
 * Runs a special move in which the owner flies once across the screen from one side to the other
 * at a fixed height, damaging enemies it passes over, and then returns to the field.
 * SpecialMoveStarted picks a random direction, places the owner just outside one screen edge and
 * works out how many seconds the pass lasts. FixedTick then moves the transform along x by linear
 * interpolation. When the pass completes, FixedTick puts the owner back and forces the
 * SM_Enterance move. Tick runs alongside: it damages enemies under the owner's horizontal extent
 * and keeps a coroutine going that shakes the camera and sometimes spawns an explosion. HitEnemys
 * is shared by these steps and holds the pawns already handled in the current pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Effects;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.CameraExtend;

namespace Telnolor.HiddenHeart
{
    public class HSM_Bombard : HSM_SpecialAttackBase
    {
        /// <summary>
        /// Owner location when the move began; the owner is returned here after the pass unless a
        /// team game supplies a navigation point.
        /// </summary>
        private    Vector3                              SavedLocation             = Vector3.zero;
        protected  Vector3                              StartLocation             = Vector3.zero;
        protected  Vector3                              DestinationLocation       = Vector3.zero;
        /// <summary>
        /// x is reset every Tick to the left edge of the hit strip; y is set once at start to the
        /// bottom edge of the camera bounds and is the base height for explosion effects.
        /// </summary>
        protected  Vector2                              StartTrace                = Vector2.zero;

        /// <summary>
        /// Pawns already handled in this pass: enemies that took damage, plus allies and deleted
        /// pawns that were skipped. It is cleared at the start and end of each pass, so an enemy is
        /// damaged at most once per pass.
        /// </summary>
        protected  List<NxActor>                        HitEnemys                 = new List<NxActor>();

        private    float                                ScreenHalfWidth;
        private    float                                ScreenSpawnableHeight;

        /// <summary>
        /// Pass duration in seconds, compared against XYMoveAccum, which sums FixedTick delta
        /// times; zero or less means no pass is running.
        /// </summary>
        protected  float                                XYMoveLength;
        protected  float                                XYMoveAccum;
        protected  float                                Distance;
        protected  float                                EndTrace;

        /// <summary>
        /// Facing direction read at start after the owner is turned toward the destination, and
        /// used as the hit normal for the whole pass.
        /// </summary>
        private    Vector3                              FireDir;
        private    string                               DamageType;

        /// <summary>
        /// True while SpawnExplosionEffectsThread runs, so Tick keeps at most one such coroutine
        /// going.
        /// </summary>
        private    bool                                 bDoingSpawnExplosionEffectsThread;

        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Constructor.
        /// </summary>
        public                                          HSM_Bombard()
        {
            SpecialMove                                                 = HHGamePawn.ESpecialMove.SM_Bombard;

            AnimName                                                    = "Move";
            // Movement and physics are switched off; FixedTick writes the transform position
            // directly instead.
            _bDisableMovement                                           = true;
            bDisablePhysics                                             = true;
        }

        /// <summary>
        /// Always true, like the four immunity properties below, for the whole pass.
        /// </summary>
        public override bool                            bIsInvulnerable
        {
            get
            {
                return  true;
            }
        }

        public override bool                            bImmuneStun
        {
            get
            {
                return  true;
            }
        }

        public override bool                            bImmuneKnockdown
        {
            get
            {
                return  true;
            }
        }

        public override bool                            bImmuneKnockback
        {
            get
            {
                return  true;
            }
        }

        public override bool                            bImmunePowerDown
        {
            get
            {
                return  true;
            }
        }

        /// <summary>
        /// Update.
        /// </summary>
        public override void                            Tick(float DeltaTime)
        {
            if (cachedTransform == null || HHPawnOwner == null)
                return;

            // Hit tests run only while a pass is in progress. The strip spans one collision radius
            // either side of the owner's x, whatever a pawn's y; at x 5 with radius 1, any enemy
            // with 4 <= x <= 6 is hit.
            if (XYMoveLength > 0.0f)
            {
                StartTrace.x                                    = cachedTransform.position.x
                                                                    - HHPawnOwner.GetCollisionRadius();
                EndTrace                                        = cachedTransform.position.x
                                                                    + HHPawnOwner.GetCollisionRadius();

                NxGamePawn                  HitPawn             = null;
                // Walks the global pawn list. Allies and deleted pawns go straight into HitEnemys
                // without damage, so later frames skip them. Enemies inside the strip take one hit
                // and are then added.
                for (HitPawn = NxGamePawn.AllPawns; HitPawn != null; HitPawn = HitPawn.NextPawn)
                {
                    if (HitEnemys.Contains(HitPawn))
                        continue;

                    if (HitPawn.bDeleteMe || HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HitPawn, HHPawnOwner))
                        HitEnemys.Add(HitPawn);
                    else if (StartTrace.x <= HitPawn.Location.x)
                    {
                        if (EndTrace >= HitPawn.Location.x)
                        {
                            ProcessInstantHit(HitPawn, FireDir, 1, DamageType);
                            HitEnemys.Add(HitPawn);
                        }
                    }
                }

                // Starts the next shake-and-explosion run as soon as the previous one finishes, so
                // effects continue for the whole pass.
                if (!bDoingSpawnExplosionEffectsThread)
                    HHPawnOwner.StartCoroutine(SpawnExplosionEffectsThread());
            }
        }

        public override void                            FixedTick(float DeltaTime)
        {
            if (cachedTransform == null || HHPawnOwner == null)
                return;

            // Position before this step, used at the end to derive velocity.
            Vector3                         PosTmp      = cachedTransform.position;
            if (XYMoveLength > 0.0f)
            {
                Vector3                     PosTmp2     = cachedTransform.position;
                XYMoveAccum                             += DeltaTime;
                // Mathf.Lerp clamps its factor to 0..1, so x stops at the destination; y is pinned
                // to the start height and z is kept from the transform.
                PosTmp2.x                               = Mathf.Lerp(StartLocation.x, DestinationLocation.x, XYMoveAccum / XYMoveLength);
                PosTmp2.y                               = StartLocation.y;
                PosTmp2.z                               = cachedTransform.position.z;

                cachedTransform.position                = PosTmp2;

                // The pass is finished, so timers and the hit list are cleared. In a team game the
                // owner is placed at a navigation point picked by HHTeamGame, or at SavedLocation
                // if none is returned; other game modes always use SavedLocation. After that,
                // SM_Enterance is forced.
                if (XYMoveAccum / XYMoveLength >= 1.0f)
                {
                    XYMoveLength                        = 0.0f;
                    XYMoveAccum                         = 0.0f;

                    lastEventTime                       = 0.0f;
                    HitEnemys.Clear();

                    if ((HHPawnOwner.WorldInfo.GameInfo as HHTeamGame) != null)
                    {
                        HHLevelZoneNavigationPoint navigationPoint = (HHPawnOwner.WorldInfo.GameInfo as HHTeamGame).PickNavigationPoint();
                        if (navigationPoint != null)
                            HHPawnOwner.Location    = navigationPoint.position;
                        else
                            HHPawnOwner.Location    = SavedLocation;
                    }
                    else
                        HHPawnOwner.Location        = SavedLocation;


                    bDoingBombard       = false;
                    HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance, true);
                }
            }
            else
            {
                // With no pass running, the move goes straight to SM_Enterance.
                bDoingBombard           = false;
                HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance, true);
            }


            // Velocity is the distance moved in this step over DeltaTime; for example, 0.3 units
            // in 0.02 s gives 15 units per second.
            HHPawnOwner.Velocity    = (cachedTransform.position - PosTmp) / DeltaTime;
        }

        public override void                            SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            bDoingBombard                                           = true;

            DamageType                                              = GetDamageType(0);

            // orthographicSize is the half-height, so times aspect gives the full half-width.
            ScreenHalfWidth                                         = HHNetworkPlayer.LocalPC.PlayerCamera.orthographicSize * HHNetworkPlayer.LocalPC.PlayerCamera.aspect;

            // Camera bounds give the height band for explosions. When no bounds are set (the
            // center equals NxHelper.outOfTheWay), the camera position replaces the center, while
            // the size still comes from the bounds.
            Vector3 cameraBoundsCenter                              = HHLevelManager.GetBoundsCenter();
            Vector3 cameraBoundsSize                                = HHLevelManager.GetBoundsSize();
            if (cameraBoundsCenter == NxHelper.outOfTheWay)
            {
                cameraBoundsCenter                                  = HHNetworkPlayer.LocalPC.PlayerCamera.transform.position;
            }

            ScreenSpawnableHeight                                   = cameraBoundsSize.y;

            lastEventTime                                           = 0.0f;
            HitEnemys.Clear();

            if (HHPawnOwner != null)
            {
                SavedLocation                                       = HHPawnOwner.Location;

                StartLocation                                       = SavedLocation;
                DestinationLocation                                 = SavedLocation;

                // A coin flip picks the direction. The start is two collision radii beyond one
                // screen edge and the destination four radii beyond the other. With camera x 0,
                // half-width 10, radius 1 and a left start, the pass runs from -12 to 14, a
                // Distance of 26.
                if (NxWorldInfo.Random.value >= 0.5f)
                {
                    StartLocation.x                                 = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position.x
                                                                        - ScreenHalfWidth
                                                                        - HHPawnOwner.GetCollisionRadius() * 2.0f;
                    DestinationLocation.x                           = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position.x
                                                                        + ScreenHalfWidth
                                                                        + HHPawnOwner.GetCollisionRadius() * 4.0f;
                }
                else
                {
                    StartLocation.x                                 = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position.x
                                                                        + ScreenHalfWidth
                                                                        + HHPawnOwner.GetCollisionRadius() * 2.0f;
                    DestinationLocation.x                           = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position.x
                                                                        - ScreenHalfWidth
                                                                        - HHPawnOwner.GetCollisionRadius() * 4.0f;
                }


                StartLocation.y                                     = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position.y
                                                                        + HHGame.cachedScreenHeight * 0.5f
                                                                        + HHPawnOwner.GetCollisionHeight() * 0.5f;
                DestinationLocation.y                               = StartLocation.y;

                Distance                                            = Mathf.Abs(StartLocation.x - DestinationLocation.x);

                // The owner is placed before the z values below are overwritten, so it keeps the z
                // it had when the move began.
                HHPawnOwner.Location                                = StartLocation;

                StartTrace.y                                        = cameraBoundsCenter.y
                                                                        - cameraBoundsSize.y * 0.5f;
                StartLocation.z                                     = cameraBoundsCenter.y;
                DestinationLocation.z                               = StartLocation.z;

                // Turning toward the destination first makes the direction read into FireDir point
                // along the flight.
                HHPawnOwner.ChangeDirection(DestinationLocation);

                XYMoveAccum                                         = 0.0f;
                // Duration is Distance over 2.5 times the pawn speed in pixel-perfect units;
                // Distance 26 with speed times unit 4 gives 26 / 10 = 2.6 seconds.
                XYMoveLength                                        = Distance
                                                                        / (2.5f * HHPawnOwner.GetPawnSpeed() * HHGame.MakePixelPerfectUnit);

                // Hidden for the pass and shown again in SpecialMoveEnded.
                HHPawnOwner.ToggleBlobShadow(false);

                HHPawnOwner.SM_Play(AnimName, HHPawnOwner.SpeedRateMultiplier, true, true, PlayBlendOutTime);

                FireDir                                             = HHPawnOwner.GetPawnDirection();
            }
        }

        public override void                            SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            HHPawnOwner.ToggleBlobShadow(true);

            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        /// <summary>
        /// Left empty so the base handler does not run when the animation ends; the move finishes
        /// from FixedTick instead.
        /// </summary>
        public override void                            SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        { }


        /// <summary>
        /// Deals the owner's TotalAttackPower with a momentum of 100 times the owner-to-target
        /// offset and a hit record carrying the skill's impact effect. It returns false only for a
        /// null actor and leaves HitEnemys to Tick.
        /// </summary>
        protected bool                                  ProcessInstantHit(NxActor HitActor, Vector2 RealTracerDir, int NumHits, string DamageType)
        {
            int         totalAttackPowerWithBonus   = 0;
            if (HitActor != null)
            {
                totalAttackPowerWithBonus           = HHPawnOwner.TotalAttackPower;

                HHHitInfo               hitInfo     = new HHHitInfo();
                {
                    hitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
                    hitInfo.ImpactEffect            = thisSkillInventoryArchetype.ImpactEffect;
                    hitInfo.CriticalImpactEffect    = thisSkillInventoryArchetype.ImpactEffect;
                }

                NxActor.NxHitInfo                   hitResult;
                {
                    hitResult.collider              = null;
                    hitResult.normal                = RealTracerDir;
                    hitResult.point                 = Vector3.zero;
                    hitResult.OptionObject          = hitInfo;
                }

                HitActor.TakeDamage(totalAttackPowerWithBonus
                    , HHPawnOwner.Controller
                    , Vector3.zero
                    , 100.0f * (HitActor.Location - HHPawnOwner.Location)
                    , DamageType
                    , HHPawnOwner
                    , ref hitResult);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Coroutine run on the owner. It shakes the camera once, then spawns zero or one
        /// explosion, since Random.Range with integer bounds excludes the upper bound. A run lasts
        /// two frames without an explosion and four with one; the flag then clears and Tick can
        /// start the next run.
        /// </summary>
        private IEnumerator                             SpawnExplosionEffectsThread()
        {
            bDoingSpawnExplosionEffectsThread           = true;
            yield return null;

            if (HHCamera.instance != null)
                HHCamera.instance.PlayShakeCamera(null, 1, true, 40.0f, 40.0f, 10000.0f, 0.4f);

            int         times                           = Random.Range(0, 2);
            Vector3     HitLocation                     = Vector3.zero;
            // Read after the first frame wait, so the effect follows the owner's position at that
            // moment.
            float       PawnLoc                         = cachedTransform.position.x;
            for (int i = 0;i < times; ++i)
            {
                // A random point within ScreenSpawnableHeight of the origin is shifted to the
                // pawn's x and to the vertical center used at start, because StartTrace.y plus
                // half the bounds height is that center. z then copies y.
                HitLocation                             = Random.insideUnitCircle * ScreenSpawnableHeight;
                HitLocation.x                           += PawnLoc;
                HitLocation.y                           += StartTrace.y + ScreenSpawnableHeight * 0.5f;
                HitLocation.z = HitLocation.y;
                SpawnExplosionEffects(HitLocation, Vector3.up);
                   
                yield return null;
                yield return null;
            }

            yield return null;
            bDoingSpawnExplosionEffectsThread           = false;
        }

        /// <summary>
        /// Reuses the projectile archetype's explosion emitter, so each call moves and reactivates
        /// that same object. Assigning Transform.parent keeps world position, so both branches
        /// leave it at HitLocation; only non-Spine emitters also have their rotation reset.
        /// </summary>
        private void                                    SpawnExplosionEffects(Vector3 HitLocation, Vector3 HitNormal)
        {
            if (thisProjectileArchetype != null)
            {
                NxEmitterBase                   Effect  = thisProjectileArchetype.P_ProjExplosion;
                if (Effect != null)
                {
                    if (Effect as HHSpineEmitter != null)
                    {
                        Effect.transform.position       = HitLocation;
                        Effect.transform.parent         = null;
                    }
                    else
                    {
                        Effect.transform.parent         = null;
                        Effect.transform.position       = HitLocation;
                        Effect.transform.rotation       = Quaternion.identity;
                    }

                    Effect.SetOwner(HHPawnOwner);
                    Effect.ActivateSystem();
                }

                // The sound plays only when a clip is set and the effects volume is above zero,
                // and it plays at that volume.
                if (thisProjectileArchetype.ExplosionSound != null
                    && HHPlayerSetting.instance.VolumeSFX > 0.0f)
                    HHPawnOwner.PlayClipAtPoint(thisProjectileArchetype.ExplosionSound
                        , HitLocation
                        , HHPlayerSetting.instance.VolumeSFX);
            }
        }

    }//end class HSM_Bombard
}//end namespace Telnolor.HiddenHeart
