// Stands in for Spine.TrackEntry (spine-csharp): one animation playing (or queued) on a track of an AnimationState, with its times and its own events.
namespace Spine
{
	public class TrackEntry
	{
		internal TrackEntry next, previous;
		internal Animation animation;
		internal bool loop;
		internal float delay, time, lastTime = -1, endTime, timeScale = 1;
		internal float mixTime, mixDuration, mix = 1;
		internal bool completed;

		public event AnimationState.StartEndDelegate Start;
		public event AnimationState.StartEndDelegate End;
		public event AnimationState.EventDelegate Event;
		public event AnimationState.CompleteDelegate Complete;

		public Animation Animation { get { return animation; } }
		/// <summary>Seconds played, counting every loop (so Time / EndTime is the loop count).</summary>
		public float Time { get { return time; } }
		/// <summary>Time when the entry was last applied (-1 before the first time).</summary>
		public float LastTime { get { return lastTime; } }
		/// <summary>Length of one run (the animation's duration).</summary>
		public float EndTime { get { return endTime; } }
		/// <summary>How much of the pose this entry sets (1: all of it).</summary>
		public bool Loop { get { return loop; } }

		internal void OnStart(AnimationState state, int index)
		{
			if (Start != null)
				Start(state, index);
		}

		internal void OnEnd(AnimationState state, int index)
		{
			if (End != null)
				End(state, index);
		}

		internal void OnEvent(AnimationState state, int index, Event e)
		{
			if (Event != null)
				Event(state, index, e);
		}

		internal void OnComplete(AnimationState state, int index, int loopCount)
		{
			if (Complete != null)
				Complete(state, index, loopCount);
		}

		/// <summary>The animation's name (or "&lt;none&gt;"): the game looks notifies up by it.</summary>
		public override string ToString()
		{
			return animation == null ? "<none>" : animation.name;
		}
	}
}
