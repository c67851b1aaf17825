// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmBool: a bool variable of an FSM or an action field.
namespace HutongGames.PlayMaker
{
	public class FsmBool : NamedVariable
	{
		public bool Value;

		public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
	}
}
