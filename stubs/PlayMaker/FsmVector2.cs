// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmVector2: a Vector2 variable of an FSM or an action field.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmVector2 : NamedVariable
	{
		public Vector2 Value;

		public static implicit operator FsmVector2(Vector2 value) { return new FsmVector2 { Value = value }; }
	}
}
