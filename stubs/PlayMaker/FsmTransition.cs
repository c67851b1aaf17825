// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmTransition: on the named event, go to the named state.
namespace HutongGames.PlayMaker
{
	public class FsmTransition
	{
		public readonly string EventName;
		public readonly string ToState;

		public FsmTransition(string eventName, string toState)
		{
			EventName = eventName;
			ToState = toState;
		}
	}
}
