// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmFloat: a float variable of an FSM or an action field.
namespace HutongGames.PlayMaker
{
	public class FsmFloat : NamedVariable
	{
		public float Value;

		public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
	}
}
