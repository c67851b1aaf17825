// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmGameObject: a GameObject variable of an FSM or an action field.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmGameObject : NamedVariable
	{
		public GameObject Value;
	}
}
