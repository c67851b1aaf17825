// Stand-in for PlayMaker's HutongGames.PlayMaker.Fsm: a state machine of named states. It starts in its start state; an
// event takes the active state's transition for it (or a global one) at once: OnExit of the old state's actions, then
// OnEnter of the new one's. Holds the FSM's named variables, which action fields share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class Fsm
	{
		/// <summary>State changes allowed in one frame; more means the states loop without waiting, and the FSM stops switching.</summary>
		public const int MaxLoopCount = 1000;

		/// <summary>The data sent with the event being handled (PlayMakerUtils.SendEventToGameObject sets it).</summary>
		public static FsmEventData EventData = new FsmEventData();

		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		public string Name = "FSM";

		/// <summary>The state entered when the FSM starts (the first state when empty).</summary>
		public string StartState = string.Empty;

		FsmState[] m_States = new FsmState[0];
		readonly List<FsmTransition> m_GlobalTransitions = new List<FsmTransition>();
		readonly List<NamedVariable> m_Variables = new List<NamedVariable>();

		PlayMakerFSM m_Owner;
		FsmState m_ActiveState;
		int m_LoopCount;

		public FsmState[] States { get { return m_States; } }
		public FsmState ActiveState { get { return m_ActiveState; } }
		public PlayMakerFSM Owner { get { return m_Owner; } }
		public GameObject GameObject { get { return m_Owner != null ? m_Owner.gameObject : null; } }

		// ---- building from code ----

		public FsmState AddState(string name)
		{
			var state = new FsmState(name);
			state.m_Fsm = this;
			Array.Resize(ref m_States, m_States.Length + 1);
			m_States[m_States.Length - 1] = state;
			return state;
		}

		public FsmState GetState(string name)
		{
			for (int i = 0; i < m_States.Length; ++i)
			{
				if (m_States[i].Name == name) return m_States[i];
			}
			return null;
		}

		/// <summary>Adds a transition that any state takes on the event eventName (a state's own transition for it wins).</summary>
		public void AddGlobalTransition(string eventName, string toState)
		{
			m_GlobalTransitions.Add(new FsmTransition(eventName, toState));
		}

		/// <summary>Adds a named variable of the FSM; hand the same object to the action fields that share it.</summary>
		public T AddVariable<T>(string name) where T : NamedVariable, new()
		{
			var variable = new T();
			variable.Name = name;
			variable.UseVariable = true;
			m_Variables.Add(variable);
			return variable;
		}

		public NamedVariable GetVariable(string name)
		{
			for (int i = 0; i < m_Variables.Count; ++i)
			{
				if (m_Variables[i].Name == name) return m_Variables[i];
			}
			return null;
		}

		// ---- running ----

		/// <summary>Sends the event to this FSM: the active state's transition for it (else a global one) is taken now.</summary>
		public void Event(FsmEvent fsmEvent)
		{
			// A null event field (none chosen in the action) sends nothing.
			if (fsmEvent == null) return;
			Event(fsmEvent.Name);
		}

		public void Event(string eventName)
		{
			if (m_ActiveState == null || string.IsNullOrEmpty(eventName)) return;
			FsmTransition transition = m_ActiveState.FindTransition(eventName);
			if (transition == null)
			{
				for (int i = 0; i < m_GlobalTransitions.Count && transition == null; ++i)
				{
					if (m_GlobalTransitions[i].EventName == eventName) transition = m_GlobalTransitions[i];
				}
			}
			if (transition == null) return;

			FsmState to = GetState(transition.ToState);
			if (to == null)
			{
				Debug.LogError(Name + " : " + m_ActiveState.Name + " : transition " + eventName + " names the missing state " + transition.ToState);
				return;
			}
			SwitchState(to);
		}

		/// <summary>The GameObject an action targets: the FSM's own, or the one the field names.</summary>
		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			if (ownerDefault == null) return null;
			if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner) return GameObject;
			return ownerDefault.GameObject != null ? ownerDefault.GameObject.Value : null;
		}

		void SwitchState(FsmState to)
		{
			if (++m_LoopCount > MaxLoopCount)
			{
				Debug.LogError(Name + " : loop count exceeded " + MaxLoopCount + " state changes in a frame; stays in " + m_ActiveState.Name);
				return;
			}
			m_ActiveState.Exit();
			m_ActiveState = to;
			to.Enter();
		}

		internal void Init(PlayMakerFSM owner)
		{
			m_Owner = owner;
			for (int i = 0; i < m_States.Length; ++i)
			{
				m_States[i].m_Fsm = this;
				for (int j = 0; j < m_States[i].Actions.Length; ++j) m_States[i].Link(m_States[i].Actions[j]);
			}
		}

		/// <summary>Enters the start state (once).</summary>
		internal void Start()
		{
			if (m_ActiveState != null || m_States.Length == 0) return;
			m_LoopCount = 0;
			FsmState start = string.IsNullOrEmpty(StartState) ? m_States[0] : GetState(StartState);
			if (start == null)
			{
				Debug.LogError(Name + " : missing start state " + StartState);
				return;
			}
			m_ActiveState = start;
			start.Enter();
		}

		/// <summary>One frame: OnUpdate of the active state's unfinished actions.</summary>
		internal void Update()
		{
			m_LoopCount = 0;
			if (m_ActiveState != null) m_ActiveState.Update();
		}

		// ---- copying (Instantiate of a GameObject that holds an FSM) ----

		/// <summary>
		/// A new FSM with the same states, transitions, variables and actions (their fields copied, the variables they share
		/// still shared), for owner. It starts from the beginning. Engine objects in the fields stay the same, except the
		/// source FSM's own GameObject, which becomes owner's.
		/// </summary>
		internal Fsm CopyFor(PlayMakerFSM owner)
		{
			var map = new Dictionary<object, object>();
			if (m_Owner != null)
			{
				map[m_Owner] = owner;
				map[m_Owner.gameObject] = owner.gameObject;
			}

			var copy = new Fsm();
			copy.Name = Name;
			copy.StartState = StartState;
			copy.m_GlobalTransitions.AddRange(m_GlobalTransitions);
			for (int i = 0; i < m_Variables.Count; ++i) copy.m_Variables.Add((NamedVariable)CopyData(m_Variables[i], map));
			for (int i = 0; i < m_States.Length; ++i)
			{
				FsmState state = copy.AddState(m_States[i].Name);
				FsmTransition[] transitions = m_States[i].Transitions;
				for (int j = 0; j < transitions.Length; ++j) state.AddTransition(transitions[j].EventName, transitions[j].ToState);
				FsmStateAction[] actions = m_States[i].Actions;
				for (int j = 0; j < actions.Length; ++j) state.AddCopy(CopyAction(actions[j], map));
			}
			copy.Init(owner);
			return copy;
		}

		static FsmStateAction CopyAction(FsmStateAction action, Dictionary<object, object> map)
		{
			var copy = (FsmStateAction)s_MemberwiseClone.Invoke(action, null);
			copy.m_Finished = false;
			for (Type type = action.GetType(); type != typeof(FsmStateAction); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly) continue;
					field.SetValue(copy, CopyData(field.GetValue(action), map));
				}
			}
			return copy;
		}

		// Variables and other PlayMaker field data are copied (once each, so what was shared stays shared), lists get
		// their own; events, strings, numbers and engine objects are kept.
		static object CopyData(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			object done;
			if (map.TryGetValue(value, out done)) return done;
			if (value is NamedVariable || value is FsmVar || value is FsmOwnerDefault)
			{
				object copy = s_MemberwiseClone.Invoke(value, null);
				map[value] = copy;
				for (Type type = value.GetType(); type != typeof(object); type = type.BaseType)
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						field.SetValue(copy, CopyData(field.GetValue(value), map));
					}
				}
				return copy;
			}
			Type valueType = value.GetType();
			if (value is IList list && valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(valueType);
				map[value] = copy;
				foreach (object item in list) copy.Add(CopyData(item, map));
				return copy;
			}
			return value;
		}
	}
}
