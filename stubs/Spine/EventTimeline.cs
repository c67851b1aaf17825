// Stands in for Spine.EventTimeline (spine-csharp): the events of an animation, fired as its time passes them.
using System.Collections.Generic;

namespace Spine
{
	public class EventTimeline : Timeline
	{
		private readonly List<Event> m_events = new List<Event>();

		/// <summary>
		/// Fires the events in (lastTime, time]. A step that went round the end of a loop (lastTime
		/// greater than time) fires those after lastTime, then those from the start up to time.
		/// </summary>
		public override void Apply(Skeleton skeleton, float lastTime, float time, List<Event> firedEvents, float alpha)
		{
			if (firedEvents == null || m_events.Count == 0)
				return;
			if (lastTime > time)
			{
				Fire(lastTime, float.MaxValue, firedEvents);
				lastTime = -1f;
			}
			Fire(lastTime, time, firedEvents);
		}

		private void Fire(float after, float upTo, List<Event> firedEvents)
		{
			for (int i = 0; i < m_events.Count; i++)
			{
				float t = m_events[i].Time;
				if (t > after && t <= upTo)
					firedEvents.Add(m_events[i]);
			}
		}
	}
}
