// Stands in for spine-unity 2.x SkeletonDataAsset (global namespace): the asset that holds a character's SkeletonData and its mix times. Here the data is made in code and set on the asset (no JSON or atlas).
using System;
using Spine;
using UnityEngine;

public class SkeletonDataAsset : ScriptableObject
{
	/// <summary>Mix times set on the asset: fromAnimation[i] to toAnimation[i] over duration[i] seconds.</summary>
	public string[] fromAnimation = new string[0];
	public string[] toAnimation = new string[0];
	public float[] duration = new float[0];
	public float defaultMix;

	[NonSerialized]
	private SkeletonData skeletonData;
	[NonSerialized]
	private AnimationStateData stateData;

	/// <summary>Sets the skeleton data this asset holds (its mix data is made again on the next request).</summary>
	public void SetSkeletonData(SkeletonData data)
	{
		skeletonData = data;
		stateData = null;
	}

	/// <summary>The skeleton data, or null (logged unless quiet) when none was set.</summary>
	public SkeletonData GetSkeletonData(bool quiet)
	{
		if (skeletonData == null && !quiet)
			Debug.LogError("Skeleton data not set on " + name);
		return skeletonData;
	}

	/// <summary>The mix data shared by every skeleton playing this asset, made on first request from the asset's mix fields.</summary>
	public AnimationStateData GetAnimationStateData()
	{
		if (stateData != null)
			return stateData;
		SkeletonData data = GetSkeletonData(false);
		if (data == null)
			return null;
		stateData = new AnimationStateData(data);
		FillStateData();
		return stateData;
	}

	/// <summary>Puts the asset's mix fields into the mix data (names the skeleton lacks are skipped).</summary>
	public void FillStateData()
	{
		if (stateData == null)
			return;
		stateData.DefaultMix = defaultMix;
		int count = Math.Min(fromAnimation.Length, Math.Min(toAnimation.Length, duration.Length));
		for (int i = 0; i < count; i++)
		{
			if (string.IsNullOrEmpty(fromAnimation[i]) || string.IsNullOrEmpty(toAnimation[i]))
				continue;
			Spine.Animation from = stateData.SkeletonData.FindAnimation(fromAnimation[i]);
			Spine.Animation to = stateData.SkeletonData.FindAnimation(toAnimation[i]);
			if (from != null && to != null)
				stateData.SetMix(from, to, duration[i]);
		}
	}
}
