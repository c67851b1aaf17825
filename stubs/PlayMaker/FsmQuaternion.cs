// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmQuaternion: a Quaternion variable of an FSM or an action field.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmQuaternion : NamedVariable
	{
		public Quaternion Value;

		public static implicit operator FsmQuaternion(Quaternion value) { return new FsmQuaternion { Value = value }; }
	}
}
