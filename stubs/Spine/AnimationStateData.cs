// Stands in for Spine.AnimationStateData (spine-csharp): the skeleton data an AnimationState plays, and the mix (blend) times between its animations.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationStateData
	{
		public SkeletonData skeletonData;
		private readonly Dictionary<KeyValuePair<Animation, Animation>, float> animationToMixTime = new Dictionary<KeyValuePair<Animation, Animation>, float>();
		private float defaultMix;

		public AnimationStateData(SkeletonData skeletonData)
		{
			if (skeletonData == null)
				throw new ArgumentNullException("skeletonData");
			this.skeletonData = skeletonData;
		}

		public SkeletonData SkeletonData { get { return skeletonData; } }
		/// <summary>Mix time between two animations that have none of their own.</summary>
		public float DefaultMix { get { return defaultMix; } set { defaultMix = value; } }

		public void SetMix(string fromName, string toName, float duration)
		{
			Animation from = skeletonData.FindAnimation(fromName);
			if (from == null)
				throw new ArgumentException("Animation not found: " + fromName);
			Animation to = skeletonData.FindAnimation(toName);
			if (to == null)
				throw new ArgumentException("Animation not found: " + toName);
			SetMix(from, to, duration);
		}

		public void SetMix(Animation from, Animation to, float duration)
		{
			if (from == null)
				throw new ArgumentNullException("from");
			if (to == null)
				throw new ArgumentNullException("to");
			animationToMixTime[new KeyValuePair<Animation, Animation>(from, to)] = duration;
		}

		public float GetMix(Animation from, Animation to)
		{
			float duration;
			if (from != null && to != null && animationToMixTime.TryGetValue(new KeyValuePair<Animation, Animation>(from, to), out duration))
				return duration;
			return defaultMix;
		}
	}
}
