// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmString: a string variable of an FSM or an action field.
namespace HutongGames.PlayMaker
{
	public class FsmString : NamedVariable
	{
		public string Value;

		public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
	}
}
