/*
 * Extends the engine local avoidance with a radius clamped between 0 and
 * HHTeamGame.LocalAvoidanceRadius and scalable from a stored base value, plus an obstacle variant
 * that returns no movement. SetAvdoidRadius sets both radius and base, while AdjustAvdoidRadius
 * scales from the base, so repeated adjustments do not compound; OnEnable resets the base to the
 * current radius.
 */
namespace Telnolor.HiddenHeart {
	using UnityEngine;
	using Telnolor;
    using Telnolor.Core;
    using Telnolor.Helper;
    using Telnolor.Engine;
    using Telnolor.Engine.Controller;
	
	[ExecuteInEditMode()]
	public class HHLocalAvoidance : NxLocalAvoidance {
	    public float oringRadius { get; private set; }
	    public HHLocalAvoidance()
	    {
	    }
	    
	    protected override void OnEnable()
	    {
			base.bDeleteMe = false;
			oringRadius = radius;
	        maxSpeedScale = 1;
	        
	        base.OnEnable();
	    }
	    
	    protected override void OnDisable()
	    {
			base.bDeleteMe = false;
	        base.OnDisable();
	    }
	    
	    public override Vector3 SimpleMove(Vector3 desiredMovement)
	    {
	        // A deleted component or a zero radius passes the movement through unchanged instead
	        // of running the base avoidance.
	        if (bDeleteMe || radius <= 0f)
	            return desiredMovement;
	        
	        return base.SimpleMove(desiredMovement);
	    }
	    
	    public void SetAvdoidRadius(float newRadius)
	    {
	        this.radius = Mathf.Min( Mathf.Max(newRadius, 0), HHTeamGame.LocalAvoidanceRadius);
	        oringRadius = radius;
	    }
	    
	    public void AdjustAvdoidRadius(float multiplier)
	    {
	        // Example: base 2 with multiplier 1.5 gives 3, lowered to the game limit if that is
	        // smaller; a negative multiplier gives 0.
	        this.radius = Mathf.Min(Mathf.Max(oringRadius * multiplier, 0), HHTeamGame.LocalAvoidanceRadius);
	    }
	}
	
	[ExecuteInEditMode()]
	public class HHObstacle : HHLocalAvoidance {
	
		public HHObstacle() {
		}
	
		public override Vector3 SimpleMove(Vector3 desiredMovement) {
	        return Vector3.zero;
		}
	}	
}
