// Stand-in for PlayMaker's HutongGames.PlayMaker.NamedVariable: the base of the Fsm* variables. An action field holds
// either its own value or, when the FSM builder hands it one of the FSM's named variables, that shared variable.
namespace HutongGames.PlayMaker
{
	public abstract class NamedVariable
	{
		/// <summary>The variable's name in its FSM (empty for a value of one action field).</summary>
		public string Name = string.Empty;

		/// <summary>The field refers to an FSM variable rather than holding a value of its own.</summary>
		public bool UseVariable;
	}
}
