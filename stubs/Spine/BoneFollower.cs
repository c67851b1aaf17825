// Stands in for spine-unity 2.x BoneFollower (global namespace): keeps its object on a bone of a SkeletonRenderer, each LateUpdate.
using System;
using Spine;
using UnityEngine;

public class BoneFollower : MonoBehaviour
{
	public SkeletonRenderer skeletonRenderer;
	public string boneName;
	public bool followZPosition = true;
	public bool followBoneRotation = true;
	public bool resetOnAwake = true;

	[NonSerialized]
	public Bone bone;
	[NonSerialized]
	public bool valid;

	private Transform cachedTransform;
	private Transform skeletonTransform;

	/// <summary>Finds the bone again when the skeleton is made again.</summary>
	public void HandleResetRenderer(SkeletonRenderer renderer)
	{
		Reset();
	}

	public void Reset()
	{
		bone = null;
		cachedTransform = transform;
		valid = skeletonRenderer != null && skeletonRenderer.valid;
		if (!valid)
			return;
		skeletonTransform = skeletonRenderer.transform;
		skeletonRenderer.OnReset -= HandleResetRenderer;
		skeletonRenderer.OnReset += HandleResetRenderer;
		DoUpdate();
	}

	protected virtual void Awake()
	{
		if (resetOnAwake)
			Reset();
	}

	protected virtual void LateUpdate()
	{
		DoUpdate();
	}

	/// <summary>Moves this object to the bone (in the skeleton's space when it is the skeleton's child, else in the world).</summary>
	public void DoUpdate()
	{
		if (!valid)
		{
			Reset();
			return;
		}
		if (bone == null)
		{
			if (string.IsNullOrEmpty(boneName))
				return;
			bone = skeletonRenderer.skeleton.FindBone(boneName);
			if (bone == null)
			{
				Debug.LogError("Bone not found: " + boneName);
				return;
			}
		}

		Skeleton skeleton = skeletonRenderer.skeleton;
		float flipRotation = (skeleton.FlipX ^ skeleton.FlipY) ? -1f : 1f;
		if (cachedTransform.parent == skeletonTransform)
		{
			cachedTransform.localPosition = new Vector3(bone.worldX, bone.worldY, followZPosition ? 0f : cachedTransform.localPosition.z);
			if (followBoneRotation)
			{
				Vector3 rotation = cachedTransform.localRotation.eulerAngles;
				cachedTransform.localRotation = Quaternion.Euler(rotation.x, rotation.y, bone.worldRotation * flipRotation);
			}
		}
		else
		{
			Vector3 target = skeletonTransform.TransformPoint(new Vector3(bone.worldX, bone.worldY, 0f));
			if (!followZPosition)
				target.z = cachedTransform.position.z;
			cachedTransform.position = target;
			if (followBoneRotation)
			{
				Vector3 rotation = skeletonTransform.rotation.eulerAngles;
				cachedTransform.rotation = Quaternion.Euler(rotation.x, rotation.y, rotation.z + bone.worldRotation * flipRotation);
			}
		}
	}
}
