// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmEventData: the payload sent with an event (Fsm.EventData while it is handled).
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmEventData
	{
		public Object ObjectData;
		public GameObject GameObjectData;
		public int IntData;
		public string StringData;
	}
}
