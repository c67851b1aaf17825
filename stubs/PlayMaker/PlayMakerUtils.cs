// Stand-in for PlayMaker's PlayMakerUtils: sends an event, with its data, to the FSMs of a GameObject.
using HutongGames.PlayMaker;
using UnityEngine;

public static class PlayMakerUtils
{
	public static void SendEventToGameObject(PlayMakerFSM fromFsm, GameObject target, string fsmEvent)
	{
		SendEventToGameObject(fromFsm, target, fsmEvent, null);
	}

	/// <summary>
	/// Every enabled FSM on target gets the event, with eventData as Fsm.EventData (empty when null). fromFsm is the
	/// sender; it need not be on target.
	/// </summary>
	public static void SendEventToGameObject(PlayMakerFSM fromFsm, GameObject target, string fsmEvent, FsmEventData eventData)
	{
		if (target == null) return;
		Fsm.EventData = eventData ?? new FsmEventData();
		PlayMakerFSM[] fsms = target.GetComponents<PlayMakerFSM>();
		for (int i = 0; i < fsms.Length; ++i)
		{
			if (fsms[i].enabled) fsms[i].Fsm.Event(fsmEvent);
		}
	}
}
