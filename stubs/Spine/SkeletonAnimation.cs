// Stands in for spine-unity 2.x SkeletonAnimation (global namespace): a SkeletonRenderer whose AnimationState advances every frame by Time.deltaTime * timeScale.
using System;
using Spine;
using UnityEngine;

public class SkeletonAnimation : SkeletonRenderer
{
	public delegate void UpdateBonesDelegate(SkeletonRenderer skeletonRenderer);

	/// <summary>Raised each update after the animation posed the bones (local pose), before they are placed.</summary>
	public event UpdateBonesDelegate UpdateLocal;
	/// <summary>Raised after the bones are placed; the bones are placed again after it.</summary>
	public event UpdateBonesDelegate UpdateWorld;
	/// <summary>Raised at the end of each update.</summary>
	public event UpdateBonesDelegate UpdateComplete;

	public float timeScale = 1;
	public bool loop;
	[SerializeField]
	private string _animationName;

	[NonSerialized]
	public Spine.AnimationState state;

	/// <summary>The animation on track 0 (null when none); setting it plays it (with loop), an empty name clears the track.</summary>
	public string AnimationName
	{
		get
		{
			TrackEntry entry = state == null ? null : state.GetCurrent(0);
			return entry == null ? null : entry.Animation.Name;
		}
	}

	/// <summary>Makes the skeleton and a new state again, and plays the starting animation (if one is set).</summary>
	public override void Reset()
	{
		base.Reset();
		if (!valid)
			return;
		state = new Spine.AnimationState(skeletonDataAsset.GetAnimationStateData());
		if (!string.IsNullOrEmpty(_animationName))
		{
			state.SetAnimation(0, _animationName, loop);
			Update(0);
		}
	}

	public virtual void Update()
	{
		Update(Time.deltaTime);
	}

	/// <summary>Advances the skeleton and its state by deltaTime * timeScale, poses and places the bones.</summary>
	public virtual void Update(float deltaTime)
	{
		if (!valid)
			return;
		deltaTime *= timeScale;
		skeleton.Update(deltaTime);
		state.Update(deltaTime);
		state.Apply(skeleton);
		UpdateLocalValid();
		skeleton.UpdateWorldTransform();
		UpdateWorldValid();
		UpdateCompleteValid();
	}

	/// <summary>Raises UpdateLocal, if anyone listens.</summary>
	protected void UpdateLocalValid()
	{
		if (UpdateLocal != null)
			UpdateLocal(this);
	}

	/// <summary>Raises UpdateWorld, if anyone listens, and places the bones again after it.</summary>
	protected void UpdateWorldValid()
	{
		if (UpdateWorld != null)
		{
			UpdateWorld(this);
			skeleton.UpdateWorldTransform();
		}
	}

	/// <summary>Raises UpdateComplete, if anyone listens.</summary>
	protected void UpdateCompleteValid()
	{
		if (UpdateComplete != null)
			UpdateComplete(this);
	}
}
