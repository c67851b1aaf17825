// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmVector3: a Vector3 variable of an FSM or an action field.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmVector3 : NamedVariable
	{
		public Vector3 Value;

		public static implicit operator FsmVector3(Vector3 value) { return new FsmVector3 { Value = value }; }
	}
}
