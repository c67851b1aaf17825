// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmInt: an int variable of an FSM or an action field.
namespace HutongGames.PlayMaker
{
	public class FsmInt : NamedVariable
	{
		public int Value;

		public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
	}
}
