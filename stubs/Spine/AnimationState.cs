// Stands in for Spine.AnimationState (spine-csharp, with the maker's early end notify): plays animations on tracks over time, mixes between them and fires Start, Event, Complete and End.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		/// <summary>An entry became the current one of a track.</summary>
		public event StartEndDelegate Start;
		/// <summary>The current entry of a track was replaced or cleared.</summary>
		public event StartEndDelegate End;
		/// <summary>An event of the current entry's animation was passed.</summary>
		public event EventDelegate Event;
		/// <summary>The current entry finished a run: each loop of a looping one, once for the others.</summary>
		public event CompleteDelegate Complete;

		private readonly AnimationStateData data;
		private readonly List<TrackEntry> tracks = new List<TrackEntry>();
		private readonly List<Event> events = new List<Event>();
		private float timeScale = 1;

		/// <summary>
		/// The maker's early end notify (on by default): a non-looping entry reports Complete
		/// PendingBlendOutTime seconds before its end, so that what is played next can blend in over
		/// the rest; off, Complete comes at the very end.
		/// </summary>
		public bool bEarlyAnimEndNotify = true;
		/// <summary>Seconds before the end of a non-looping entry at which its Complete is reported (see bEarlyAnimEndNotify).</summary>
		public float PendingBlendOutTime;

		public AnimationState(AnimationStateData data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			this.data = data;
		}

		public AnimationStateData Data { get { return data; } }

		/// <summary>
		/// Advances every track by delta seconds (times the state's and the entry's time scale):
		/// reports Complete for each finished run, starts a queued entry when its delay has passed,
		/// and clears a finished non-looping entry that has nothing queued (reporting End).
		/// </summary>
		public void Update(float delta)
		{
			delta *= timeScale;
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry current = tracks[i];
				if (current == null)
					continue;

				float trackDelta = delta * current.timeScale;
				float previousTime = current.time;
				float time = previousTime + trackDelta;
				float endTime = current.endTime;
				current.time = time;
				if (current.previous != null)
				{
					current.previous.time += trackDelta;
					current.mixTime += trackDelta;
				}

				// Complete: each loop boundary passed, or once at the (possibly early) end.
				if (current.loop)
				{
					if (endTime > 0)
					{
						int from = previousTime < 0 ? 0 : (int)(previousTime / endTime);
						int to = time < 0 ? 0 : (int)(time / endTime);
						for (int count = from + 1; count <= to && tracks.Count > i && tracks[i] == current; count++)
							FireComplete(current, i, count);
					}
					else if (!current.completed)
					{
						current.completed = true;
						FireComplete(current, i, 1);
					}
				}
				else if (!current.completed)
				{
					float completeAt = endTime - (bEarlyAnimEndNotify ? Math.Max(0f, PendingBlendOutTime) : 0f);
					if (time >= completeAt)
					{
						current.completed = true;
						FireComplete(current, i, 1);
					}
				}
				// A listener may have replaced or cleared the entry.
				if (i >= tracks.Count || tracks[i] != current)
					continue;

				TrackEntry next = current.next;
				if (next != null)
				{
					float nextTime = current.time - next.delay;
					if (nextTime >= 0)
					{
						next.time = nextTime;
						SetCurrent(i, next);
					}
				}
				else if (!current.loop && current.lastTime >= endTime)
				{
					ClearTrack(i);
				}
			}
		}

		private void FireComplete(TrackEntry entry, int trackIndex, int loopCount)
		{
			entry.OnComplete(this, trackIndex, loopCount);
			if (Complete != null)
				Complete(this, trackIndex, loopCount);
		}

		/// <summary>Poses the skeleton from every track (mixing from the previous entry while a mix lasts) and reports the events passed since the last Apply.</summary>
		public void Apply(Skeleton skeleton)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry current = tracks[i];
				if (current == null)
					continue;

				events.Clear();
				float time = current.time;
				bool loop = current.loop;
				if (!loop && time > current.endTime)
					time = current.endTime;

				TrackEntry previous = current.previous;
				if (previous == null)
				{
					if (current.mix >= 1)
						current.animation.Apply(skeleton, current.lastTime, time, loop, events);
					else
						current.animation.Mix(skeleton, current.lastTime, time, loop, events, current.mix);
				}
				else
				{
					float previousTime = previous.time;
					if (!previous.loop && previousTime > previous.endTime)
						previousTime = previous.endTime;
					previous.animation.Apply(skeleton, previous.lastTime, previousTime, previous.loop, null);
					previous.lastTime = previousTime;

					float alpha = current.mixDuration > 0 ? current.mixTime / current.mixDuration * current.mix : current.mix;
					if (alpha >= 1)
					{
						alpha = 1;
						current.previous = null;
					}
					current.animation.Mix(skeleton, current.lastTime, time, loop, events, alpha);
				}

				Event[] fired = events.ToArray();
				for (int e = 0; e < fired.Length; e++)
				{
					current.OnEvent(this, i, fired[e]);
					if (Event != null)
						Event(this, i, fired[e]);
					if (i >= tracks.Count || tracks[i] != current)
						break;
				}
				current.lastTime = current.time;
			}
		}

		/// <summary>Clears every track (reporting End for each current entry).</summary>
		public void ClearTracks()
		{
			for (int i = 0; i < tracks.Count; i++)
				ClearTrack(i);
			tracks.Clear();
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < 0 || trackIndex >= tracks.Count)
				return;
			TrackEntry current = tracks[trackIndex];
			if (current == null)
				return;
			tracks[trackIndex] = null;
			current.OnEnd(this, trackIndex);
			if (End != null)
				End(this, trackIndex);
		}

		private TrackEntry ExpandToIndex(int index)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index");
			while (tracks.Count <= index)
				tracks.Add(null);
			return tracks[index];
		}

		private void SetCurrent(int index, TrackEntry entry)
		{
			TrackEntry current = ExpandToIndex(index);
			if (current != null)
			{
				TrackEntry previous = current.previous;
				current.previous = null;
				tracks[index] = null;
				current.OnEnd(this, index);
				if (End != null)
					End(this, index);

				entry.mixDuration = data.GetMix(current.animation, entry.animation);
				if (entry.mixDuration > 0)
				{
					entry.mixTime = 0;
					// While a mix is in its first half, mix on from what it was mixing from.
					if (previous != null && current.mixDuration > 0 && current.mixTime / current.mixDuration < 0.5f)
						entry.previous = previous;
					else
						entry.previous = current;
				}
			}
			ExpandToIndex(index);
			tracks[index] = entry;
			entry.OnStart(this, index);
			if (Start != null)
				Start(this, index);
		}

		/// <summary>Plays the named animation on the track now (dropping what was queued); an unknown name throws.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Animation animation = data.skeletonData.FindAnimation(animationName);
			if (animation == null)
				throw new ArgumentException("Animation not found: " + animationName);
			return SetAnimation(trackIndex, animation, loop);
		}

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			if (animation == null)
				throw new ArgumentNullException("animation");
			TrackEntry current = ExpandToIndex(trackIndex);
			if (current != null)
				current.next = null;
			TrackEntry entry = NewEntry(animation, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		/// <summary>
		/// Queues the named animation after the track's last entry. A delay of 0 or less starts it when
		/// the last entry ends, less the mix time between them (plus the delay); an empty track plays it now.
		/// </summary>
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			Animation animation = data.skeletonData.FindAnimation(animationName);
			if (animation == null)
				throw new ArgumentException("Animation not found: " + animationName);
			return AddAnimation(trackIndex, animation, loop, delay);
		}

		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			if (animation == null)
				throw new ArgumentNullException("animation");
			TrackEntry entry = NewEntry(animation, loop);
			TrackEntry last = ExpandToIndex(trackIndex);
			if (last != null)
			{
				while (last.next != null)
					last = last.next;
				last.next = entry;
				if (delay <= 0)
					delay += last.endTime - data.GetMix(last.animation, animation);
				entry.delay = delay;
			}
			else
			{
				entry.delay = 0;
				SetCurrent(trackIndex, entry);
			}
			return entry;
		}

		private static TrackEntry NewEntry(Animation animation, bool loop)
		{
			TrackEntry entry = new TrackEntry();
			entry.animation = animation;
			entry.loop = loop;
			entry.endTime = animation.Duration;
			return entry;
		}

		/// <summary>The current entry of the track, or null.</summary>
		public TrackEntry GetCurrent(int trackIndex)
		{
			if (trackIndex < 0 || trackIndex >= tracks.Count)
				return null;
			return tracks[trackIndex];
		}

		public override string ToString()
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				if (tracks[i] != null)
					return tracks[i].ToString();
			}
			return "<none>";
		}
	}
}
