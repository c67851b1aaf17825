// Stands in for spine-unity 2.x SkeletonRenderer (global namespace, with the maker's per-renderer material flag): holds a Skeleton made from its SkeletonDataAsset. Nothing is drawn.
using System;
using Spine;
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
	public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);

	/// <summary>Raised after Reset has made the skeleton again.</summary>
	public event SkeletonRendererDelegate OnReset;

	public SkeletonDataAsset skeletonDataAsset;
	public string initialSkinName;
	/// <summary>The maker's flag: tints go to this renderer's own material property block instead of the shared material.</summary>
	public bool bPreventSharedMaterial;

	[NonSerialized]
	public bool valid;
	[NonSerialized]
	public Skeleton skeleton;

	/// <summary>Makes the skeleton again from the data asset (valid stays false when there is no data).</summary>
	public virtual void Reset()
	{
		valid = false;
		skeleton = null;
		if (skeletonDataAsset == null)
		{
			Debug.LogError("Missing SkeletonData asset on " + name);
			return;
		}
		SkeletonData skeletonData = skeletonDataAsset.GetSkeletonData(false);
		if (skeletonData == null)
			return;
		valid = true;

		skeleton = new Skeleton(skeletonData);
		if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
			skeleton.SetSkin(initialSkinName);

		if (OnReset != null)
			OnReset(this);
	}

	public virtual void Awake()
	{
		Reset();
	}
}
