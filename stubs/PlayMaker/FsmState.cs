// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmState: a named state of an FSM, holding its actions in order and its
// transitions (event name -> state name). Entering runs the actions' OnEnter, each frame their OnUpdate until they finish,
// and when all have finished the state sends FINISHED.
using System;
using System.Reflection;

namespace HutongGames.PlayMaker
{
	public class FsmState
	{
		public readonly string Name;

		FsmStateAction[] m_Actions = new FsmStateAction[0];
		FsmTransition[] m_Transitions = new FsmTransition[0];

		internal Fsm m_Fsm;
		// Counts the entries, so that code still running for an earlier entry notices that the state was left (and maybe re-entered).
		int m_EnterCount;
		bool m_FinishedSent;

		public FsmState(string name)
		{
			Name = name;
		}

		public FsmStateAction[] Actions { get { return m_Actions; } }
		public FsmTransition[] Transitions { get { return m_Transitions; } }

		/// <summary>
		/// Adds a new action of that type at the end of the state: it is made, its Reset sets the defaults, and the Fsm
		/// variable fields that Reset left null get a value of their own (as the editor gives them). Set its fields afterwards.
		/// </summary>
		public FsmStateAction AddAction(Type actionType)
		{
			var action = (FsmStateAction)Activator.CreateInstance(actionType);
			Link(action);
			action.Reset();
			foreach (FieldInfo field in actionType.GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				Type type = field.FieldType;
				bool variable = typeof(NamedVariable).IsAssignableFrom(type) || type == typeof(FsmVar) || type == typeof(FsmOwnerDefault);
				if (variable && !type.IsAbstract && field.GetValue(action) == null)
				{
					field.SetValue(action, Activator.CreateInstance(type));
				}
			}
			AddCopy(action);
			return action;
		}

		/// <summary>Adds a transition: while this state is active, the event eventName goes to the state toState.</summary>
		public void AddTransition(string eventName, string toState)
		{
			Array.Resize(ref m_Transitions, m_Transitions.Length + 1);
			m_Transitions[m_Transitions.Length - 1] = new FsmTransition(eventName, toState);
		}

		// Appends an action as it is (a new one, or the copy of another FSM's action).
		internal void AddCopy(FsmStateAction action)
		{
			Link(action);
			Array.Resize(ref m_Actions, m_Actions.Length + 1);
			m_Actions[m_Actions.Length - 1] = action;
		}

		internal void Link(FsmStateAction action)
		{
			action.Fsm = m_Fsm;
			action.m_State = this;
		}

		internal FsmTransition FindTransition(string eventName)
		{
			for (int i = 0; i < m_Transitions.Length; ++i)
			{
				if (m_Transitions[i].EventName == eventName) return m_Transitions[i];
			}
			return null;
		}

		bool Left(int entry)
		{
			return m_Fsm.ActiveState != this || m_EnterCount != entry;
		}

		internal void Enter()
		{
			int entry = ++m_EnterCount;
			m_FinishedSent = false;
			for (int i = 0; i < m_Actions.Length; ++i) m_Actions[i].m_Finished = false;
			for (int i = 0; i < m_Actions.Length; ++i)
			{
				m_Actions[i].OnEnter();
				// An event of an action has moved the FSM on: the rest of this state does not start.
				if (Left(entry)) return;
			}
			CheckFinished();
		}

		internal void Update()
		{
			int entry = m_EnterCount;
			for (int i = 0; i < m_Actions.Length; ++i)
			{
				if (m_Actions[i].m_Finished) continue;
				m_Actions[i].OnUpdate();
				if (Left(entry)) return;
			}
			CheckFinished();
		}

		internal void Exit()
		{
			for (int i = 0; i < m_Actions.Length; ++i) m_Actions[i].OnExit();
		}

		// Sends FINISHED once an entry, when every action has finished (a state without actions finishes at once).
		void CheckFinished()
		{
			if (m_FinishedSent) return;
			for (int i = 0; i < m_Actions.Length; ++i)
			{
				if (!m_Actions[i].m_Finished) return;
			}
			m_FinishedSent = true;
			m_Fsm.Event(FsmEvent.Finished);
		}
	}
}
