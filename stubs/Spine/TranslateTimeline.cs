// Stands in for Spine.TranslateTimeline (spine-csharp): keyed x/y offsets of one bone from its setup position.
using System.Collections.Generic;

namespace Spine
{
	public class TranslateTimeline : CurveTimeline
	{
		/// <summary>Entries per key in frames: time, x, y.</summary>
		public const int ENTRIES = 3;

		public int boneIndex;
		/// <summary>(time, x, y) triples, by ascending time.</summary>
		public float[] frames;

		public override void Apply(Skeleton skeleton, float lastTime, float time, List<Event> firedEvents, float alpha)
		{
			if (frames.Length == 0 || time < frames[0])
				return; // before the first key

			Bone bone = skeleton.Bones[boneIndex];
			float x, y;
			if (time >= frames[frames.Length - ENTRIES])
			{
				// after the last key
				x = frames[frames.Length - 2];
				y = frames[frames.Length - 1];
			}
			else
			{
				int next = Animation.binarySearch(frames, time, ENTRIES);
				float prevX = frames[next - 2], prevY = frames[next - 1];
				float nextTime = frames[next], prevTime = frames[next - ENTRIES];
				float percent = (time - prevTime) / (nextTime - prevTime);
				percent = GetCurvePercent(next / ENTRIES - 1, percent < 0 ? 0 : (percent > 1 ? 1 : percent));
				x = prevX + (frames[next + 1] - prevX) * percent;
				y = prevY + (frames[next + 2] - prevY) * percent;
			}
			bone.x += (bone.data.x + x - bone.x) * alpha;
			bone.y += (bone.data.y + y - bone.y) * alpha;
		}
	}
}
