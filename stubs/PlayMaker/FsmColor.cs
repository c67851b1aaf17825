// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmColor: a Color variable of an FSM or an action field.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmColor : NamedVariable
	{
		public Color Value;
	}
}
