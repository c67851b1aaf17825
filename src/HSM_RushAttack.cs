/*
 * Runs a rush special move. When it starts, the owner pawn is placed just off one edge of the
 * screen at the level's vertical centre and slides horizontally across the camera view to beyond
 * the opposite edge. It is then put back where it stood and switched into the entrance move.
 * SpecialMoveStarted sets the path and duration, FixedTick moves the pawn along it and ends the
 * move, and Tick tests every pawn against a box around the rusher so each enemy is damaged once
 * per rush. HitEnemys records pawns already judged and is cleared at start and finish, while a
 * coroutine spawns explosion effects along the way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.Engine;
using Telnolor.Engine.Effects;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
	public class HSM_RushAttack : HSM_SpecialAttackBase
	{
		/// <summary>
		/// Half the camera view width in world units, from orthographic size times aspect; used to
		/// place the start and end just beyond the visible edges.
		/// </summary>
		private float ScreenHalfWidth;
		/// <summary>
		/// Sweep duration in seconds; zero means no sweep is running, which FixedTick takes as the
		/// signal to hand over to the entrance move.
		/// </summary>
		protected float XYMoveLength;
		/// <summary>
		/// Seconds elapsed in the current sweep; divided by XYMoveLength to give the interpolation
		/// fraction.
		/// </summary>
		protected float XYMoveAccum;
		protected float Distance;

		/// <summary>
		/// Where the pawn stood before the rush; restored when the sweep finishes.
		/// </summary>
		private Vector3 SavedLocation=Vector3.zero;
		protected Vector3 StartLocation=Vector3.zero;
		protected Vector3 DestinationLocation=Vector3.zero;
		/// <summary>
		/// StartTrace and EndTrace are the low and high corners of the hit box: y spans the full
		/// level bounds height, and x follows the pawn on each Tick.
		/// </summary>
		protected Vector3 StartTrace=Vector3.zero;
		protected Vector3 EndTrace=Vector3.zero;
		private string DamageType;	
		
		/// <summary>
		/// Actors already struck, deleted or on the owner's team during this rush, so each is
		/// judged only once.
		/// </summary>
		protected List<NxActor> HitEnemys = new List<NxActor>();
		
		private Vector3 FireDir;
		/// <summary>
		/// True while SpawnExplosionEffectsThread runs, so Tick has at most one run going at a
		/// time.
		/// </summary>
		private bool bDoingSpawnExplosionEffectsThread;
		
		/// <summary>
		/// Normal movement and physics are turned off because FixedTick sets the pawn's position
		/// directly.
		/// </summary>
		public HSM_RushAttack() : base()
		{   
			SpecialMove = HHGamePawn.ESpecialMove.SM_RushAttack;
			AnimName = "Move";            

			_bDisableMovement = true;
			bDisablePhysics = true;
		}

		/// <summary>
		/// Reports immunity to stun, knockdown, knockback and power-down for the whole move.
		/// </summary>
		public override bool bImmuneStun { get { return true; } }
		public override bool bImmuneKnockdown { get { return true; } }
		public override bool bImmuneKnockback { get { return true; } }
		public override bool bImmunePowerDown { get { return true; } }

		/// <summary>
		/// Hit tests run only while a sweep is active. The box x range is the pawn's x plus or
		/// minus its collision radius, so radius 0.5 at x 3 covers 2.5 to 3.5.
		/// </summary>
		public override void Tick(float DeltaTime)
		{
			if( cachedTransform==null || HHPawnOwner==null )
				return ;
							
			if( XYMoveLength>0f ) {
				StartTrace.x = cachedTransform.position.x - HHPawnOwner.GetCollisionRadius();
				EndTrace.x = cachedTransform.position.x + HHPawnOwner.GetCollisionRadius();

			    // Walks the linked list of all pawns; an actor goes into HitEnemys whether it is
			    // struck or ignored, so it is never tested twice in one rush.
			    for (NxGamePawn TestActor = NxGamePawn.AllPawns; TestActor != null; TestActor = TestActor.NextPawn) {
					if( HitEnemys.Contains(TestActor) )
						continue ;
						
					// Deleted or friendly pawns are recorded without damage.
					if( TestActor.bDeleteMe || HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(TestActor, HHPawnOwner) ) {
						HitEnemys.Add(TestActor);
					} else if( StartTrace.y<=TestActor.Location.y ) {		
						if( EndTrace.y>=TestActor.Location.y ) {
							if( StartTrace.x<=TestActor.Location.x ) {		
			                	if( EndTrace.x>=TestActor.Location.x ) {							
									ProcessInstantHit( TestActor, FireDir, 1, DamageType );														
									HitEnemys.Add(TestActor);								
								}							
							}
						}
					}
				}
				// The effect coroutine is restarted whenever the previous run has finished, for as
				// long as the sweep lasts.
				if( !bDoingSpawnExplosionEffectsThread )
					HHPawnOwner.StartCoroutine( SpawnExplosionEffectsThread() );						
			}
		}
		/// <summary>
		/// Interpolates x from StartLocation to DestinationLocation by XYMoveAccum/XYMoveLength;
		/// Mathf.Lerp clamps the fraction, so the last step lands on the destination. Example:
		/// length 2 s with 1 s elapsed puts the pawn halfway.
		/// </summary>
		public override void FixedTick(float DeltaTime)
		{
			if( cachedTransform==null || HHPawnOwner==null )
				return ;
				
			Vector3 prevPos = cachedTransform.position;
					
			if( XYMoveLength>0f ) {  
				Vector3 newLocation = cachedTransform.position;
				XYMoveAccum += DeltaTime;
				newLocation.x = Mathf.Lerp( StartLocation.x, DestinationLocation.x, XYMoveAccum/XYMoveLength );
				newLocation.y = cachedTransform.position.y;
				newLocation.z = cachedTransform.position.z;
				cachedTransform.position = newLocation;
			
			    // At a fraction of 1 the timers reset, the hit list clears, the pawn returns to
			    // its saved spot and the entrance move is forced.
			    if( (XYMoveAccum/XYMoveLength)>=1f ) {    
					XYMoveLength = 0f;
        			XYMoveAccum = 0f;
					lastEventTime = 0f;
					
					HitEnemys.Clear();
        			HHPawnOwner.Location = SavedLocation;
					
					bDoingRush = false;
		        	
					HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance, true);
			    }
			} else {		
				// With no sweep length, because none was set or the last one already finished, the
				// move hands over to the entrance move at once.
				bDoingRush = false;
				
				HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance, true);
			}
			
			// Velocity comes from this step's displacement over DeltaTime, since physics is
			// disabled for this move.
			HHPawnOwner.Velocity = (cachedTransform.position-prevPos)/DeltaTime;
		}
		
        /// <summary>
        /// Chooses a random side, places the pawn off-screen, and derives the sweep duration from
        /// distance and pawn speed.
        /// </summary>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			bDoingRush = true;
			
			DamageType = GetDamageType(0);
			// Example: orthographic size 5 with a 16:9 aspect gives a half width of about 8.89.
			ScreenHalfWidth = HHNetworkPlayer.LocalPC.PlayerCamera.orthographicSize * HHNetworkPlayer.LocalPC.PlayerCamera.aspect;
			Vector3 boundCenter = HHLevelManager.GetBoundsCenter();
			Vector3 boundSize = HHLevelManager.GetBoundsSize();
			// When the level reports no bounds, the camera position serves as the centre.
			if (boundCenter == NxHelper.outOfTheWay)
			{
				boundCenter = HHNetworkPlayer.LocalPC.PlayerCamera.transform.position;
			}
			lastEventTime = 0f;
			HitEnemys.Clear();
			
			if( HHPawnOwner!=null ) {
		        SavedLocation = HHPawnOwner.Location;
				
		        StartLocation = SavedLocation;
				DestinationLocation = SavedLocation;
		        // A coin flip picks the direction: start 2 collision radii past one screen edge
		        // and finish 4 radii past the other, both measured from the camera x.
		        if( NxWorldInfo.Random.value>=0.5f ) {
        			StartLocation.x = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position.x - ScreenHalfWidth - HHPawnOwner.GetCollisionRadius()*2f;
        			DestinationLocation.x = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position.x + ScreenHalfWidth + HHPawnOwner.GetCollisionRadius()*4f;
				} else {
        			StartLocation.x = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position.x + ScreenHalfWidth + HHPawnOwner.GetCollisionRadius()*2f;
        			DestinationLocation.x = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position.x - ScreenHalfWidth - HHPawnOwner.GetCollisionRadius()*4f;
				}
        			
				//Check Top Bottom	
		        StartLocation.y = boundCenter.y;
		        // z is set equal to y, the same way the effect positions below set it.
		        StartLocation.z = StartLocation.y;
			    // The hit box covers the full level height, so only x decides whether a pawn is
			    // struck.
			    StartTrace.y = boundCenter.y - boundSize.y*0.5f;
			    EndTrace.y = boundCenter.y + boundSize.y*0.5f;
					        		
				DestinationLocation.y = StartLocation.y;
				DestinationLocation.z = StartLocation.z;
				
				Distance = Mathf.Abs(StartLocation.x-DestinationLocation.x);
	
		        HHPawnOwner.Location = StartLocation;
			    StartTrace.z = StartTrace.y;
			    EndTrace.z = EndTrace.y;					
				HHPawnOwner.ChangeDirection(DestinationLocation);
				
				XYMoveAccum = 0f;
				// Duration is distance over 2.5 times pawn speed in world units; distance 24 with
				// a speed-unit product of 4 gives 24/10 = 2.4 s.
				XYMoveLength = Distance / (2.5f*HHPawnOwner.GetPawnSpeed()*HHGame.MakePixelPerfectUnit);
		        // The Move clip plays at twice the owner's speed rate, and any other clip plays at
		        // the plain rate.
		        HHPawnOwner.SM_Play(AnimName, HHPawnOwner.SpeedRateMultiplier * (AnimName=="Move" ? 2f : 1f), true, true, PlayBlendOutTime);
		        
		        // Direction captured once and passed to every hit of this rush.
		        FireDir = HHPawnOwner.GetPawnDirection();
			} 
        }      
		/// <summary>
		/// Empty override, so the end of the animation starts nothing here; the move ends when
		/// FixedTick reaches the destination.
		/// </summary>
		public override void SM_AnimEndNotify(Telnolor.HiddenHeart.SpineExtends.HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
			return ;
        }
		
	    /// <summary>
	    /// Deals the owner's TotalAttackPower to HitActor, with hit info carrying the skill
	    /// archetype and its impact effect, and momentum of 100 times the vector from owner to
	    /// victim; returns false only for a null actor.
	    /// </summary>
	    protected bool ProcessInstantHit(NxActor HitActor, Vector2 RealTracerDir, int NumHits, string DamageType)
	    {
	        int ActorNumHits = 0;
	        if ( HitActor!=null )
	        {
	            ActorNumHits = HHPawnOwner.TotalAttackPower;
	            HHHitInfo AdditionalHitInfo;
	            AdditionalHitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
	            AdditionalHitInfo.ImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
	            AdditionalHitInfo.CriticalImpactEffect = thisSkillInventoryArchetype.ImpactEffect;

	            NxActor.NxHitInfo InfoHitInfo;
	            InfoHitInfo.collider = null;
	            InfoHitInfo.normal = Vector3.up;
	            InfoHitInfo.point = Vector3.zero;
	            InfoHitInfo.OptionObject = AdditionalHitInfo;

	            HitActor.TakeDamage(ActorNumHits,
	                                HHPawnOwner.Controller,
	                                Vector3.zero,
	                                100f * (HitActor.Location - HHPawnOwner.Location),
	                                DamageType,
	                                HHPawnOwner,
	                                ref InfoHitInfo);

	            return true;
	        }
	        return false;
	    }
				
		IEnumerator SpawnExplosionEffectsThread()
		{
			bDoingSpawnExplosionEffectsThread = true;
			yield return null;
			
			// The integer overload of Random.Range excludes its maximum, so each run spawns 0 or 1
			// explosions.
			int times = UnityEngine.Random.Range(0,2);
			Vector3 HitLocation = Vector3.zero;
			float PawnLoc = cachedTransform.position.x;
            Vector3 boundSize = HHLevelManager.GetBoundsSize();
			
			for (int i=0; i<times; ++i)
			{
				// Random point within a circle whose radius equals the level height, centred on
				// the pawn x captured when the run began and on the bounds centre y (StartTrace.y
				// plus half the height).
				HitLocation = UnityEngine.Random.insideUnitCircle*boundSize.y;
				HitLocation.x += PawnLoc;
				HitLocation.y += StartTrace.y + boundSize.y*0.5f;
				HitLocation.z = HitLocation.y;
				
				SpawnExplosionEffects( HitLocation, Vector3.up );
				// Two frames pass between explosions.
				yield return null;
				yield return null;
			}		
			yield return null;
			
			bDoingSpawnExplosionEffectsThread = false;
		}
		/// <summary>
		/// Moves the archetype's single explosion emitter to HitLocation, detaches it, sets its
		/// owner and activates it, then plays the explosion sound there when SFX volume is above
		/// zero.
		/// </summary>
		private void SpawnExplosionEffects(Vector3 HitLocation, Vector3 HitNormal)
		{
		    if (thisProjectileArchetype != null)
		    {
		        NxEmitterBase exploEmitter = thisProjectileArchetype.P_ProjExplosion;
		        if (exploEmitter != null)
		        {
		            // Spine emitters are positioned and then detached, keeping their rotation;
		            // other emitters are detached first and have their rotation reset.
		            if( exploEmitter as HHSpineEmitter!=null ) {
		                exploEmitter.transform.position = HitLocation;
		    			exploEmitter.transform.parent = null;
		            } else {
		    			exploEmitter.transform.parent = null;
		    			exploEmitter.transform.position = HitLocation;
		    			exploEmitter.transform.rotation = Quaternion.identity;
		            }
		            
		            exploEmitter.SetOwner(HHPawnOwner);
		            exploEmitter.ActivateSystem();
		        }
			
		        if (thisProjectileArchetype.ExplosionSound != null && Singleton<HHPlayerSetting>.instance.VolumeSFX > 0f)
	            {
	                HHPawnOwner.PlayClipAtPoint(thisProjectileArchetype.ExplosionSound, HitLocation, Singleton<HHPlayerSetting>.instance.VolumeSFX);
	            }			
		    }		
		}
	};
}
