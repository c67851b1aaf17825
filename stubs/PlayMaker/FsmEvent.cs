// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmEvent: an event by name. One instance a name, so action fields and
// transitions that name the same event match; FINISHED is the event a state sends when all its actions have finished.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	public sealed class FsmEvent
	{
		static readonly Dictionary<string, FsmEvent> s_Events = new Dictionary<string, FsmEvent>();

		public readonly string Name;

		FsmEvent(string name) { Name = name; }

		/// <summary>The event of that name (made on first use).</summary>
		public static FsmEvent GetFsmEvent(string name)
		{
			FsmEvent fsmEvent;
			if (!s_Events.TryGetValue(name, out fsmEvent))
			{
				fsmEvent = new FsmEvent(name);
				s_Events.Add(name, fsmEvent);
			}
			return fsmEvent;
		}

		/// <summary>Sent by a state when every one of its actions has called Finish.</summary>
		public static FsmEvent Finished { get { return GetFsmEvent("FINISHED"); } }

		public override string ToString() { return Name; }
	}
}
