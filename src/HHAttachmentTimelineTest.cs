/*
 * Starts the assigned emitter when the scene starts and destroys this object when that same
 * emitter reports its system finished.
 */
using UnityEngine;
using Telnolor.Engine.Effects;

public class HHAttachmentTimelineTest : MonoBehaviour {

	public NxEmitter P_SpineEffectAnimation;

	// Use this for initialization
	void Start () {
		// The finish callback is registered before activation, so it is in place before the system
		// runs.
		P_SpineEffectAnimation.AddSystemFinishedEvent(AnimEndNotify);
		P_SpineEffectAnimation.ActivateSystem();
	}

	public void AnimEndNotify(NxEmitterBase thisEmitter)						// non-looping animation ends.
	{
		Debug.LogError("AnimEndNotify"+thisEmitter);
		if( P_SpineEffectAnimation != null && P_SpineEffectAnimation == thisEmitter )
		{
			Destroy(this.gameObject);
		}
	}
}
