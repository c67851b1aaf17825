/*
 * Runs a skill-based special move. It caches values from the assigned skill inventory's archetype,
 * plays the skill animation, and on each Tick compares the animation cursor with the archetype's
 * notify times to call NotifyEvent, NotifyTick and NotifyEnd, which subclasses override to do the
 * skill's work. SkillInventory must be assigned before the move starts, because its setter fills
 * the cached range, damage-type and notify fields that SpecialMoveStarted and Tick read. When the
 * inventory is manually active, the start also turns on bullet time, the camera glow, controller
 * focus and a focused render layer, and EndBulletTime or SpecialMoveEnded undoes them. The bDoing
 * flags live on the AI owner, and the progress fields are reset at both start and end.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor;
    using Telnolor.Core;
    using Telnolor.Engine;
    using Telnolor.Engine.Controller;
    using Telnolor.Helper;
    using Telnolor.HiddenHeart.Archetype;
    using Telnolor.HiddenHeart.CameraExtend;
    using Telnolor.HiddenHeart.Networks;
    using Telnolor.HiddenHeart.SpineExtends;
    using Spine;
    using System;
    using UnityEngine;

    public abstract class HSM_SkillMoveBase : HHSpecialMove
    {
        private HHMaterialImpactEffect _DefaultImpactEffect;
        /// <summary>
        /// Set from the archetype's damage radius: true only when that scaled radius is above zero.
        /// </summary>
        protected bool bApplyRadiusDamage;
        private HHSkillInventory _SkillInventory;
        /// <summary>
        /// Animation time already handled by Tick; notifies at or after it are still pending. Reset
        /// to 0 on start and end.
        /// </summary>
        protected float lastEventTime;
        /// <summary>
        /// Index of the last notify the cursor has passed, or -1 for none yet. It stops the nearest
        /// pending notify from firing twice.
        /// </summary>
        protected int lastCurrentEventIndex = -1;
        private SkillAnimNotifyEvent[] _SkillAnimNotifyEvents;
        private HHSkillInventoryArchetype _thisSkillInventoryArchetype;
        private HHSkillInventory.TimedInventoryArchetype _timedInventoryArchetype;
        private HHProjectileArchetype _thisProjectileArchetype;
        private string[] _MyDamageType;
        private string _OptionObject;
        private float _SkillRange;
        private float _DamageRadius;
        /// <summary>
        /// Count of SkillAnimNotifyEvents; zero makes Tick return at once.
        /// </summary>
        protected int NumNotifies;
        /// <summary>
        /// Animation time at which bullet time ends. A value of zero or below, such as the -1
        /// default, means no bullet time is running.
        /// </summary>
        protected float bulletTimeDuration = -1f;

        /// <summary>
        /// All five immunity flags follow the same rule: they hold only while a skill inventory is
        /// assigned and manually active.
        /// </summary>
        public override bool bIsInvulnerable =>
            ((SkillInventory != null) && SkillInventory.ManualActive);

        public override bool bImmuneStun =>
            ((SkillInventory != null) && SkillInventory.ManualActive);

        public override bool bImmuneKnockdown =>
            ((SkillInventory != null) && SkillInventory.ManualActive);

        public override bool bImmuneKnockback =>
            ((SkillInventory != null) && SkillInventory.ManualActive);

        public override bool bImmunePowerDown =>
            ((SkillInventory != null) && SkillInventory.ManualActive);

        public HHMaterialImpactEffect ImpactEffect
        {
            get => 
                this._DefaultImpactEffect;
            set => 
                this._DefaultImpactEffect = value;
        }

        public HHSkillInventory SkillInventory
        {
            get => 
                this._SkillInventory;
            set
            {
                this._SkillInventory = value;
                // Every assignment, including null, runs OnSkillInventoryUpdate to refresh the
                // cached archetype fields.
                this.OnSkillInventoryUpdate();
            }
        }

        /// <summary>
        /// Copies the archetype's projectile, damage types, option object and notify events into
        /// fields. It also scales SkillRange and Range by HHGame.MakePixelPerfectUnit, so the
        /// stored ranges are already in scaled units.
        /// </summary>
        protected virtual void OnSkillInventoryUpdate()
        {
            if (this._SkillInventory != null)
            {
                this._thisSkillInventoryArchetype = this._SkillInventory.thisSkillInventoryArchetype;
                this._timedInventoryArchetype = this._SkillInventory.timedInventoryArchetype;
                if (this._thisSkillInventoryArchetype != null)
                {
                    this._thisProjectileArchetype = this._thisSkillInventoryArchetype.thisProjectileArchetype;
                    this._MyDamageType = this._thisSkillInventoryArchetype.myDamageType;
                    this._SkillRange = this._thisSkillInventoryArchetype.SkillRange * HHGame.MakePixelPerfectUnit;
                    this._DamageRadius = this._thisSkillInventoryArchetype.Range * HHGame.MakePixelPerfectUnit;
                    this._OptionObject = this._thisSkillInventoryArchetype.OptionObject;
                    this._SkillAnimNotifyEvents = this._thisSkillInventoryArchetype.SkillAnimNotifyEvents;
                }
                this.bApplyRadiusDamage = this._DamageRadius > 0f;
                this.NumNotifies = (this.SkillAnimNotifyEvents != null) ? this.SkillAnimNotifyEvents.Length : 0;
            }
        }

        /// <summary>
        /// The bDoing flags are kept on the AI owner. Without one, reads return false and writes
        /// are dropped.
        /// </summary>
        public bool bDoingSkillAttack
        {
            get
            {
                if (this.AIOwner != null)
                {
                    return this.AIOwner.bDoingSkillAttack;
                }
                return false;
            }
            set
            {
                if (this.AIOwner != null)
                {
                    this.AIOwner.bDoingSkillAttack = value;
                }
            }
        }

        public bool bDoingBombard
        {
            get
            {
                if (this.AIOwner != null)
                {
                    return this.AIOwner.bDoingBombard;
                }
                return false;
            }
            set
            {
                if (this.AIOwner != null)
                {
                    this.AIOwner.bDoingBombard = value;
                }
            }
        }

        public bool bDoingRush
        {
            get
            {
                if (this.AIOwner != null)
                {
                    return this.AIOwner.bDoingRush;
                }
                return false;
            }
            set
            {
                if (this.AIOwner != null)
                {
                    this.AIOwner.bDoingRush = value;
                }
            }
        }

        public bool bDoingBreathOfDragon
        {
            get
            {
                if (this.AIOwner != null)
                {
                    return this.AIOwner.bDoingBreathOfDragon;
                }
                return false;
            }
            set
            {
                if (this.AIOwner != null)
                {
                    this.AIOwner.bDoingBreathOfDragon = value;
                }
            }
        }

        public bool bDoingSummon
        {
            get
            {
                if (this.AIOwner != null)
                {
                    return this.AIOwner.bDoingSummon;
                }
                return false;
            }
            set
            {
                if (this.AIOwner != null)
                {
                    this.AIOwner.bDoingSummon = value;
                }
            }
        }

        public SkillAnimNotifyEvent[] SkillAnimNotifyEvents =>
            this._SkillAnimNotifyEvents;

        public HHSkillInventoryArchetype thisSkillInventoryArchetype =>
            this._thisSkillInventoryArchetype;

        public HHSkillInventory.TimedInventoryArchetype timedInventoryArchetype =>
            this._timedInventoryArchetype;

        /// <summary>
        /// True only when the timed inventory archetype exists, has a classType, and is flagged as
        /// a powerdown.
        /// </summary>
        public bool bIsPowerdownTimedInventory =>
            ((((this.timedInventoryArchetype != null) && (this.timedInventoryArchetype.classType != null)) && this.timedInventoryArchetype.bIsPowerdownTimedInventory));

        public HHProjectileArchetype thisProjectileArchetype =>
            this._thisProjectileArchetype;

        /// <summary>
        /// Picks the damage type for a notify index. With no array it returns the magic type. An
        /// index below zero or past the end falls back to the last entry, so with types {A, B},
        /// index 5 gives B.
        /// </summary>
        public string GetDamageType(int NotifyIndex)
        {
            if (this._MyDamageType == null)
            {
                return "HHDmgType_Magic";
            }
            if ((NotifyIndex < 0) || (this._MyDamageType.Length <= NotifyIndex))
            {
                return this._MyDamageType[this._MyDamageType.Length - 1];
            }
            return this._MyDamageType[NotifyIndex];
        }

        public string OptionObject =>
            this._OptionObject;

        public float SkillRange
        {
            get
            {
                // A stored range of zero falls back to the owner's weapon range, scaled by the
                // same unit factor.
                if (this._SkillRange == 0f)
                {
                    return (base.HHPawnOwner.GetWeaponRange() * HHGame.MakePixelPerfectUnit);
                }
                return this._SkillRange;
            }
        }

        public float DamageRadius
        {
            get => 
                this._DamageRadius;
            set => 
                this._DamageRadius = value;
        }

        protected virtual void ApplyTimedInventory(HHGamePawn otherPawn)
        {
            // Gives the target the skill's timed inventory, credited to the owner. Null, dead or
            // outside-the-world pawns are skipped, and so is a move with no timed inventory
            // archetype.
            if ((((otherPawn != null) && (otherPawn.Health > 0)) && ((this.timedInventoryArchetype != null) && !otherPawn.AtOutsideOfWorld())))
            {
                otherPawn.CreateTimedInventory(this.timedInventoryArchetype, base.HHPawnOwner);
            }
        }

        protected override bool InternalCanDoSpecialMove()
        {
            // Allowed only when the owner is alive, a skill inventory is assigned with
            // remainedTime exactly zero, bCanNotBeUsedSkill is HHFalse, and the owner is not
            // stunned, knocked down or knocked back.
            return ((((((base.HHPawnOwner != null) && (base.HHPawnOwner.Health > 0)) && ((this.SkillInventory != null) && (this.SkillInventory.remainedTime == 0f))) && (base.HHPawnOwner.bCanNotBeUsedSkill == HHBOOL.HHFalse)) && (!base.HHPawnOwner.IsStunned() && !base.HHPawnOwner.IsKnockdown())) && !base.HHPawnOwner.IsKnockback());
        }

        /// <summary>
        /// Both override queries answer false for every move.
        /// </summary>
        public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove) => 
            false;

        public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove) => 
            false;

        /// <summary>
        /// Clears the Tick progress and the skill-attack flag. For a manually active skill it puts
        /// the caster back on the player layer. If bullet time is still running, for example
        /// because Tick never reached bulletTimeDuration, it ends it before the base handling.
        /// </summary>
        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            this.lastEventTime = 0f;
            this.lastCurrentEventIndex = -1;
            this.bDoingSkillAttack = false;
            if (this.SkillInventory != null)
            {
                if (this.SkillInventory.ManualActive)
                {
                    base.HHPawnOwner.spineAnimation.gameObject.layer = CommonConstant.msPlayerLayer;
                }
                if ((this.bulletTimeDuration > 0f) && this.SkillInventory.ManualActive)
                {
                    EndBulletTime();
                }
            }
            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        /// <summary>
        /// Resets progress, marks the skill attack on the AI owner, and plays AnimName scaled by
        /// the owner's FireRateMultiplier. The value SM_Play returns is kept as time, which stays 1
        /// when there is no owner.
        /// </summary>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            this.NumNotifies = (this.SkillAnimNotifyEvents != null) ? this.SkillAnimNotifyEvents.Length : 0;
            this.lastEventTime = 0f;
            this.lastCurrentEventIndex = -1;
            this.bDoingSkillAttack = true;
            this.bulletTimeDuration = -1f;
            float time = 1f;
            if (base.HHPawnOwner != null)
            {
                time = base.HHPawnOwner.SM_Play(this.AnimName, base.HHPawnOwner.FireRateMultiplier, true, false, this.PlayBlendOutTime);
            }
            if ((this.SkillInventory != null) && this.SkillInventory.ManualActive)
            {
                // Bullet time lasts until just before the first notify, or before the end of the
                // animation when there are none, clamped to [0.066, time]. With a first notify at
                // 0.5 and time 1.2 it is 0.434. With a first notify at 0.03, the result -0.036 is
                // raised to 0.066.
                this.bulletTimeDuration = Mathf.Clamp((((this._SkillAnimNotifyEvents != null) && (this._SkillAnimNotifyEvents.Length > 0)) ? this._SkillAnimNotifyEvents[0].Time : time) - 0.066f, 0.066f, time);
                bool flag = HHBulletTimeManager.ActivateBulletTime(base.HHPawnOwner, HHTeamHUD.DarkGrayColor, HHTeamHUD.GrayColor);
                if (HHCamera.instance != null)
                {
                    HHCamera.instance.ActivateGlowSystem(base.HHPawnOwner.transform);
                }
                // The local controller focuses on the caster only when ActivateBulletTime returned
                // true.
                if (flag)
                {
                    ((NxController) HHNetworkPlayer.LocalPC).Focus = base.HHPawnOwner;
                }
                // Moves the caster's animation object to the focused layer; SpecialMoveEnded
                // restores the player layer.
                base.HHPawnOwner.spineAnimation.gameObject.layer = CommonConstant.msFocusedLayer;
            }
        }

        /// <summary>
        /// Builds frustum planes from Camera.main for a single check. Callers testing many pawns
        /// can compute the planes once and use the ref overload.
        /// </summary>
        protected bool OutOfCameraView(HHGamePawn OtherPawn)
        {
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
            return this.OutOfCameraView(ref planes, OtherPawn);
        }

        /// <summary>
        /// True only when the pawn's renderer bounds touch none of the planes. Null planes or a
        /// null pawn count as in view.
        /// </summary>
        protected bool OutOfCameraView(ref Plane[] planes, HHGamePawn OtherPawn)
        {
            if (((planes != null) && (OtherPawn != null)) && !GeometryUtility.TestPlanesAABB(planes, OtherPawn.PawnRendererBounds))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ends the manual skill's focus effect: the glow, the bullet time and the camera's focus on
        /// the caster. bulletTimeDuration is set to -1 so this runs only once.
        /// </summary>
        private void EndBulletTime()
        {
            if (HHCamera.instance != null)
            {
                HHCamera.instance.DeactivateGlowSystem();
            }
            this.bulletTimeDuration = -1f;
            HHBulletTimeManager.DeactivateBulletTime(base.HHPawnOwner);
            // Focus is cleared only if it still points at the caster, so a focus set elsewhere in
            // the meantime is kept.
            if (((NxController) HHNetworkPlayer.LocalPC).Focus == base.HHPawnOwner)
            {
                ((NxController) HHNetworkPlayer.LocalPC).Focus = null;
            }
        }

        /// <summary>
        /// Turns the animation cursor into notify calls. Each frame covers the span from
        /// lastEventTime to the current cursor. Notifies whose Time lies inside that span fire
        /// NotifyEvent in index order. Notifies with a Duration get NotifyTick while running and
        /// NotifyEnd once the cursor passes their end.
        /// </summary>
        public override void Tick(float DeltaTime)
        {
            // Nothing runs without a live owner, an active skill attack and at least one notify.
            // For a move with no notifies, bullet time is therefore ended by SpecialMoveEnded.
            if ((((base.HHPawnOwner == null) || base.HHPawnOwner.bDeleteMe) || !this.bDoingSkillAttack) || (this.NumNotifies == 0))
            {
                return;
            }
            float nowCursor = base.HHPawnOwner.GetCurrentAnimationTime();
            // A negative cursor is ignored for this frame.
            if (nowCursor >= 0f)
            {
                if ((this.bulletTimeDuration > 0f) && (this.bulletTimeDuration <= nowCursor))
                {
                    EndBulletTime();
                }
                // The DeltaTime parameter is replaced by how far the cursor moved since
                // lastEventTime. If it did not move forward, nothing fires.
                DeltaTime = MathHelper.Precision(nowCursor - this.lastEventTime);
                if ((DeltaTime > 0f) && (this.SkillAnimNotifyEvents != null))
                {
                    float animTimeStep = DeltaTime;
                    int currentEventIndex = -1;
                    float dt = 10000f;
                    float inTotalDuration = 10000f;
                    // Finds the nearest notify at or after lastEventTime: dt is its distance and
                    // inTotalDuration its Time.
                    for (int i = 0; i < this.NumNotifies; i++)
                    {
                        float currentEvent = this.SkillAnimNotifyEvents[i].Time;
                        float timeStep = currentEvent - this.lastEventTime;
                        if (timeStep >= 0f)
                        {
                            if (timeStep < dt)
                            {
                                dt = timeStep;
                                currentEventIndex = i;
                                inTotalDuration = currentEvent;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    for (int i = 0; i < this.NumNotifies; i++)
                    {
                        if (this.SkillAnimNotifyEvents[i].Duration > 0f)
                        {
                            float animBeginTime = this.SkillAnimNotifyEvents[i].Time;
                            float animEndTime = animBeginTime + this.SkillAnimNotifyEvents[i].Duration;
                            // Both bounds are strict, so a ranged notify gets its first NotifyTick
                            // on the frame after lastEventTime has passed its start. The step
                            // passed along is capped at the notify's Duration.
                            if ((this.lastEventTime < animEndTime) && (this.lastEventTime > animBeginTime))
                            {
                                this.NotifyTick(i, this.lastEventTime, Mathf.Min(DeltaTime, this.SkillAnimNotifyEvents[i].Duration), this.SkillAnimNotifyEvents[i].Duration);
                                if (nowCursor >= animEndTime)
                                {
                                    this.NotifyEnd(i, this.SkillAnimNotifyEvents[i].Time + this.SkillAnimNotifyEvents[i].Duration);
                                }
                            }
                        }
                    }
                    // The cursor is stored before events fire, so the next frame starts from here.
                    this.lastEventTime = nowCursor;
                    if (((currentEventIndex != -1) && (this.lastCurrentEventIndex != currentEventIndex)) && (currentEventIndex < this.NumNotifies))
                    {
                        // animTimeStep becomes nowCursor minus the event's Time, and only a
                        // positive remainder means the cursor has passed it. Trace with
                        // lastEventTime 0.2, cursor 0.5 and events at 0.3, 0.45 and 0.6: event 0
                        // is nearest (dt 0.1), and the remainder 0.2 fires it. The gap 0.15 leaves
                        // 0.05 and fires event 1. The next gap 0.15 makes the remainder negative,
                        // so event 2 waits.
                        animTimeStep -= dt;
                        animTimeStep = MathHelper.Precision(animTimeStep);
                        if (animTimeStep > 0f)
                        {
                            this.lastCurrentEventIndex = currentEventIndex;
                        }
                        // The walk advances by index and subtracts the gaps between consecutive
                        // Times. Several notifies passed in one frame therefore all fire, and the
                        // notifies are expected in ascending Time order.
                        while (animTimeStep > 0f)
                        {
                            this.NotifyEvent(currentEventIndex, this.SkillAnimNotifyEvents[currentEventIndex].Time);
                            currentEventIndex++;
                            if (currentEventIndex < this.NumNotifies)
                            {
                                dt = this.SkillAnimNotifyEvents[currentEventIndex].Time - inTotalDuration;
                                animTimeStep -= dt;
                                inTotalDuration = this.SkillAnimNotifyEvents[currentEventIndex].Time;
                                if (animTimeStep > 0f)
                                {
                                    this.lastCurrentEventIndex = currentEventIndex;
                                }
                                continue;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hooks for subclasses, empty here: NotifyEnd runs when a ranged notify finishes,
        /// NotifyEvent when the cursor passes a notify's Time, and NotifyTick on each frame inside
        /// a ranged notify.
        /// </summary>
        protected virtual void NotifyEnd(int NotifyIndex, float AnimCurrentTime)
        {
        }

        protected virtual void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
        }

        protected virtual void NotifyTick(int NotifyIndex, float AnimCurrentTime, float AnimTimeStep, float InTotalDuration)
        {
        }

        public override void AnimNotify_DrawGuidedProjectile(HHSpineAnimNotifyScriptable_GuidedProjectile animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
        {
            // Plays the notify's effect package on the pawns the skill's RangeType selects.
            // RangeType values other than 0, 1, 2 and 5 play nothing.
            if (((base.HHPawnOwner != null) && (animNotifyData != null)) && (!string.IsNullOrEmpty(animNotifyData.SpineEffectAssetPackage) && (this.SkillInventory != null)))
            {
                if (this.SkillInventory.thisSkillInventoryArchetype != null)
                {
                    // Type 0: only the owner's current enemy, if it is alive.
                    if (this.SkillInventory.thisSkillInventoryArchetype.RangeType == 0)
                    {
                        if ((base.HHPawnOwner.EnemyPawn != null) && (base.HHPawnOwner.EnemyPawn.Health > 0))
                        {
                            base.HHPawnOwner.EnemyPawn.AnimNotify_PlayEffect(animNotifyData, animNotifyData.SpineEffectAssetPackage);
                        }
                    }
                    else if (this.SkillInventory.thisSkillInventoryArchetype.RangeType == 1)
                    {
                        // Type 1: living enemies on the side the weapon fires toward and within
                        // DamageRadius, compared squared in 2D. With the owner at x 0 firing
                        // toward +x and radius 3, a pawn at (2, 1) is included (distance squared 5
                        // ≤ 9) and one at (-1, 0) is not. A fire direction with x exactly 0 counts
                        // as facing -x.
                        Vector2 wpnFlip = (Vector2) base.HHPawnOwner.myWeapon.GetPhysicalFireDirection();
                        float bblast = MathHelperInternal.Squared(this.DamageRadius);
                        for (NxGamePawn curPawn = NxGamePawn.AllPawns; curPawn != null; curPawn = curPawn.NextPawn)
                        {
                            if (((curPawn.Health > 0) && !base.HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(curPawn, base.HHPawnOwner)) && (!(((wpnFlip.x > 0f) ? (curPawn.Location.x < base.HHPawnOwner.Location.x) : (curPawn.Location.x > base.HHPawnOwner.Location.x)) || (MathHelperInternal.SizeSquared2D(curPawn.Location - base.HHPawnOwner.Location) > bblast))))
                            {
                                (curPawn as HHGamePawn).AnimNotify_PlayEffect(animNotifyData, animNotifyData.SpineEffectAssetPackage);
                            }
                        }
                    }
                    else if (this.SkillInventory.thisSkillInventoryArchetype.RangeType == 2)
                    {
                        // Type 2: living enemies found by a physics circle overlap of
                        // DamageRadius, written into the shared preallocated buffer. Only the
                        // first nearestPawnCount entries belong to this query.
                        int nearestPawnCount = HHPhysics.OverlapCircleNonAlloc(base.HHPawnOwner.Location, this.DamageRadius, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
                        for (int i = 0; i < nearestPawnCount; i++)
                        {
                            HHGamePawn HurtPawn = HHHelper.preallocatedActors[i] as HHGamePawn;
                            if (((HurtPawn != null) && (HurtPawn.Health > 0)) && !base.HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HurtPawn, base.HHPawnOwner))
                            {
                                HurtPawn.AnimNotify_PlayEffect(animNotifyData, animNotifyData.SpineEffectAssetPackage);
                            }
                        }
                    }
                    else if (this.SkillInventory.thisSkillInventoryArchetype.RangeType == 5)
                    {
                        // Type 5: every living enemy, regardless of distance.
                        for (NxGamePawn curPawn = NxGamePawn.AllPawns; curPawn != null; curPawn = curPawn.NextPawn)
                        {
                            if ((curPawn.Health > 0) && !base.HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(curPawn, base.HHPawnOwner))
                            {
                                (curPawn as HHGamePawn).AnimNotify_PlayEffect(animNotifyData, animNotifyData.SpineEffectAssetPackage);
                            }
                        }
                    }
                }
            }
        }

        public override void AnimNotify_PlayBuffEnforceEffect(HHSpineAnimNotifyScriptable_BuffEnforce animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
        {
            // Needs both archetypes. The effect is looked up by the timed inventory archetype's
            // className and played through PlayEffect.
            if (((((animNotifyData != null) && (thisSkeletonAnimation != null)) && (base.HHPawnOwner != null)) && ((this.SkillInventory != null) && (this.SkillInventory.timedInventoryArchetype != null))) && (this.SkillInventory.thisSkillInventoryArchetype != null))
            {
                this.PlayEffect(animNotifyData, thisSkeletonAnimation, trackEntry, NxSingleton<HHArchetypeDataManager>.instance.GetCuriousSkillBuffEnforce(this.SkillInventory.timedInventoryArchetype.className));
            }
        }
    }
}
