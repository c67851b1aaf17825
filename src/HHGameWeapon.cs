/*
 * Implements a pawn-held weapon that reads its fire types, firing states, intervals, animations,
 * projectiles, damage types and effects from an archetype, and never runs out of ammunition. An
 * attack starts in StartFire, which checks the pawn's state, clears the per-attack hit list and
 * queues the WeaponFiring coroutine. That coroutine starts the pawn's attack special move and
 * polls the animation time, calling FireAmmunition once for each firing notify the animation
 * passes. Melee hits come from an area overlap in InstantFire; ranged hits come from
 * ProcessInstantHit on the pawn's enemy or from a projectile spawned by ProjectileFire. Emitters
 * taken from the emitter pool are kept in a shared linked list, so StopMuzzleFlash can detach them
 * and hand them back when firing ends or the holder dies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.Pool;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.AssetBundleHelper;
using System;
using Telnolor.Engine.Effects;
using Telnolor.Engine.Inventory;

namespace Telnolor.HiddenHeart
{
    public class HHGameWeapon : NxWeapon {		
		
		/// <summary>
		/// Actors already handled during the current attack, both enemies that took damage and
		/// same-team actors that were skipped. StartFire and EndFire clear it, so each actor is
		/// processed at most once per swing, even when several firing notifies overlap it.
		/// </summary>
		protected List<NxActor> HitEnemys = new List<NxActor>();
		
		/// <summary>
		/// Square of WeaponRange, so CanAttack can compare squared 2D distances without a square
		/// root. It stays 1 until OnStart or AttachWeaponTo computes it.
		/// </summary>
		protected float sqrWeaponRange = 1;

        /// <summary>
        /// Backing cache for myGamePawn; it is filled on first read or assigned in OnStart and
        /// AttachWeaponTo.
        /// </summary>
        private HHGamePawn _myGamePawn;
		
		/// <summary>
		/// Cached length of MuzzleFlashSockets, set together with the array when the socket lookups
		/// first fill it from the pawn.
		/// </summary>
		private int MuzzleFlashSocketsLength = 0;
		public Transform[] MuzzleFlashSockets;
		/// <summary>
		/// Head of the list of emitters this weapon has started and not yet stopped; null means the
		/// list is empty. The list helpers return the new head, so every change is assigned back to
		/// this field.
		/// </summary>
		protected NxLinkedList<NxEmitterBase> CurrentMuzzleFlashEffects = null;
		
		/// <summary>
		/// Coroutine pool created in OnAwake with one slot; StartFire queues WeaponFiring on it,
		/// and OnDestroy stops it and sets it to null.
		/// </summary>
		private NxCoroutinePool CoroutinePools;
		
		/// <summary>
		/// X component of the pawn's facing direction, captured when an attack with firing notifies
		/// begins; ProjectileFire uses its sign to reject targets behind the pawn.
		/// </summary>
		private float PawnDirection = 1;

        public HHGameWeaponArchetype thisGameWeaponArchetype {
        	get;
        	set;
        }
        /// <summary>
        /// Jagged array indexed first by fire mode, then by notify; each inner array lists the
        /// animation times at which that mode fires.
        /// </summary>
        public WeaponFiringAnimNotifyEvent[][] WeaponFiringEvents {
        	get { return (thisGameWeaponArchetype != null) ? thisGameWeaponArchetype.WeaponFiringEvents : null; }
        }

        /**
          * MyGamePawn cast from instigator.
          * @see Instigator
        */
        public HHGamePawn myGamePawn {
        	// Casts Instigator lazily. If Instigator is not an HHGamePawn, the cache stays null
        	// and the cast is tried again on every read.
        	get { if(_myGamePawn == null) _myGamePawn = Instigator as HHGamePawn; return _myGamePawn; }
        	private set { _myGamePawn = value;  }
		}

        /**
          * Used to fire effects when weapon was fired.
        */        
        public HHMaterialImpactEffect ImpactEffect { get { return thisGameWeaponArchetype != null ? thisGameWeaponArchetype.ImpactEffect : null; } }
        
        public HHMaterialImpactEffect CriticalImpactEffect { get { return thisGameWeaponArchetype != null ? thisGameWeaponArchetype.CriticalImpactEffect : null; } }        

        /**
           * @brief
           * The FX to spawn when firing for each Firemode.         
        */
	    public string[] MuzzleFlashEffects { get { return thisGameWeaponArchetype != null ? thisGameWeaponArchetype.MuzzleFlashEffects : null; } }

		[System.ComponentModel.Description("/** Array of firing states defining available firemodes */")]
        public override object[] FiringStatesArray { get { 
        	// Filled from the archetype on first read and then kept, so later changes to the
        	// archetype's array are not seen. OnAwake resets the cache to null so the archetype
        	// value is picked up.
        	if(_FiringStatesArray == null && thisGameWeaponArchetype != null)
        		_FiringStatesArray = thisGameWeaponArchetype.FiringStatesArray;
        	return _FiringStatesArray;
        } }

		[System.ComponentModel.Description("/** Defines the type of fire (see Enum above) for each mode */")]
        public override EWeaponFireType[] WeaponFireTypes{ 
        	get { 
        	    // Cached the same way as FiringStatesArray: the archetype's array is copied into
        	    // the base field once and reused after that.
        	    if( _WeaponFireTypes == null && thisGameWeaponArchetype != null )
                    _WeaponFireTypes = thisGameWeaponArchetype.WeaponFireTypes;            

                return _WeaponFireTypes;
            }
         }
		
		public float GetWeaponFiringEventCount {
			get {
				// Falls back to 1 when there is no event table or no row for the current fire
				// mode; otherwise it returns the notify count for that mode, as a float.
				if(WeaponFiringEvents == null || WeaponFiringEvents.Length <= CurrentFireMode)
					return 1;
				return WeaponFiringEvents[CurrentFireMode].Length;
			}
		}
		
		public WeaponFiringAnimNotifyEvent[] CurrentWeaponFiringEvent {
			get {
				// Returns null, not an empty array, when the current fire mode has no row;
				// WeaponFiring then treats it as zero notifies.
				if(WeaponFiringEvents != null && WeaponFiringEvents.Length > CurrentFireMode)
					return WeaponFiringEvents[CurrentFireMode];
				return null;
			}
		}
	    
	    public override object InitialState {
	    	get { return null; }
	    }

        public override Type StateMachineBehaviourExClass {
            get { return null; }
        }
        
        /// <summary>
        /// Index of the firing notify being handled; WeaponFiring sets it before each
        /// FireAmmunition call, and it picks the damage type for hits and projectiles.
        /// </summary>
        public int WeaponFiringNotifyIndex {
        	get;
        	set;
        }
        
		#region Weapon Birth	
	    protected override void OnAwake()
	    {
	    	base.OnAwake();		    	
	    	// Clears the caches so FiringStatesArray and WeaponFireTypes are filled from the
	    	// archetype on their first read instead of keeping inherited values.
	    	_FiringStatesArray = null;
	    	_WeaponFireTypes = null;
	    	
	    	// Equip time is kept tiny, so equipping is close to instant.
	    	EquipTime = 0.01f;
            // One job slot: StartFire's IsFiring check stops a second WeaponFiring from being
            // queued while one runs.
            CoroutinePools = new NxCoroutinePool(this, 1);
	    }

        protected override void OnStart()
		{
            myGamePawn = Instigator as HHGamePawn;

            // Only mode 0 decides bInstantHit, and only by setting it to true; other modes' fire
            // types are not checked here.
            int FireTypesLength = WeaponFireTypes != null ? WeaponFireTypes.Length : 0;
            if (FireTypesLength > 0 && WeaponFireTypes[0] == EWeaponFireType.EWFT_InstantHit)
                bInstantHit = true;
                
            bMeleeWeapon = IsMeleeWeapon();

            // Range is the pawn's range in game units plus one and a half collision radii. Example
            // with assumed values: pawn range 100, unit 0.01, radius 0.4 gives 1 + 0.6 = 1.6, and
            // sqrWeaponRange becomes 2.56.
            WeaponRange = myGamePawn.WeaponRange * HHGame.MakePixelPerfectUnit + Instigator.collisionCylinder.CollisionRadius * 1.5f;
            sqrWeaponRange = WeaponRange * WeaponRange;
        }

        /// <summary>
        /// Ammunition is unlimited: nothing is consumed, and both ammo checks below always report
        /// ammo.
        /// </summary>
        public override void ConsumeAmmo(byte FireModeNum)
        {
        }

        public override bool HasAmmo(byte FireModeNum, int Amount)
        {
            return true;
        }

        public override bool HasAnyAmmo()
        {
            return true;
        }
        #endregion      
              
        /// <summary>
		/// Determines this weapon is melee.
		/// </summary>
		/// <returns>True if this instance is melee weapon; otherwise, false.</returns>
		public bool IsMeleeWeapon()
		{
			// With an archetype, its flag alone decides. Without one, a weapon counts as melee
			// when its range is at most 200 game units scaled by MakePixelPerfectUnit.
			return (thisGameWeaponArchetype != null) ? (thisGameWeaponArchetype.bMeleeWeapon != 0) : (WeaponRange <= 200 * HHGame.MakePixelPerfectUnit);
		}

		/// <summary>
		/// Tracers are drawn only for instant-hit ranged weapons; PlayFireEffects returns early
		/// otherwise.
		/// </summary>
		public bool bDrawRifleTracer { get { return  bInstantHit && !bMeleeWeapon; } }
		
		#region Weapon Fire	

        public override void AttachWeaponTo(string SocketName)
        {
            // Tells the holder about the new weapon, then takes the holder's time dilation and
            // recomputes range, squared range and the melee flag from the current instigator, as
            // OnStart does.
            Instigator.WeaponChanged(this);
            myGamePawn = Instigator as HHGamePawn;
            CustomTimeDilation = Instigator.CustomTimeDilation;
            WeaponRange = myGamePawn.WeaponRange * HHGame.MakePixelPerfectUnit + Instigator.collisionCylinder.CollisionRadius  * 1.5f;            
            sqrWeaponRange = WeaponRange * WeaponRange;
            bMeleeWeapon = IsMeleeWeapon();            
        }

        public override void DetachWeapon()
        {
        }              	    

        /// <summary>
        /// Start corner of the melee overlap box: below the pawn by the vertical melee tolerance
        /// for melee, or by the full range otherwise. InstantFireEndTrace gives the opposite
        /// corner.
        /// </summary>
        public override Vector3 InstantFireStartTrace() {
            if (Instigator == null) {
                return NxHelper.outOfTheWay;
            }
            
            if(bMeleeWeapon)
            	return Instigator.Location + Vector3.down * HHTeamGame.WithinVerticalMeleeAttackRange;
            return Instigator.Location + Vector3.down * WeaponRange;
        }
        
        /// <summary>
        /// Same as the ranged case of the override, but with a caller-given range, and it ignores
        /// bMeleeWeapon.
        /// </summary>
        public Vector3 InstantFireStartTrace(float modifyWeaponRange)
        {
        	if (Instigator == null) {
                return NxHelper.outOfTheWay;
            }
            
            return Instigator.Location + Vector3.down * modifyWeaponRange;
        }

        /// <summary>
        /// Uses the current WeaponRange; StartTrace is only returned when there is no instigator.
        /// </summary>
        public override Vector3 InstantFireEndTrace(Vector3 StartTrace)
        {
        	return InstantFireEndTrace(StartTrace, WeaponRange);
        }
        
        public Vector3 InstantFireEndTrace(Vector3 StartTrace, float modifyWeaponRange) {
            if (Instigator == null) {
                return StartTrace;
            }

            // For melee the box reaches range units toward the facing side and the vertical melee
            // tolerance upward. Together with the start corner, it spans from the pawn's x to x
            // plus or minus range, and from minus to plus the tolerance.
            if(bMeleeWeapon)
            {
            	if(!Instigator.IsFlip)
            		return Instigator.Location + Vector3.right * modifyWeaponRange + Vector3.up * HHTeamGame.WithinVerticalMeleeAttackRange;
            	return Instigator.Location + Vector3.left * modifyWeaponRange + Vector3.up * HHTeamGame.WithinVerticalMeleeAttackRange;
            }
            // non-melee
            if(!Instigator.IsFlip)
        		return Instigator.Location + Vector3.right * modifyWeaponRange + Vector3.up * modifyWeaponRange;
        	return Instigator.Location + Vector3.left * modifyWeaponRange + Vector3.up * modifyWeaponRange;
        }
        
        /// <summary>
        /// AimDir is not used; the point is half the collision height up and one collision radius
        /// in front of the instigator, on the facing side.
        /// </summary>
        public override Vector3 GetPhysicalFireStartLoc(Vector3 AimDir)
        {	
        	if(Instigator == null) {
                return NxHelper.outOfTheWay;
            }
             if(!Instigator.IsFlip)
             	return Instigator.Location + (Vector3.up * Instigator.GetCollisionHeight() * 0.5f) + Vector3.right * Instigator.GetCollisionRadius();
            return Instigator.Location + (Vector3.up * Instigator.GetCollisionHeight() * 0.5f) + Vector3.left * Instigator.GetCollisionRadius();
        }
        
        /// <summary>
        /// Right unless the instigator is flipped; left when there is no instigator.
        /// </summary>
        public Vector3 GetPhysicalFireDirection()
        {
        	if(Instigator == null) {
                return Vector3.left;
            }

            if(!Instigator.IsFlip)
        		return Vector3.right;
        	return Vector3.left;
        }
        
        /// <summary>
        /// Uses the socket's world position, and falls back to the body-front point from
        /// GetPhysicalFireStartLoc when the instigator or socket is missing.
        /// </summary>
        public Vector3 ProjectileFireStartTrace(Transform socketName) {
            if (Instigator == null || socketName == null) {
                return GetPhysicalFireStartLoc(Vector3.zero);
            }
            return socketName.position;
        }
        
        /// <summary>
        /// Picks where a projectile aims. Without a target it aims at a point ahead of the pawn, in
        /// the facing direction, whose distance depends on the projectile archetype. With a target
        /// it aims at the target's hit socket for pawns, or at half its height for other actors.
        /// </summary>
        public Vector3 ProjectileFireEndTrace(NxActor TargetActor, HHProjectileArchetype projectileArchetype) {
			if (Instigator == null) {
                return Vector3.zero;
            }
            Vector3 EndTrace = Vector3.one;
            if(TargetActor == null) 
            {
				// No archetype: aim 50 collision radii ahead, at half the pawn's height.
				if(projectileArchetype == null)
                	EndTrace = Instigator.Location + (Vector3.up * Instigator.GetCollisionHeight() * 0.5f) + (!Instigator.IsFlip ? Vector3.right : Vector3.left) * Instigator.GetCollisionRadius() * 50;
				else 
				{
					// Example with assumed values: Speed 300 and unit 0.01 give 3 units ahead for
					// static projectiles and 30 units ahead for moving ones.
					float ModifySpeed = projectileArchetype.Speed * HHGame.MakePixelPerfectUnit;
					if(projectileArchetype.Motion == EProjectileMotion.EPM_Static)
						EndTrace = Instigator.Location + (!Instigator.IsFlip ? Vector3.right : Vector3.left) * ModifySpeed;
					else 
						EndTrace = Instigator.Location + (!Instigator.IsFlip ? Vector3.right : Vector3.left) * ModifySpeed * 10;
				}
				// Depth is put one pixel unit below the instigator's z, as the effect placement
				// code also does.
				EndTrace.z = Instigator.Location.z - HHGame.MakePixelPerfectUnit;
            }
			else 
			{				
				if(null == (TargetActor as HHGamePawn))
					EndTrace = TargetActor.Location + (Vector3.up * TargetActor.GetCollisionHeight() * 0.5f);
				else 
					EndTrace = (TargetActor as HHGamePawn).HitPointSocketLocation;
			}          
            return EndTrace;
        }
        #endregion
        
        #region WeaponFire_Extended
        /// <summary>
        /// Base interval per fire mode from the archetype, or 0.01 s when there is none, divided by
        /// the pawn's fire-rate multiplier. Example: 0.5 s with a multiplier of 2 gives 0.25 s.
        /// </summary>
        public override float GetFireInterval(byte FireModeNum)
        {
			float FireInterval = 0.01f/* 0.01f 100 fps at least seconds */;
			if(thisGameWeaponArchetype != null && thisGameWeaponArchetype.FireInterval.Length > FireModeNum)
				FireInterval = thisGameWeaponArchetype.FireInterval[FireModeNum];
			return FireInterval / ((myGamePawn != null) ? myGamePawn.FireRateMultiplier : 1.0f);
        }
        
        public void GetWeaponFiringInformation(out string WeaponFiringAnimName, out float FireInterval)
        {
        	FireInterval = GetFireInterval((byte)CurrentFireMode);
        	// Animation name falls back to "Attack" when the archetype has no entry for the
        	// current mode.
        	if(thisGameWeaponArchetype != null && thisGameWeaponArchetype.WeaponFireAnims.Length > CurrentFireMode)
        		WeaponFiringAnimName = thisGameWeaponArchetype.WeaponFireAnims[CurrentFireMode];
        	else WeaponFiringAnimName = "Attack";
        }
        
        public string GetDamageType(byte FiringMode, int NotifyIndex) 
        {
        	// Without an archetype every hit uses the magic damage type; otherwise the archetype
        	// chooses per fire mode and notify index.
        	if(thisGameWeaponArchetype == null)
        		return "HHDmgType_Magic";
        	return thisGameWeaponArchetype.GetDamageType(FiringMode, NotifyIndex);
        }

		public override void InstantFire()
		{			
			// Melee overlaps an area and damages every new opposing actor inside it. Ranged
			// weapons hit only the pawn's current enemy, with no trace.
			if(bMeleeWeapon)  // melee
			{
                // The Vector3 corners become Vector2 here, so z is dropped; depth is limited by
                // the BottomY band passed to the overlap.
                Vector2 StartTrace = InstantFireStartTrace();
                Vector2 EndTrace = InstantFireEndTrace(StartTrace);

                Vector2 RealTracerDir = GetPhysicalFireDirection();
                int NumHits = 0;                
                float BottomY = Instigator.Location.z;
                if(bMeleeWeapon)
                	NumHits = HHPhysics.OverlapAreaNonAlloc(Instigator, StartTrace, EndTrace, HHHelper.preallocatedActors, BottomY - HHTeamGame.WithinVerticalMeleeAttackRange, BottomY + HHTeamGame.WithinVerticalMeleeAttackRange);
				else NumHits = HHPhysics.OverlapAreaNonAlloc(Instigator, StartTrace, EndTrace, HHHelper.preallocatedActors, BottomY - WeaponRange, BottomY + WeaponRange);
				for (int ii = 0; ii < NumHits; ii++)
				{
                    // Skips actors already processed this attack, so a second notify in the same
                    // swing does not hit them again.
                    if (HitEnemys.Contains(HHHelper.preallocatedActors[ii]))
					    continue;
					// Same-team actors are also added to HitEnemys, so they are not checked again
					// on later notifies.
					if (!Instigator.IsSameTeam(HHHelper.preallocatedActors[ii]))
					{
						ProcessInstantHit((byte)CurrentFireMode, WeaponFiringNotifyIndex, HHHelper.preallocatedActors[ii], RealTracerDir, 1);
						HitEnemys.Add(HHHelper.preallocatedActors[ii]);
					}
					else
					{
						HitEnemys.Add(HHHelper.preallocatedActors[ii]);
					}
				}			
			} // end of melee
			else ProcessInstantHit((byte)CurrentFireMode, WeaponFiringNotifyIndex, myGamePawn.Enemy, GetPhysicalFireDirection(), 1); // non-melee
		}
		
		/// <summary>
		/// Draws a tracer from FireLocation to HitLocation for about three out of four shots, and
		/// only for instant-hit ranged weapons with a tracer effect named for the mode.
		/// </summary>
		public void PlayFireEffects(byte FireModeNum, Vector3 FireLocation, Vector3 HitLocation)
		{
            if (!bDrawRifleTracer || UnityEngine.Random.value >= 0.75f)
                return;

            if( null == MuzzleFlashEffects || MuzzleFlashEffects.Length <= FireModeNum || string.IsNullOrEmpty(MuzzleFlashEffects[FireModeNum]) )
                return;
            
            // The pooled emitter must be an HHBulletTracer; any other type makes the method return
            // without drawing.
            HHBulletTracer MuzzleFlash = NxEmitterPool.instance.GetEmitter(MuzzleFlashEffects[FireModeNum]) as HHBulletTracer;
            if(MuzzleFlash == null)
                return;

 			// On success the tracer goes back to the pool when its system finishes; if activation
 			// fails it is released at once.
 			if(MuzzleFlash.ActivateSystem(FireLocation, HitLocation))
			    MuzzleFlash.OnSystemFinished += NxEmitterPool.OnParticleSystemFinished;
            else NxEmitterPool.instance.ReleaseEmitter(MuzzleFlash);
		}
		
		/// <summary>
		/// Applies one hit to HitActor and returns whether an actor was given. NumHits multiplies
		/// the damage, and both callers here pass 1.
		/// </summary>
		public bool ProcessInstantHit(byte FiringMode, int NotifyIndex, NxActor HitActor, Vector2 RealTracerDir, int NumHits)
		{
			if (HitActor != null)
			{
				// Attack power comes from the pawn; without a pawn each hit deals 1.
				int Damage = myGamePawn ? myGamePawn.TotalAttackPower : 1;
				// apply damage
                NxActor.NxHitInfo hitInfo;
                hitInfo.collider = null;
                // The hit normal is the firing direction; collider and point are left empty.
                hitInfo.normal = RealTracerDir.normalized;
                hitInfo.point = Vector3.zero;
                hitInfo.OptionObject = new HHHitInfo
			    {
			    	thisSkillInventoryArchetype = null,
		      	 	ImpactEffect = ImpactEffect,
		      	 	CriticalImpactEffect = CriticalImpactEffect,
			    };
                // Momentum is 100 times the vector from the instigator to the victim, so farther
                // victims get a larger push.
                HitActor.TakeDamage(Damage * NumHits, Instigator.Controller, Vector3.zero, 100.0f * (HitActor.Location - Instigator.Location), GetDamageType(FiringMode, NotifyIndex), Instigator, ref hitInfo);
				return true;
			}
			return false;
		}

        protected HHProjectileArchetype GetProjectileArchetype() 
        {
            // Looks up the current mode's projectile index in the archetype data manager; null
            // when the archetype has no entry for that mode.
            if (thisGameWeaponArchetype != null && thisGameWeaponArchetype.ProjectileIdxs.Length > CurrentFireMode)
                return NxSingleton<HHArchetypeDataManager>.instance.GetProjectileArchetype(thisGameWeaponArchetype.ProjectileIdxs[CurrentFireMode]);
            return null;
        }
        
        /// <summary>
        /// Returns the socket for the current fire mode when it exists. Otherwise it returns the
        /// only socket, or a random one from the range given to the random helper. Returns null
        /// when the pawn has no sockets.
        /// </summary>
        public Transform GetMuzzleFlashSockets() 
        {
        	// Sockets are read from the pawn once; a null result is looked up again on the next
        	// call, but an empty array is kept.
        	if(MuzzleFlashSockets == null)
        	{
        		MuzzleFlashSockets = myGamePawn.WeaponFiringSocketNames;
        		MuzzleFlashSocketsLength = MuzzleFlashSockets != null ? MuzzleFlashSockets.Length : 0;
        	}
        	
        	if(MuzzleFlashSockets != null && MuzzleFlashSocketsLength > 0)
        	{
        		if(MuzzleFlashSocketsLength > CurrentFireMode && null != MuzzleFlashSockets[CurrentFireMode])
        			return MuzzleFlashSockets[CurrentFireMode];
        		else if(MuzzleFlashSocketsLength == 1)
        			return MuzzleFlashSockets[0];
        		else return MuzzleFlashSockets[NxWorldInfo.Random.Range(0, MuzzleFlashSocketsLength - 1)];
        	}
                
        	return null;
        }
        
        /// <summary>
        /// Case-insensitive name lookup among the pawn's sockets. With one to three sockets it
        /// returns null when no name matches. With four or more it falls back to a random socket.
        /// </summary>
        public Transform GetMuzzleFlashSockets(string socketName) 
        {
        	if(MuzzleFlashSockets == null)
        	{
        		MuzzleFlashSockets = myGamePawn.WeaponFiringSocketNames;
        		MuzzleFlashSocketsLength = MuzzleFlashSockets != null ? MuzzleFlashSockets.Length : 0;
        	}
        	
        	if(MuzzleFlashSockets != null && MuzzleFlashSocketsLength > 0)
        	{    
        		if(MuzzleFlashSocketsLength == 1)
        		{
        			if(string.Equals(MuzzleFlashSockets[0].name, socketName, StringComparison.OrdinalIgnoreCase))
        				return MuzzleFlashSockets[0];
        		}
        		else if(MuzzleFlashSocketsLength == 2)
        		{
        			if(string.Equals(MuzzleFlashSockets[0].name, socketName, StringComparison.OrdinalIgnoreCase))
        				return MuzzleFlashSockets[0];
        			if(string.Equals(MuzzleFlashSockets[1].name, socketName, StringComparison.OrdinalIgnoreCase))
        				return MuzzleFlashSockets[1];
        		}
        		else if(MuzzleFlashSocketsLength == 3)
        		{
        			if(string.Equals(MuzzleFlashSockets[0].name, socketName, StringComparison.OrdinalIgnoreCase))
        				return MuzzleFlashSockets[0];
        			if(string.Equals(MuzzleFlashSockets[1].name, socketName, StringComparison.OrdinalIgnoreCase))
        				return MuzzleFlashSockets[1];
					if(string.Equals(MuzzleFlashSockets[2].name, socketName, StringComparison.OrdinalIgnoreCase))
        				return MuzzleFlashSockets[2]; 
        		}
 	       		else 
 	       		{
					for(int i = 0 ; i < MuzzleFlashSocketsLength ; i++)
					{
						if(string.Equals(MuzzleFlashSockets[i].name, socketName, StringComparison.OrdinalIgnoreCase))
							return MuzzleFlashSockets[i];
					}
        			return MuzzleFlashSockets[NxWorldInfo.Random.Range(0, MuzzleFlashSocketsLength - 1)];
				}
        	}
                
        	return null;
        }
        
        public override IProjectile ProjectileFire()
        {        	
        	// Starts at the current mode's muzzle socket, or in front of the body when there is
        	// none.
        	Vector3 StartTrace = ProjectileFireStartTrace(GetMuzzleFlashSockets());
		
			NxActor HitActor = myGamePawn.Enemy;
            // Aims at the live enemy's hit point; without an enemy it aims at the enemy position
            // saved when the attack began.
            Vector3 EndTrace = HitActor ? ProjectileFireEndTrace(HitActor, null) : LastEnemyLocation;

            // A target on the other side of the pawn from the facing saved at attack start is
            // dropped; the shot goes to the saved enemy position with no homing target.
            if(PawnDirection > 0)
            {
            	if(EndTrace.x < Instigator.Location.x)
            	{
            		EndTrace = LastEnemyLocation;
            		HitActor = null;
            	}
            }
            else if(EndTrace.x > Instigator.Location.x)
            {
            	EndTrace = LastEnemyLocation;
            	HitActor = null;
            }
            
            // When the pawn's facing is locked, an aim direction outside the pawn's peripheral
            // vision cone also falls back to the saved position. Vector2.Dot uses only x and y.
            if(myGamePawn.bLockDirection)			
			{				
				Vector3 AimDir = (EndTrace - StartTrace).normalized;
				Vector3 PawnDir = myGamePawn.GetPawnDirection();
				float Dot = Vector2.Dot(AimDir, PawnDir);
				if(Dot < Instigator.PeripheralVision)
				{
					EndTrace = LastEnemyLocation;
					HitActor = null;
				}
			}

            // Gives the firing event hook a chance to run; in this class WeaponFired does nothing.
            WeaponFired(CurrentFireMode, Vector3.zero);

            // Only the authoritative side spawns projectiles; elsewhere this returns null.
            if (NxHelper.isAuthourity())
            {
                HHProjectileArchetype ProjectileArchetype = GetProjectileArchetype();
                if (ProjectileArchetype != null)
                {
                    // Non-penetrating or static projectiles need a live enemy and return null
                    // without one; penetrating moving projectiles can fly at the fallback point.
                    if (ProjectileArchetype.IsPenetration == 0 || ProjectileArchetype.Motion == EProjectileMotion.EPM_Static)
                    {
                        // for tracking bullet
                    	if(myGamePawn.Enemy == null)
                    		return null;
                    }
                    
                    HHProjectile newProjectile = ProjectileArchetype.SpawnProjectile(StartTrace, Quaternion.identity, Instigator);

                    if (newProjectile != null)
                    {
                        newProjectile.thisProjectileArchetype = ProjectileArchetype;
                        // Init gets the unnormalized aim vector, the possibly cleared target and
                        // the end point. Damage and damage type are set after Init.
                        newProjectile.Init(EndTrace - StartTrace, HitActor, EndTrace);
                        newProjectile.Damage = (myGamePawn ? myGamePawn.TotalAttackPower : 1);
                        newProjectile.MyDamageType = GetDamageType((byte)CurrentFireMode, WeaponFiringNotifyIndex);
						return newProjectile;
                    }
                }
            }

            return null;
        }
        #endregion
        
        #region Weapon Visual Effect
       	/**
       	 * @brief
       	 * Play particle system object with muzzle flashes for the weapon, if specified
       	 * Do not use this function if you want to use per-shot muzzle flashes. This function
       	 * starts the muzzle flash immediately. Use it for weapons that have continuous fire
       	 * such as beam weapons.
       	 */
        public override void CauseMuzzleFlash() 
        {
			// Starts the muzzle flash named for the current mode at the pawn, and only when a
			// Spine skeleton asset of that name is loaded. The emitter is tracked until it
			// finishes or StopMuzzleFlash clears the list.
			string MFX = null;
        	if(MuzzleFlashEffects != null && MuzzleFlashEffects.Length > CurrentFireMode && (MFX = MuzzleFlashEffects[CurrentFireMode]) != null && !string.IsNullOrEmpty(MFX) && null != NxSingleton<NxAssetLoader>.instance.asset<HHSkeletonDataAsset>(MFX))
            {
                NxEmitterBase thisEmitter = NxEmitterPool.instance.GetEmitter(MFX);
            	if(thisEmitter != null)
                {                  	
                    // Size follows the pawn's x scale and playback follows its fire-rate
                    // multiplier, so faster attacks play faster flashes.
                    thisEmitter.startSizeMultiplier = myGamePawn.Scale3D.x;
					thisEmitter.transform.rotation = myGamePawn.Rotation;
					thisEmitter.transform.position = myGamePawn.Location;
                    // When the system finishes, the one-argument StopMuzzleFlash removes it from
                    // the tracked list.
                    thisEmitter.AddSystemFinishedEvent(StopMuzzleFlash);
                    thisEmitter.playbackSpeed = myGamePawn.FireRateMultiplier;
					thisEmitter.SetOwner(Instigator);
                    thisEmitter.ActivateSystem();
                    
                    // AddUnique keeps the list free of duplicates when a pooled emitter is reused.
                    CurrentMuzzleFlashEffects = CurrentMuzzleFlashEffects.AddUnique(thisEmitter);
                }
            }
        }
        
         /// <summary>
         /// Finish callback for one emitter. It unhooks itself, detaches the emitter from any owner
         /// and drops it from the tracked list. It does not release the emitter to the pool.
         /// </summary>
         public void StopMuzzleFlash(NxEmitterBase thisEmitter) {        	
			thisEmitter.RemoveSystemFinishedEvent(StopMuzzleFlash);            
            if(thisEmitter.attachedOwner) thisEmitter.Detach();
            CurrentMuzzleFlashEffects = CurrentMuzzleFlashEffects.Remove(thisEmitter);
        }
                
        /**
         * @brief
         * Stops all muzzle flashes
         * This function stops both per-shot and weapon attached muzzle flash effects. 
         */
        public override void StopMuzzleFlash() {        	
        	NxEmitterBase thisEmitter = null;
        	// Pops emitters until the list head becomes null. Each one is unhooked first, so its
        	// finish callback cannot change the list during the loop, and is then detached and
        	// released to the pool.
        	while(CurrentMuzzleFlashEffects != null) 
        	{
        		CurrentMuzzleFlashEffects = CurrentMuzzleFlashEffects.Pop(ref thisEmitter);
        		if(thisEmitter != null)
        		{        
        			thisEmitter.RemoveSystemFinishedEvent(StopMuzzleFlash);            
		            if(thisEmitter.attachedOwner) thisEmitter.Detach();
					NxSingleton<NxEmitterPool>.instance.ReleaseEmitter(thisEmitter);
				}
			}
        }
        
        
        /**
         * @brief
         * Called from fire at the instant the holder dies
         * Clean up any effects that are still active so no particles
         *   show up afterward
         */
        public override void HolderDied() {
            // Effects are cleared before firing is forced to end.
            StopMuzzleFlash();
            ForceEndFire();
        }
        #endregion
        
        #region WeaponEvent	
	    public override void WeaponFired(int FiringMode, Vector3 HitLocation)
	    {
	    }

	   	public bool AnimNotify_PlayFiringEffect(HHSpineAnimNotifyScriptable_PlayFiringEffect animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, Spine.TrackEntry trackEntry)
        {
            // Rejects the notify when the instigator, its mesh, the notify data or the skeleton is
            // missing, or when no effect asset is named.
            if (Instigator == null || Instigator.PawnMesh == null || animNotifyData == null || thisSkeletonAnimation == null || string.IsNullOrEmpty(animNotifyData.SpineEffectAssetPackage))
            {                
                return false;
            }
            return PlayFiringEffect(animNotifyData, thisSkeletonAnimation, trackEntry);
        }
                
        protected bool PlayFiringEffect(HHSpineAnimNotifyScriptable_PlayFiringEffect animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, Spine.TrackEntry trackEntry)
        {
            // Takes an emitter from the pool by asset name, places it with one of the
            // GetWorldLocationAndRotation overloads, starts it and tracks it like a muzzle flash.
            // It returns false, and gives the emitter back, when placement fails.
            NxEmitterBase thisEmitter = NxEmitterPool.instance.GetEmitter(animNotifyData.SpineEffectAssetPackage);
            if (thisEmitter == null)
                return false;

            Vector3 result;
            Quaternion outRotation;
            Vector3 resultScale;
            
            // Spine emitters are placed from the notify data alone and get the animation name
            // (default "Effect"), overlay color and render queue from it.
            HHSpineEmitter spineEmitter = thisEmitter as HHSpineEmitter;
			if(spineEmitter != null)
			{
	            if (!GetWorldLocationAndRotation(animNotifyData, thisSkeletonAnimation, out result, out outRotation, out resultScale))
	            {
	                NxEmitterPool.instance.ReleaseEmitter(thisEmitter);
	                return false;
	            }

				spineEmitter.AnimName = string.IsNullOrEmpty(animNotifyData.animationName) ? "Effect" : animNotifyData.animationName;
	            spineEmitter.SetOverlayColor(animNotifyData.SpineEffectOverlayColor);
	            spineEmitter.CustomRenderQueue = animNotifyData.CustomRenderQueue;
            } else 
            {
            	// Other emitters keep their prefab's local offset and rotation, which become part
            	// of the placement.
            	Quaternion localRotation = thisEmitter.transform.localRotation;
        		Vector3 localPosition = thisEmitter.transform.localPosition;
            	if (!GetWorldLocationAndRotation(animNotifyData, thisSkeletonAnimation, localPosition, localRotation, out result, out outRotation, out resultScale))
            	{
            		NxEmitterPool.instance.ReleaseEmitter(thisEmitter);
                	return false;
            	}
            }
            
            // Only the x component of the computed scale is used as the size multiplier.
            thisEmitter.startSizeMultiplier = resultScale.x;
            thisEmitter.transform.rotation = outRotation;
            thisEmitter.transform.position = result;
            thisEmitter.playbackSpeed = (myGamePawn != null) ? myGamePawn.FireRateMultiplier : 1.0f;
            if(spineEmitter == null)
            {
            	// Turning the object off and on restarts the non-Spine effect from its start.
            	thisEmitter.gameObject.SetActive(false);
            	thisEmitter.gameObject.SetActive(true);
            }
            
            thisEmitter.SetOwner(Instigator);
            
            thisEmitter.ActivateSystem();
            
            // The pawn is told about each effect it spawns.
            if(myGamePawn != null) myGamePawn.AnimNotify_PlayEffect(thisEmitter);

            // Once finished, the effect leaves the tracked list through the one-argument
            // StopMuzzleFlash; StopMuzzleFlash with no arguments also releases it to the pool.
            thisEmitter.OnSystemFinished += StopMuzzleFlash;
            CurrentMuzzleFlashEffects = CurrentMuzzleFlashEffects.AddUnique(thisEmitter);
            return true;
        }

        /// <summary>
        /// Computes world placement for an effect that has its own local offset and rotation. It
        /// attaches to a named socket first, then to a named bone, and otherwise to the skeleton's
        /// transform. Returns false only when a named socket or bone cannot be found.
        /// </summary>
        protected bool GetWorldLocationAndRotation(HHSpineAnimNotifyScriptable_PlayEffects animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, Vector3 localPosition, Quaternion localRotation, out Vector3 outLocation, out Quaternion outRotation, out Vector3 outScale)
        {
            outLocation = Vector3.zero;
            outRotation = Quaternion.identity;
            outScale = Vector3.one;
            
            Matrix4x4 boneMatrix = Matrix4x4.identity;
            if (!string.IsNullOrEmpty(animNotifyData.attachSocketname))			
            {
                if (thisSkeletonAnimation.GetSocketWorldMatrix(animNotifyData.attachSocketname, ref boneMatrix)) 
                {                	
                    // Socket path: local position and rotation go into the matrix with the
                    // absolute adjust scale; the notify's offset and roll are not applied here.
                    Matrix4x4 effectMatrix = boneMatrix * Matrix4x4.TRS(localPosition, localRotation, animNotifyData.SpineEffectAdjustScale.Abs());
                    outLocation = effectMatrix.GetPosition();
        			// Depth is forced to one pixel unit below the instigator, or below the
        			// skeleton when there is no instigator.
        			outLocation.z = (Instigator != null ? Instigator.Location.z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;
                    // Scale comes from the signed adjust scale through the socket matrix, so a
                    // negative component shows up in the output scale.
                    outScale = (boneMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale)).GetScale();
                    // Rotation is the local rotation plus the horizontal flip of the skeleton and
                    // instigator; the socket's own rotation is not used.
                    outRotation = Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, Instigator));
                } else return false;
            }
            else if (!string.IsNullOrEmpty(animNotifyData.attachBonename))
            {
                if (thisSkeletonAnimation.GetBoneWorldMatrix(animNotifyData.attachBonename, ref boneMatrix)) 
                {
                    // Bone path: adds the notify offset, and turns the rotation by the vertical
                    // flip taken from the signed scale plus the roll around z. The matrix itself
                    // uses the absolute scale.
                    Matrix4x4 effectMatrix = Matrix4x4.TRS(localPosition + animNotifyData.SpineEffectOffset, Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) + Vector3.forward * animNotifyData.SpineEffectAdjustRoll), animNotifyData.SpineEffectAdjustScale.Abs());
                    Matrix4x4 attachMatrix = boneMatrix * effectMatrix;
                	outLocation = attachMatrix.GetPosition();
        			outLocation.z = (Instigator != null ? Instigator.Location.z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;
                    outScale = (boneMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale)).GetScale();
                    outRotation = Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, Instigator));
                } else return false;
            }
            else
            {
                Matrix4x4 effectMatrix = Matrix4x4.TRS(localPosition + animNotifyData.SpineEffectOffset, Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) + Vector3.forward * animNotifyData.SpineEffectAdjustRoll), animNotifyData.SpineEffectAdjustScale.Abs());
                // No attach point: the same local matrix is applied through the skeleton's
                // local-to-world matrix.
                Matrix4x4 attachMatrix = thisSkeletonAnimation.localToWorldMatrix * effectMatrix;
                outLocation = attachMatrix.GetPosition();
                outLocation.z = (Instigator != null ? Instigator.Location.z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;
                outScale = (thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale)).GetScale();
                outRotation = Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedHorz(thisSkeletonAnimation, Instigator));
            }
            return true;
        }
        
        /// <summary>
        /// Same attach order as the overload above, but without an emitter-local offset, and the
        /// rotation is read from the final attach matrix.
        /// </summary>
        protected bool GetWorldLocationAndRotation(HHSpineAnimNotifyScriptable_PlayEffects animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, out Vector3 outLocation, out Quaternion outRotation, out Vector3 outScale)
        {
            outLocation = Vector3.zero;
            outRotation = Quaternion.identity;
        	outScale = Vector3.one;
        	
            Matrix4x4 boneMatrix = Matrix4x4.identity;
            if (!string.IsNullOrEmpty(animNotifyData.attachSocketname))			
            {
                if (thisSkeletonAnimation.GetSocketWorldMatrix(animNotifyData.attachSocketname, ref boneMatrix)) 
                {
                    // Socket path places the effect exactly at the socket, with the absolute scale
                    // and no offset or roll.
                    Matrix4x4 attachMatrix = boneMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale.Abs());
                    outLocation = attachMatrix.GetPosition();
        			outLocation.z = (Instigator != null ? Instigator.Location.z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;
                    // Unlike the other branches, scale here is read from the matrix built with the
                    // absolute scale, so it is never negative.
                    outScale = attachMatrix.GetScale();
                    outRotation = HHHelper.Rotation(attachMatrix);
                } else return false;
            }
            else if (!string.IsNullOrEmpty(animNotifyData.attachBonename))
            {
                if (thisSkeletonAnimation.GetBoneWorldMatrix(animNotifyData.attachBonename, ref boneMatrix)) 
                {
                    // Bone path: offset, vertical flip and roll all go into the local matrix
                    // multiplied onto the bone.
                    Matrix4x4 attachMatrix = boneMatrix * Matrix4x4.TRS(animNotifyData.SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) + Vector3.forward * animNotifyData.SpineEffectAdjustRoll), animNotifyData.SpineEffectAdjustScale.Abs());
                    outLocation = attachMatrix.GetPosition();
        			outLocation.z = (Instigator != null ? Instigator.Location.z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;
                    outScale = (boneMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale)).GetScale();
                    outRotation = HHHelper.Rotation(attachMatrix);
                } else return false;
            }
            else
            {
                Matrix4x4 attachMatrix = thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(animNotifyData.SpineEffectOffset, Quaternion.Euler(HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) + Vector3.forward * animNotifyData.SpineEffectAdjustRoll), animNotifyData.SpineEffectAdjustScale.Abs());
                outLocation = attachMatrix.GetPosition();
                outLocation.z = (Instigator != null ? Instigator.Location.z : thisSkeletonAnimation.transform.position.z) - HHGame.MakePixelPerfectUnit;
                outScale = (thisSkeletonAnimation.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale)).GetScale();
                outRotation = HHHelper.Rotation(attachMatrix);
            }
            return true;
        }
        #endregion
        #region  Weapon Functionality

        /**
          * Should be pressed.
        */
        public override void Activate()
        {
        }
		
        /**
		 * StartFire handles weapon fire activity on the client. 
		 * StartFire calls BeginFire(() to initiate a series of actions that result in shots being fired.
		 * StartFire defaults FireModeNum to 0 when choosing a single fire mode.
		 */
        public override void StartFire(byte FireModeNum)
        {
			// Firing is refused while an attack runs, or when the pawn is missing, stunned,
			// knocked back or down, already in a special move, or not allowed to attack.
			if (IsFiring() || myGamePawn == null || myGamePawn.IsStunned() || myGamePawn.IsKnockback() || myGamePawn.IsKnockdown() || myGamePawn.IsDoingASpecialMove() || !myGamePawn.CanDoSpecialMove(HHGamePawn.ESpecialMove.SM_Attack))
            {
                return;
            }
            HitEnemys.Clear();   
            
            // BeginFire marks the mode as pending; the checks below only proceed when that flag is
            // set.
            BeginFire(FireModeNum);
            
            if (PendingFire(FireModeNum))
            {
                // Modes with no firing state or with fire type None are ignored after being marked
                // pending.
                if (FireModeNum >= FiringStatesArray.Length)
                    return;

                if (FiringStatesArray[FireModeNum] == null || WeaponFireTypes[FireModeNum] == EWeaponFireType.EWFT_None)
                    return;

                SetCurrentFireMode(FireModeNum);
				
                // After OnDestroy the pool is null and no coroutine is queued.
                if(CoroutinePools != null)
                	CoroutinePools.AddJob(WeaponFiring());
            }
        }		
		
		public override void StopFire(byte FireModeNum)
        {        	    
            EndFire(FireModeNum);
        }

        /**
		 * EndFire performs final code execution on stopping firemoad 
		 */
        public override void EndFire(byte FireModeNum)
        {      
            // Clearing the hit list lets the next attack hit the same actors again. bIsFiring is
            // not reset here; the running coroutine ends once the pawn's attack finishes.
            HitEnemys.Clear();   
            ClearPendingFire(FireModeNum);
        }

        /**
		 * Whether the weapon is not currently firing
		 */
        public bool ReadyToFire(bool bFinished) 
        {
            // The argument is ignored; the weapon is ready whenever no WeaponFiring coroutine is
            // running.
            return !bIsFiring;
        }

        public bool IsFiring()
        {
            return bIsFiring;
        }
               
        private bool bIsFiring = false;
        /// <summary>
        /// Enemy position captured at attack start, used as the fallback aim point when the enemy
        /// is gone or out of view.
        /// </summary>
        private Vector3 LastEnemyLocation;
        
		/**
		 * WeaponFiring - starts the attack and fires at each firing notify of the attack animation
		 */
        private IEnumerator WeaponFiring()
        {   
            // Marks firing for the whole coroutine, which blocks StartFire and CanAttack until it
            // ends.
            bIsFiring = true;
            
			float lastEventTime = 0;
			// Index of the notify fired most recently, so the same notify does not fire twice
			// across frames.
			int lastWeaponFiringEventIndex = -1;

			WeaponFiringAnimNotifyEvent[] CurrentWeaponFiringEvent = this.CurrentWeaponFiringEvent;
			int NumNotifies = CurrentWeaponFiringEvent != null ? CurrentWeaponFiringEvent.Length : 0;
					
			myGamePawn.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Attack);

			// With no notifies for the mode or no enemy, the attack animation runs without firing
			// anything.
			if(NumNotifies == 0 || myGamePawn == null || myGamePawn.Enemy == null) 
			{
				while(myGamePawn.bDoingAttack && bIsFiring)
                	yield return null;
			}
			else
			{	    
				// Direction and enemy position are frozen here for ProjectileFire's checks during
				// this attack.
				PawnDirection = myGamePawn.GetPawnDirection().x;
				LastEnemyLocation = myGamePawn.Enemy.Location;
                while (myGamePawn.bDoingAttack && bIsFiring)
                {                    
					// A negative time means the attack animation has not started yet, so this
					// frame is skipped.
					float CurrentTime = myGamePawn.GetCurrentAnimationTime();
					if(CurrentTime < 0)
					{
						// still not start yet			
					}
					else
					{
						// Animation time passed since the last checked frame.
						float DeltaTime = (CurrentTime - lastEventTime).Precision();

						if(DeltaTime > 0)
						{
							//find next weaponfiring event
							float TimeToGo = DeltaTime;
							int NextNotifyIndex = -1;
                            float TimeToNextNotify = float.MaxValue;
							float WorkTime = float.MaxValue;
							
                            // Finds the notify with the smallest non-negative delay after
                            // lastEventTime. Example: notifies at 0.2 and 0.5, last time 0.1 gives
                            // notify 0 with delay 0.1.
                            for (int i = 0; i < NumNotifies; i++)
                            {
                                float NotifyEventTime = CurrentWeaponFiringEvent[i].Time;
                                float TryTimeToNotify = NotifyEventTime - lastEventTime;
                                if (TryTimeToNotify < 0)
                                    continue;
								if (TryTimeToNotify < TimeToNextNotify)
								{
									TimeToNextNotify = TryTimeToNotify;
									NextNotifyIndex = i;
									WorkTime = NotifyEventTime;
								}
							}

							// Recorded before firing, so the next frame measures from this frame's
							// time.
							lastEventTime = CurrentTime;

                            // Fires only when a notify was found and it is not the one fired last.
                            if (NextNotifyIndex != -1 && lastWeaponFiringEventIndex != NextNotifyIndex && NextNotifyIndex < NumNotifies)
                            {
								// Whatever time is left after reaching the notify decides whether
								// it was passed. Example: a frame from 0.1 to 0.3 with notify 0 at
								// 0.2 leaves 0.1, so notify 0 fires.
								TimeToGo -= TimeToNextNotify;
	                            TimeToGo = TimeToGo.Precision();
								
								if(TimeToGo > 0)
	                                lastWeaponFiringEventIndex = NextNotifyIndex;

								// Fires each notify the frame passed, in order. Continuing the
								// example, notify 1 at 0.5 needs 0.3 more, the remaining 0.1 goes
								// negative, and the loop stops. A long frame can fire several
								// notifies at once.
								while(TimeToGo > 0)
								{
									WeaponFiringNotifyIndex = NextNotifyIndex;
									FireAmmunition();

									NextNotifyIndex = (NextNotifyIndex + 1) % NumNotifies;
	                                TimeToNextNotify = CurrentWeaponFiringEvent[NextNotifyIndex].Time - WorkTime;                              
	                                
									// Wrapping back to index 0 ends the chain, so one frame never
									// fires past the last notify.
									if(NextNotifyIndex == 0)
										break;
									
									TimeToGo -= TimeToNextNotify;
									WorkTime = CurrentWeaponFiringEvent[NextNotifyIndex].Time;
									
									if(TimeToGo > 0)
	                                    lastWeaponFiringEventIndex = NextNotifyIndex;
								}
                            }
						}
					}
					
					// Runs once per frame until the pawn stops attacking or firing is cleared.
					yield return null;
                }
            }
			
            // Reached when the attack animation ends, which allows StartFire again.
            bIsFiring = false;
        }

        protected bool CanAttackEnoughClose(NxActor Other)
        {
            // A dead or missing instigator, or a missing target, can never attack.
            if (Instigator == null || Instigator.Health <= 0 || Other == null)
            {
                return false;
            }
            
            if(myGamePawn.bLockDirection)
			{
				// With locked facing, the target must lie inside the peripheral vision cone
				// measured from the weapon's start point.
				Vector3 StartTrace = bMeleeWeapon ? InstantFireStartTrace() : ProjectileFireStartTrace(GetMuzzleFlashSockets()); 
				Vector3 AimDir = (Other.Location - StartTrace).normalized;
				Vector3 PawnDir = myGamePawn.GetPawnDirection();
				float Dot = Vector2.Dot(AimDir, PawnDir);
				if(Dot < Instigator.PeripheralVision)
				{
					return false;
				}
			}
			
            // The target's radius is added to the reach. Example: range 1.6 and radius 0.4 give
            // 2.0.
            float TestRange = WeaponRange + Other.GetCollisionRadius();
            if (bMeleeWeapon)
            {
                // Melee checks only horizontal x distance against the reach, plus a separate
                // vertical melee-range test.
                if(Mathf.Abs(Other.Location.x - Instigator.Location.x).Precision() <= TestRange && HHGenericHelper.WithinVerticalMeleeAttackRange(Instigator, Other))
                    return true;
            }
            else
            {                
                // Ranged compares squares: a reach of 2.0 becomes 4.0, so a target at squared 2D
                // distance 3.5 is in range.
                TestRange *= TestRange;
                if (TestRange >= (Other.Location - Instigator.Location).SizeSquared2D())
                {
                    return true;
                }
            }
            return false;
        }
		#endregion
        
        public override bool CanAttack(NxActor Other) {
            // Lighter check than CanAttackEnoughClose: not firing and within the precomputed
            // squared range, with no target radius, facing or vertical test.
            if (ReadyToFire(false) && sqrWeaponRange >= (Other.Location - Instigator.Location).SizeSquared2D()) {
                return true;
            }
            return false;
        }

        public override void OnDestroy()
        {
            if (CoroutinePools != null)
            {
                // Stops the running attack coroutine and sets the pool to null, so StartFire
                // queues nothing after destruction.
                CoroutinePools.StopAllCoroutine();
                CoroutinePools = null;
            }
            base.OnDestroy();
        }
    }
}
