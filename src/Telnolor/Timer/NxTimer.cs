using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Telnolor.Core;

namespace Telnolor.Timer
{
	/// <summary>
	/// Calls functions after a delay, once or again and again, for objects that have no Update of
	/// their own (e.g. KActor). A timer is known by its function (the same method on the same
	/// object), or, for the named timers of the engine's classes (SetTimer(1f, true, "OnTimer",
	/// this)), by the object and the method's name: setting it again restarts it with the new
	/// rate, and a rate of 0 or less clears it.
	/// Timers count game time (Time.deltaTime) and each fires at most once a frame; a looping timer
	/// keeps the time it overshot. A timer whose Unity object has been destroyed is dropped.
	/// Functions may set and clear timers while they run.
	/// </summary>
	public class NxTimer : NxSingleton<NxTimer>
	{
		sealed class TimerEntry
		{
			public Delegate Function;
			public object Target;
			public string Name;
			public Action Invoke;
			public float Rate;
			public float Remaining;
			public bool bLoop;
			public bool bCleared;

			public bool IsFunction(Delegate function)
			{
				return !bCleared && Function != null && Function.Equals(function);
			}

			public bool IsNamed(string name, object target)
			{
				return !bCleared && Function == null && ReferenceEquals(Target, target) && string.Equals(Name, name, StringComparison.Ordinal);
			}
		}

		readonly List<TimerEntry> _Timers = new List<TimerEntry>();
		readonly List<TimerEntry> _Firing = new List<TimerEntry>();

		/// <summary>
		/// Calls inTimerFunc after inRate seconds, and then every inRate seconds when inbLoop.
		/// </summary>
		public void SetTimer(float inRate, bool inbLoop, Action inTimerFunc)
		{
			if (inTimerFunc == null)
				return;
			AddTimer(inRate, inbLoop, inTimerFunc, inTimerFunc);
		}

		/// <summary>
		/// Calls inTimerFunc(inParam) after inRate seconds, and then every inRate seconds when
		/// inbLoop. The timer is known by inTimerFunc alone, whatever the parameter.
		/// </summary>
		public void SetTimer<T>(float inRate, bool inbLoop, Action<T> inTimerFunc, T inParam)
		{
			if (inTimerFunc == null)
				return;
			AddTimer(inRate, inbLoop, inTimerFunc, () => inTimerFunc(inParam));
		}

		/// <summary>
		/// Calls inTarget's method named inFuncName (no parameters, public or not, inherited ones
		/// included) after inRate seconds, and then every inRate seconds when inbLoop. A name that
		/// the object has no such method for is logged and not set.
		/// </summary>
		public void SetTimer(float inRate, bool inbLoop, string inFuncName, object inTarget)
		{
			if (inTarget == null || string.IsNullOrEmpty(inFuncName))
				return;

			RemoveTimer(inFuncName, inTarget);
			if (inRate <= 0f)
				return;

			MethodInfo method = FindMethod(inTarget.GetType(), inFuncName);
			if (method == null)
			{
				Debug.LogWarning(string.Format("NxTimer: {0} has no method {1}() to call.", inTarget.GetType().FullName, inFuncName));
				return;
			}

			_Timers.Add(new TimerEntry()
			{
				Target = inTarget,
				Name = inFuncName,
				Invoke = () => method.Invoke(method.IsStatic ? null : inTarget, null),
				Rate = inRate,
				Remaining = inRate,
				bLoop = inbLoop,
			});
		}

		public void ClearTimer(string inFuncName, object inTarget)
		{
			RemoveTimer(inFuncName, inTarget);
		}

		public void ClearTimer(Action inTimerFunc)
		{
			RemoveTimer(inTimerFunc);
		}

		public void ClearTimer<T>(Action<T> inTimerFunc)
		{
			RemoveTimer(inTimerFunc);
		}

		void AddTimer(float inRate, bool inbLoop, Delegate function, Action invoke)
		{
			RemoveTimer(function);
			if (inRate <= 0f)
				return;

			_Timers.Add(new TimerEntry()
			{
				Function = function,
				Invoke = invoke,
				Rate = inRate,
				Remaining = inRate,
				bLoop = inbLoop,
			});
		}

		void RemoveTimer(Delegate function)
		{
			if (function == null)
				return;
			for (int i = _Timers.Count - 1; i >= 0; --i)
			{
				if (_Timers[i].IsFunction(function))
				{
					_Timers[i].bCleared = true;
					_Timers.RemoveAt(i);
				}
			}
		}

		void RemoveTimer(string name, object target)
		{
			for (int i = _Timers.Count - 1; i >= 0; --i)
			{
				if (_Timers[i].IsNamed(name, target))
				{
					_Timers[i].bCleared = true;
					_Timers.RemoveAt(i);
				}
			}
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				MethodInfo method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null)
					return method;
			}
			return null;
		}

		void Update()
		{
			Tick(Time.deltaTime);
		}

		// Advances every timer by deltaTime and calls the ones that are due, in the order they
		// were set.
		void Tick(float deltaTime)
		{
			if (_Timers.Count == 0)
				return;

			_Firing.Clear();
			for (int i = _Timers.Count - 1; i >= 0; --i)
			{
				TimerEntry entry = _Timers[i];
				if (IsTargetGone(entry.Function != null ? entry.Function.Target : entry.Target))
				{
					entry.bCleared = true;
					_Timers.RemoveAt(i);
					continue;
				}

				entry.Remaining -= deltaTime;
				if (entry.Remaining <= 0f)
				{
					_Firing.Insert(0, entry);
					if (entry.bLoop)
					{
						entry.Remaining += entry.Rate;
						if (entry.Remaining <= 0f)
							entry.Remaining = entry.Rate;
					}
				}
			}

			// A copy, because a function may set or clear timers (and so change the lists).
			TimerEntry[] firing = _Firing.ToArray();
			_Firing.Clear();
			for (int i = 0; i < firing.Length; ++i)
			{
				TimerEntry entry = firing[i];
				// A timer cleared (or set anew) by an earlier function this frame does not fire.
				if (entry.bCleared)
					continue;
				if (!entry.bLoop)
				{
					entry.bCleared = true;
					_Timers.Remove(entry);
				}
				try
				{
					entry.Invoke();
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		// A destroyed Unity object compares equal to null although the reference is not null.
		static bool IsTargetGone(object target)
		{
			UnityEngine.Object unityObject = target as UnityEngine.Object;
			return !ReferenceEquals(unityObject, null) && unityObject == null;
		}
	}
}
