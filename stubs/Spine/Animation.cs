// Stands in for Spine.Animation (spine-csharp): a named animation of a skeleton, its duration and its timelines (bone keys).
using System;
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public string name;
		private float duration;
		private readonly List<Timeline> timelines;

		public Animation(string name, List<Timeline> timelines, float duration)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			this.name = name;
			this.timelines = timelines ?? new List<Timeline>();
			this.duration = duration;
		}

		/// <summary>An animation made in code: a name and a length in seconds; keys are added after.</summary>
		public Animation(string name, float duration)
			: this(name, new List<Timeline>(), duration)
		{
		}

		public string Name { get { return name; } }
		public float Duration { get { return duration; } }
		public List<Timeline> Timelines { get { return timelines; } }

		/// <summary>Poses the skeleton at time (lastTime is the previous time; events in between go to events).</summary>
		public void Apply(Skeleton skeleton, float lastTime, float time, bool loop, List<Event> events)
		{
			Mix(skeleton, lastTime, time, loop, events, 1f);
		}

		/// <summary>As Apply, mixing the pose in by alpha (0..1).</summary>
		public void Mix(Skeleton skeleton, float lastTime, float time, bool loop, List<Event> events, float alpha)
		{
			if (skeleton == null)
				throw new ArgumentNullException("skeleton");
			if (loop && duration != 0)
			{
				time %= duration;
				lastTime %= duration;
			}
			for (int i = 0; i < timelines.Count; i++)
				timelines[i].Apply(skeleton, lastTime, time, events, alpha);
		}

		/// <summary>
		/// For keys of step entries each (the first entry of a key is its time, keys by ascending
		/// time): the index of the first key whose time is greater than target, kept between the
		/// second key and the last one.
		/// </summary>
		public static int binarySearch(float[] values, float target, int step)
		{
			int keys = values.Length / step;
			if (keys < 2)
				return step;
			int low = 1, high = keys - 1;
			while (low < high)
			{
				int mid = (low + high) >> 1;
				if (values[mid * step] <= target)
					low = mid + 1;
				else
					high = mid;
			}
			return low * step;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
