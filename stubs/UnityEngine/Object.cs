// Stand-in for Unity's UnityEngine.Object: the base of every engine object. Names, instance ids,
// "destroyed compares equal to null", Instantiate (clones a whole hierarchy and its fields), Destroy
// at the end of the frame, DontDestroyOnLoad and FindObjectsOfType over the live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	public class Object
	{
		static int s_nextId = 1;
		readonly int m_id = s_nextId++;
		string m_name = "";
		internal bool m_destroyed;

		public string name
		{
			get { return this is Component c && !ReferenceEquals(c.gameObjectInternal, null) ? c.gameObjectInternal.m_nameInternal : m_name; }
			set { if (this is Component c && !ReferenceEquals(c.gameObjectInternal, null)) c.gameObjectInternal.m_nameInternal = value; else m_name = value ?? ""; }
		}
		internal string m_nameInternal { get { return m_name; } set { m_name = value ?? ""; } }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_id; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
		public override int GetHashCode() { return m_id; }

		static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
		public static bool operator ==(Object x, Object y)
		{
			bool xa = IsAlive(x), ya = IsAlive(y);
			if (!xa || !ya) return xa == ya;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object o) { return IsAlive(o); }

		// --- destruction ---
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			PlayerLoop.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// Here allowDestroyingAssets is ignored and any live object is destroyed at once; Unity
		/// refuses to destroy an asset unless this argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (!IsAlive(obj)) return;
			obj.DestroyNow();
		}
		internal virtual void DestroyNow() { m_destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
		}

		// --- finding ---
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in FindObjectsOfType(type)) return o;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in PlayerLoop.LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
				foreach (Component c in go.m_components)
					if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
			}
			return found.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			var typed = new T[all.Length];
			for (int i = 0; i < all.Length; i++) typed[i] = (T)all[i];
			return typed;
		}

		// --- instantiation ---
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null, null, false); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, position, rotation, null, false); }

		static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldSpace)
		{
			if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceRoot == null)
			{
				// a plain asset (ScriptableObject, material, ...): a copy of its fields
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<object, object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject cloneRoot;
			using (PlayerLoop.DeferAwake())
			{
				cloneRoot = CloneHierarchy(sourceRoot, null, map, pairs);
				foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
				cloneRoot.name = sourceRoot.name + "(Clone)";
				Transform t = cloneRoot.transform;
				if (parent != null) t.SetParent(parent, worldSpace);
				if (position.HasValue) t.position = position.Value;
				if (rotation.HasValue) t.rotation = rotation.Value;
			}
			return original is GameObject ? cloneRoot : (Object)map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(source.name, source.m_activeSelf);
			go.layer = source.layer;
			go.tag = source.tag;
			go.hideFlags = source.hideFlags;
			map[source] = go;
			Transform t = go.transform;
			map[source.transform] = t;
			if (parent != null) t.SetParent(parent, false);
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			foreach (Component c in source.m_components)
			{
				if (c is Transform) continue;
				Component copy = go.AttachComponent(c.GetType());
				if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
				PlayerLoop.Awaken(copy);
			}
			foreach (Transform child in source.transform.m_children.ToArray())
				CloneHierarchy(child.gameObject, t, map, pairs);
			return go;
		}

		// Copies the serialized fields (public or [SerializeField], not [NonSerialized]); references into the
		// cloned hierarchy point at the clones, serializable plain objects and collections are copied deep.
		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type type = from.GetType(); !IsCoreBase(type); type = type.BaseType)
			{
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
					bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true) || type.Namespace == "UnityEngine";
					if (!serialized) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			}
		}

		static bool IsCoreBase(Type type)
		{
			return type == null || type == typeof(object) || type == typeof(Object) || type == typeof(Component)
				|| type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(ScriptableObject);
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			if (value is Object uo) return map.TryGetValue(uo, out object mapped) ? mapped : uo;
			Type type = value.GetType();
			// A delegate is handed to the clone as the same delegate; Unity does not serialize
			// delegates, so its clone keeps the field's initial value.
			if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
			if (type.IsValueType) return value;
			if (map.TryGetValue(value, out object done)) return done;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				map[value] = copy;
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			// Here a [Serializable] class has all its instance fields copied, including private
			// ones without [SerializeField] and Dictionary fields. Shared references stay shared
			// and a null stays null. Unity's serializer copies only public or [SerializeField]
			// fields, skips dictionaries, gives each reference its own copy and fills a null with
			// a new instance.
			if (type.IsSerializable && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object copy = Activator.CreateInstance(type, true);
				map[value] = copy;
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsNotSerialized && !f.IsInitOnly) f.SetValue(copy, CopyValue(f.GetValue(value), map));
				return copy;
			}
			return value;
		}

		sealed class ReferenceEqualityComparer : IEqualityComparer<object>
		{
			public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
			public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
			public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
		}
	}
}
