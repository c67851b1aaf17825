// Stand-in for Unity's UnityEngine.Component and Behaviour: a part of a GameObject; Behaviour adds
// the enabled switch that runs OnEnable/OnDisable.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectInternal;

		public GameObject gameObject { get { return gameObjectInternal; } }
		public Transform transform { get { return gameObjectInternal?.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public bool CompareTag(string tag) { return gameObject.tag == tag; }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return gameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			// Destroying the Transform here destroys its whole GameObject, unlike Unity, which
			// refuses to destroy a Transform and logs an error instead.
			if (this is Transform) { gameObject.DestroyNow(); return; }
			PlayerLoop.DestroyComponent(this, gameObject != null && gameObject.activeInHierarchy);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				PlayerLoop.EnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled { get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; } }
	}
}
