// Stand-in for Unity's UnityEngine.GameObject: a named, tagged, layered object with a Transform and
// components; activation runs the behaviours' Awake/OnEnable/OnDisable as Unity does; Find over the
// live objects; SendMessage by reflection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_dontDestroyOnLoad;
		internal bool m_isAsset;
		readonly Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool active)
		{
			this.name = name;
			m_activeSelf = active;
			m_isAsset = PlayerLoop.BuildingAsset;
			m_transform = new Transform();
			m_transform.gameObjectInternal = this;
			m_components.Add(m_transform);
			if (!m_isAsset) PlayerLoop.Register(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
		/// error for any other value.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
		/// defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.parent)
					if (!t.gameObject.m_activeSelf) return false;
				return !m_isAsset;
			}
		}
		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (was != activeInHierarchy) PlayerLoop.ActivationChanged(this, !was);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		// --- components ---
		public Component AddComponent(Type componentType)
		{
			Component c = AttachComponent(componentType);
			PlayerLoop.Awaken(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal Component AttachComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return m_transform;
			foreach (object required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in ((RequireComponent)required).Types)
					if (need != null && GetComponent(need) == null) AddComponent(need);
			// There is no DisallowMultipleComponent check, so a second component of such a type is
			// still added, unlike Unity, which refuses to add it.
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObjectInternal = this;
			m_components.Add(c);
			PlayerLoop.Track(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type)
		{
			var list = new List<Component>();
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed) list.Add(c);
			return list.ToArray();
		}
		public T[] GetComponents<T>() { return Collect<T>(this, false, false).ToArray(); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (includeInactive || activeInHierarchy)
			{
				Component own = GetComponent(type);
				if (own != null) return own;
			}
			foreach (Transform child in m_transform.m_children)
			{
				Component found = child.gameObject.GetComponentInChildren(type, includeInactive);
				if (found != null) return found;
			}
			return null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public T[] GetComponentsInChildren<T>() { return Collect<T>(this, true, false).ToArray(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(this, true, includeInactive).ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			foreach (object c in Collect<object>(this, true, includeInactive))
				if (type.IsInstanceOfType(c)) list.Add((Component)c);
			return list.ToArray();
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		static List<T> Collect<T>(GameObject go, bool children, bool includeInactive)
		{
			var list = new List<T>();
			CollectInto(go, children, includeInactive, list);
			return list;
		}
		static void CollectInto<T>(GameObject go, bool children, bool includeInactive, List<T> list)
		{
			if (!children || includeInactive || go.activeInHierarchy)
				foreach (Component c in go.m_components)
					if (c is T t && !c.m_destroyed) list.Add(t);
			if (children)
				foreach (Transform child in go.m_transform.m_children)
					CollectInto(child.gameObject, true, includeInactive, list);
		}

		// --- finding ---
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject go in PlayerLoop.LiveObjects())
			{
				if (!go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = path.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == path[i];
				}
				if (match && (!name.StartsWith("/") || t.parent == null)) return go;
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
		/// <summary>
		/// A tag that is not defined gives an empty array here, and null from
		/// FindGameObjectWithTag, unlike Unity, which throws for an undefined tag.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (GameObject go in PlayerLoop.LiveObjects())
				if (go.activeInHierarchy && go.tag == tag) list.Add(go);
			return list.ToArray();
		}

		// --- messages ---
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && !c.m_destroyed)
					received |= PlayerLoop.Message(mb, methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			WillDestroy();
			foreach (Transform child in m_transform.m_children.ToArray())
				child.gameObject.DestroyNow();
			bool wasActive = activeInHierarchy;
			foreach (Component c in m_components.ToArray())
				PlayerLoop.DestroyComponent(c, wasActive);
			m_transform.SetParentRaw(null);
			m_destroyed = true;
			PlayerLoop.Unregister(this);
		}

		// As Unity does it: the scripts of the whole hierarchy are told (OnDisable, OnDestroy), the
		// object's before its children's, while every object and component is still there; then it goes.
		void WillDestroy()
		{
			bool wasActive = activeInHierarchy;
			foreach (Component c in m_components.ToArray())
				PlayerLoop.WillDestroy(c, wasActive);
			foreach (Transform child in m_transform.m_children.ToArray())
				child.gameObject.WillDestroy();
		}
	}
}
