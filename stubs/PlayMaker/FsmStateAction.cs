// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmStateAction: the base of an action in a state. Entering the state
// calls OnEnter, then OnUpdate runs each frame until the action calls Finish; leaving the state calls OnExit.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class FsmStateAction
	{
		/// <summary>The FSM that runs this action (set when the action is added to a state).</summary>
		public Fsm Fsm { get; internal set; }

		internal FsmState m_State;
		internal bool m_Finished;

		// The hooks below do nothing in the base: an action overrides the ones it needs.

		/// <summary>Sets the fields to their defaults; called once when the action is added to a state.</summary>
		public virtual void Reset() { }

		/// <summary>Called when the state is entered, in the order of the state's actions.</summary>
		public virtual void OnEnter() { }

		/// <summary>Called every frame while the state is active, until the action finishes.</summary>
		public virtual void OnUpdate() { }

		/// <summary>Called when the state is left, finished or not.</summary>
		public virtual void OnExit() { }

		/// <summary>The action is done: no more OnUpdate, and when every action of the state is done the state sends FINISHED.</summary>
		public void Finish()
		{
			m_Finished = true;
		}

		public void LogWarning(string text)
		{
			Debug.LogWarning(LogPrefix() + text);
		}

		public void LogError(string text)
		{
			Debug.LogError(LogPrefix() + text);
		}

		string LogPrefix()
		{
			string fsmName = Fsm != null ? Fsm.Name : string.Empty;
			string stateName = m_State != null ? m_State.Name : string.Empty;
			return fsmName + " : " + stateName + " : " + GetType().Name + " : ";
		}
	}
}
