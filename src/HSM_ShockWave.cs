/*
 * Drives a shockwave melee move as a hit box that slides horizontally away from the owner. The
 * first notify tick or event that finds Velocity at zero anchors the box beside the owner, storing
 * the sweep's start x in Velocity.x and end x in Velocity.y. Later calls move the box along that
 * span while its height grows toward DamageRadius. NotifyEvent times the sweep from the first
 * notify to the last, while NotifyTick keeps its own timer from animation steps. Each call queries
 * overlaps in the box and damages enemies, and teammates are put in HitEnemys so later queries
 * skip them.
 */
using System;
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart
{
	public class HSM_ShockWave : HSM_SpecialMeleeAttack
	{
		/// <summary>
		/// Opposite corners of the hit box; each corner's z stores its y edge at launch, the base
		/// for later vertical growth.
		/// </summary>
		private Vector3 TraceLeftBottom;
		private Vector3 TraceRightTop;
		/// <summary>
		/// Holds the sweep's start x in x and end x in y; zero means the sweep has not been
		/// launched.
		/// </summary>
		private Vector3 Velocity;
				
		/// <summary>
		/// Current box height, interpolated toward DamageRadius.
		/// </summary>
		private float CheckHeight;
		private float InitialCheckRadius;
		private float InitialCheckHeight;
		
		/// <summary>
		/// Seconds into the sweep; divided by TotalDuration for the slide fraction.
		/// </summary>
		private float accumEventTimer;
		/// <summary>
		/// Time from the first to the last notify event, floored at 0.1 s.
		/// </summary>
		private float TotalDuration;
		/// <summary>
		/// Animation time of the previous notify event, used to advance accumEventTimer.
		/// </summary>
		private float LastEventTime;
		
		public override bool RequireTarget { get { return false; } }
		public HSM_ShockWave() : base()
		{        
		}
        public override Type AICommandClass { get { return HHHelper.AICmd_Skill_MeleeAttackClass; } }

	    /// <summary>
	    /// Captures the owner's collision radius and height as the starting box size.
	    /// </summary>
	    public override void CacheOwner(HHGamePawn InPawn)
		{
			base.CacheOwner(InPawn);
			
			InitialCheckRadius = ((NxActor)InPawn).GetCollisionRadius();
			InitialCheckHeight = InPawn.GetCollisionHeight();			
		}	
		
	    /// <summary>
	    /// A zero Velocity marks the sweep as not yet launched, so the next notify anchors the box
	    /// afresh.
	    /// </summary>
	    public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
			base.SpecialMoveStarted(bForced, PrevMove);
			
			CheckHeight = InitialCheckHeight;
			accumEventTimer = 0f;
			Velocity = Vector3.zero;
		}
		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)                                   
		{
			accumEventTimer = 0f;
			Velocity = Vector3.zero;

			base.SpecialMoveEnded(PrevMove, NextMove);
		}	
		/// <summary>
		/// Advances the timer by the animation step, then either anchors the box or slides it, and
		/// fires a persistent overlap check every tick.
		/// </summary>
		protected override void NotifyTick(int NotifyIndex, float AnimCurrentTime, float AnimTimeStep, float InTotalDuration)
		{
			accumEventTimer += AnimTimeStep;
			
			if( MathHelperInternal.IsZero(Velocity) ) {
		        Vector3 loc = HHPawnOwner.Location;				
		        if (HHPawnOwner.IsFlip) {        
					// When flipped, the start edge sits one radius ahead of the owner on the other
					// side.
					TraceLeftBottom.x = loc.x + InitialCheckRadius;
		        	TraceRightTop.x = loc.x - InitialCheckRadius*2f;
				} else {
		        	TraceLeftBottom.x = loc.x - InitialCheckRadius;
		        	TraceRightTop.x = loc.x + InitialCheckRadius*2f;
		        }
		        
		        TraceLeftBottom.y = loc.y - InitialCheckHeight*0.5f;
		        TraceLeftBottom.z = TraceLeftBottom.y;
		        TraceRightTop.y = loc.y + InitialCheckHeight*0.5f;
		        TraceRightTop.z = TraceRightTop.y;

				// End x is the start plus fire direction x times the speed, which is raised to at
				// least 320; direction -1 and speed 200 put the end 320 units (times the pixel
				// unit) to the left.
				Velocity.y = GetPhysicalFireDirection().x * (Mathf.Max(thisProjectileArchetype.Speed,320) * HHGame.MakePixelPerfectUnit) + TraceLeftBottom.x;
				Velocity.x = TraceLeftBottom.x;
			} else {
				TraceLeftBottom.x = Mathf.Lerp( Velocity.x, Velocity.y, accumEventTimer/TotalDuration );
				// The vertical growth is set from the launch box edges kept in z, so the box
				// height follows CheckHeight instead of accumulating.
				TraceLeftBottom.y = TraceLeftBottom.z - (CheckHeight-InitialCheckHeight)*0.5f;
		    	TraceRightTop.x = TraceLeftBottom.x + InitialCheckRadius*2f;
				TraceRightTop.y = TraceRightTop.z + (CheckHeight-InitialCheckHeight)*0.5f;
			}

            if ((HHPawnOwner == null) || (HHPawnOwner.myWeapon == null))
                return ;

			if( ((Telnolor.Core.NxActor)HHPawnOwner).WorldInfo==null )
				((Telnolor.Core.NxActor)HHPawnOwner).WorldInfo = NxSingleton<NxWorldInfo>.instance;
			
			// This path grows height from the collision radius and uses the animation's total
			// duration, unlike NotifyEvent.
			CheckHeight = Mathf.Lerp( InitialCheckRadius, DamageRadius, accumEventTimer/InTotalDuration );			
			InstantFireShockWavePersist( GetDamageType(NotifyIndex) );
		}
		
        /// <summary>
        /// On the first event it anchors the box and times the sweep; on later events it advances
        /// the timer by the animation time since the previous event.
        /// </summary>
        protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
			float deltaTime = 0f;

			if( MathHelperInternal.IsZero(Velocity) ) {
		        Vector3 loc = HHPawnOwner.Location;				
		        if (HHPawnOwner.IsFlip) {        
					TraceLeftBottom.x = loc.x + InitialCheckRadius;
		        	TraceRightTop.x = loc.x - InitialCheckRadius*2f;
				} else {
		        	TraceLeftBottom.x = loc.x - InitialCheckRadius;
		        	TraceRightTop.x = loc.x + InitialCheckRadius*2f;
		        }
		        
		        TraceLeftBottom.y = loc.y - InitialCheckHeight*0.5f;
		        TraceLeftBottom.z = TraceLeftBottom.y;
		        TraceRightTop.y = loc.y + InitialCheckHeight*0.5f;
		        TraceRightTop.z = TraceRightTop.y;

				Velocity.y = GetPhysicalFireDirection().x * (Mathf.Max(thisProjectileArchetype.Speed,320) * HHGame.MakePixelPerfectUnit) + TraceLeftBottom.x;
				Velocity.x = TraceLeftBottom.x;
		
				accumEventTimer = 0f;
				// Notifies at 0.2 s and 0.8 s give 0.6 s; notifies at the same time give the 0.1 s
				// floor, which keeps the divisor from being zero.
				TotalDuration = Mathf.Max( 0.1f, SkillAnimNotifyEvents[NumNotifies-1].Time-SkillAnimNotifyEvents[0].Time );
			} else {
				deltaTime = AnimCurrentTime - LastEventTime;
				accumEventTimer += deltaTime;
				
				TraceLeftBottom.x = Mathf.Lerp( Velocity.x, Velocity.y, accumEventTimer/TotalDuration );
				TraceLeftBottom.y = TraceLeftBottom.z - (CheckHeight-InitialCheckHeight)*0.5f;
		    	TraceRightTop.x = TraceLeftBottom.x + InitialCheckRadius*2f;
				TraceRightTop.y = TraceRightTop.z + (CheckHeight-InitialCheckHeight)*0.5f;
			}

            if ((HHPawnOwner == null) || (HHPawnOwner.myWeapon == null))
                return ;

			if( ((Telnolor.Core.NxActor)HHPawnOwner).WorldInfo==null )
				((Telnolor.Core.NxActor)HHPawnOwner).WorldInfo = NxSingleton<NxWorldInfo>.instance;
			
			// Height runs from the collision height to DamageRadius over the notify span.
			CheckHeight = Mathf.Lerp( InitialCheckHeight, DamageRadius, accumEventTimer/TotalDuration );			
			InstantFireShockWave( GetDamageType(NotifyIndex) );
			
			// Recorded after firing so the next event measures its step from this one.
			LastEventTime = AnimCurrentTime;
        }

        /// <summary>
        /// Overlap query over the current box into the shared preallocated buffer, where only the
        /// first nCount entries are valid. Called every tick; InstantFireShockWave has the same
        /// body and is called per notify event.
        /// </summary>
        protected void InstantFireShockWavePersist(string DamageType)
        {
        	if (((Telnolor.Core.NxActor)HHPawnOwner).WorldInfo == null)
                return ;
              
            int nCount = HHPhysics.OverlapAreaNonAlloc(TraceLeftBottom, TraceRightTop, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);

            for( int i=0; i<nCount; ++i ) {
            	if( HitEnemys.Contains(HHHelper.preallocatedActors[i]) )
            		continue;
            
                // Enemies not yet listed are passed to ProcessInstantHit; teammates are listed so
                // later queries skip them.
                if (!HHPawnOwner.IsSameTeam(HHHelper.preallocatedActors[i]))
                {
                    ProcessInstantHit(HHHelper.preallocatedActors[i], Velocity, 1, DamageType);							
                } else {
                	HitEnemys.Add(HHHelper.preallocatedActors[i]);
                }     
            }
        }
        protected void InstantFireShockWave(string DamageType)
        {
        	if (((Telnolor.Core.NxActor)HHPawnOwner).WorldInfo == null)
                return ;
              
            int nCount = HHPhysics.OverlapAreaNonAlloc(TraceLeftBottom, TraceRightTop, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);

            for( int i=0; i<nCount; ++i ) {
            	if( HitEnemys.Contains(HHHelper.preallocatedActors[i]) )
            		continue;
            
                if (!HHPawnOwner.IsSameTeam(HHHelper.preallocatedActors[i]))
                {
                    ProcessInstantHit(HHHelper.preallocatedActors[i], Velocity, 1, DamageType);							
                } else {
                	HitEnemys.Add(HHHelper.preallocatedActors[i]);
                }     
            }
        }
    }
}
