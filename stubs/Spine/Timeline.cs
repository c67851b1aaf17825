// Stands in for Spine.Timeline (spine-csharp): what an animation changes over its time.
using System.Collections.Generic;

namespace Spine
{
	public abstract class Timeline
	{
		/// <summary>
		/// Applies the timeline to the skeleton for the step from lastTime to time; alpha 1 sets the
		/// value, less mixes it in. Events that fall in the step are added to firedEvents (when not null).
		/// </summary>
		public abstract void Apply(Skeleton skeleton, float lastTime, float time, List<Event> firedEvents, float alpha);
	}
}
