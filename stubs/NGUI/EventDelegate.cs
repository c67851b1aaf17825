// Stand-in for NGUI's EventDelegate: a call to a named method of a MonoBehaviour (with bound parameters) or a callback; runs lists of them.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	/// <summary>One argument of the call: a fixed value, an object, or a field/property read from an object when the call runs.</summary>
	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;
		public Type expectedType = typeof(object);
		object m_value;

		public object value
		{
			get
			{
				if (m_value != null) return m_value;
				if (ReferenceEquals(obj, null)) return null;
				if (!obj) return null;
				if (string.IsNullOrEmpty(this.field)) return obj;
				for (Type t = obj.GetType(); t != null; t = t.BaseType)
				{
					const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
					PropertyInfo p = t.GetProperty(this.field, flags);
					if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(obj, null);
					FieldInfo f = t.GetField(this.field, flags);
					if (f != null) return f.GetValue(obj);
				}
				return null;
			}
			set { m_value = value; }
		}
	}

	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;
	public bool oneShot;

	// A raw delegate is not serialized (as in Unity): a copy made by Instantiate finds its method again by target and name.
	[NonSerialized] Callback mCallback;
	[NonSerialized] Action<object> mArgCallback;
	[NonSerialized] MethodInfo mMethod;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }
	public EventDelegate(Action<object> call)
	{
		mArgCallback = call;
		mTarget = call?.Target as MonoBehaviour;
		mMethodName = call?.Method.Name;
		mParameters = new[] { new Parameter() };
	}
	public EventDelegate(Action<object> call, object arg) : this(call) { mParameters[0].value = arg; }

	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null) Resolve();
			return mParameters ?? (mParameters = new Parameter[0]);
		}
	}

	internal bool isValid
	{
		get
		{
			if (mCallback != null || mArgCallback != null)
			{
				object owner = mCallback != null ? mCallback.Target : mArgCallback.Target;
				return !(owner is UnityEngine.Object o) || o;
			}
			return mTarget && !string.IsNullOrEmpty(mMethodName);
		}
	}

	void Set(Callback call)
	{
		mCallback = call;
		mArgCallback = null;
		mMethod = null;
		mTarget = call?.Target as MonoBehaviour;
		mMethodName = call?.Method.Name;
		mParameters = new Parameter[0];
	}

	void Set(MonoBehaviour target, string methodName)
	{
		mCallback = null;
		mArgCallback = null;
		mMethod = null;
		mTarget = target;
		mMethodName = methodName;
		mParameters = null;
		Resolve();
	}

	// Finds the named method on the target (public or not, the most derived first) and makes one Parameter per argument.
	void Resolve()
	{
		if (mMethod != null || !mTarget || string.IsNullOrEmpty(mMethodName)) return;
		for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == mMethodName && (mMethod == null || m.GetParameters().Length < mMethod.GetParameters().Length)) mMethod = m;
		if (mMethod == null) return;
		ParameterInfo[] info = mMethod.GetParameters();
		if (mParameters != null && mParameters.Length == info.Length) return;
		var made = new Parameter[info.Length];
		for (int i = 0; i < info.Length; i++)
		{
			made[i] = mParameters != null && i < mParameters.Length ? mParameters[i] : new Parameter();
			if (made[i].expectedType == typeof(object) || made[i].expectedType == null) made[i].expectedType = info[i].ParameterType;
		}
		mParameters = made;
	}

	/// <summary>Runs the call. False when there is nothing to call (no method, or its target is gone).</summary>
	public bool Execute()
	{
		if (!isValid) return false;
		if (mCallback != null) { mCallback(); return true; }
		if (mArgCallback != null) { mArgCallback(parameters.Length > 0 ? parameters[0].value : null); return true; }
		Resolve();
		if (mMethod == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		ParameterInfo[] info = mMethod.GetParameters();
		object[] args = new object[info.Length];
		for (int i = 0; i < info.Length; i++)
			args[i] = Convert(i < mParameters.Length ? mParameters[i].value : null, info[i].ParameterType);
		try
		{
			mMethod.Invoke(mTarget, args);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
		}
		return true;
	}

	static object Convert(object value, Type to)
	{
		if (value == null) return to.IsValueType ? Activator.CreateInstance(to) : null;
		if (to.IsInstanceOfType(value)) return value;
		if (to == typeof(string)) return value.ToString();
		if (value is GameObject go && typeof(Component).IsAssignableFrom(to)) return go.GetComponent(to);
		if (value is Component c)
		{
			if (to == typeof(GameObject)) return c.gameObject;
			if (typeof(Component).IsAssignableFrom(to)) return c.GetComponent(to);
		}
		if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(to))
		{
			try { return System.Convert.ChangeType(value, to.IsEnum ? Enum.GetUnderlyingType(to) : to); } catch (Exception) { }
		}
		return to.IsValueType ? Activator.CreateInstance(to) : null;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return false;
		if (obj is Callback cb) return mCallback != null ? mCallback.Equals(cb) : mTarget == (cb.Target as MonoBehaviour) && mMethodName == cb.Method.Name;
		if (obj is EventDelegate other)
		{
			if (ReferenceEquals(other, this)) return true;
			if (mArgCallback != null || other.mArgCallback != null) return false;
			return mTarget == other.mTarget && mMethodName == other.mMethodName;
		}
		return false;
	}
	public override int GetHashCode() { return mMethodName != null ? mMethodName.GetHashCode() : 0; }
	public override string ToString() { return (mTarget ? mTarget.GetType().Name + "/" : "") + mMethodName; }

	// --- lists ---

	/// <summary>Runs every delegate of the list in order; a one-shot delegate is removed once run. What a call throws is logged, as Unity logs it.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count;)
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				try { del.Execute(); }
				catch (Exception e) { Debug.LogException(e); }
				if (i >= list.Count) break;
				if (!ReferenceEquals(list[i], del)) continue;
				if (del.oneShot) { list.RemoveAt(i); continue; }
			}
			i++;
		}
	}

	/// <summary>Makes the list hold only this callback.</summary>
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		var del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	/// <summary>Appends the callback unless the list already holds it.</summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate existing in list)
			if (existing != null && existing.Equals(callback)) return existing;
		var del = new EventDelegate(callback) { oneShot = oneShot };
		list.Add(del);
		return del;
	}
	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate existing in list)
			if (existing != null && existing.Equals(ev)) return;
		ev.oneShot = oneShot;
		list.Add(ev);
	}
}
