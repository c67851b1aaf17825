using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// Finding objects and components in a hierarchy. Inactive objects are searched too, and a
	/// null start gives null (or an empty array). Name searches look at the descendants of the
	/// start, not at the start itself; component searches begin with the start object.
	/// </summary>
	public static class NxGameObjectExtensions
	{
		/// <summary>
		/// The nearest descendant of the name, searched level by level: a child wins over a
		/// grandchild, and among one level the earlier sibling wins.
		/// </summary>
		public static Transform FindObjectByNameBFS(this Transform root, string name)
		{
			if (root == null || name == null)
			{
				return null;
			}

			Queue<Transform> pending = new Queue<Transform>();
			EnqueueChildren(pending, root);
			while (pending.Count > 0)
			{
				Transform current = pending.Dequeue();
				if (current.name == name)
				{
					return current;
				}
				EnqueueChildren(pending, current);
			}
			return null;
		}

		/// <summary>
		/// The first descendant of the name in depth-first order: each child is searched through
		/// before its next sibling.
		/// </summary>
		public static Transform FindObjectByName(this Transform root, string name)
		{
			if (root == null || name == null)
			{
				return null;
			}

			for (int i = 0, count = root.childCount; i < count; ++i)
			{
				Transform child = root.GetChild(i);
				if (child.name == name)
				{
					return child;
				}
				Transform found = FindObjectByName(child, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>The topmost ancestor of the transform (the transform itself when it has no parent).</summary>
		public static Transform GetRootTransform(this Transform transform)
		{
			if (transform == null)
			{
				return null;
			}

			Transform current = transform;
			while (current.parent != null)
			{
				current = current.parent;
			}
			return current;
		}

		/// <summary>The component of the type on the transform's object, or null.</summary>
		public static T NxGetComponent<T>(this Transform transform) where T : class
		{
			return transform != null ? NxGetComponent<T>(transform.gameObject) : null;
		}

		/// <summary>The component of the type on the object, or null.</summary>
		public static T NxGetComponent<T>(this GameObject gameObject) where T : class
		{
			if (gameObject == null)
			{
				return null;
			}
			Component component = gameObject.GetComponent(typeof(T));
			return component != null ? component as T : null;
		}

		/// <summary>
		/// The first component of the type on the object or its descendants, searched level by
		/// level (the object first, then its children, then their children).
		/// </summary>
		public static T NxGetComponentBFS<T>(this GameObject gameObject) where T : class
		{
			return gameObject != null ? NxGetComponentBFS<T>(gameObject.transform) : null;
		}

		/// <summary>Like the GameObject form, starting at the transform's object.</summary>
		public static T NxGetComponentBFS<T>(this Transform root) where T : class
		{
			if (root == null)
			{
				return null;
			}

			Queue<Transform> pending = new Queue<Transform>();
			pending.Enqueue(root);
			while (pending.Count > 0)
			{
				Transform current = pending.Dequeue();
				Component component = current.GetComponent(typeof(T));
				if (component != null)
				{
					return component as T;
				}
				EnqueueChildren(pending, current);
			}
			return null;
		}

		/// <summary>
		/// All components of the type on the object and its descendants, in level-by-level order.
		/// </summary>
		public static T[] NxGetComponentsBFS<T>(this GameObject gameObject) where T : class
		{
			return gameObject != null ? NxGetComponentsBFS<T>(gameObject.transform) : new T[0];
		}

		/// <summary>Like the GameObject form, starting at the transform's object.</summary>
		public static T[] NxGetComponentsBFS<T>(this Transform root) where T : class
		{
			List<T> found = new List<T>();
			if (root == null)
			{
				return found.ToArray();
			}

			Queue<Transform> pending = new Queue<Transform>();
			pending.Enqueue(root);
			while (pending.Count > 0)
			{
				Transform current = pending.Dequeue();
				Component[] components = current.gameObject.GetComponents(typeof(T));
				for (int i = 0; i < components.Length; ++i)
				{
					T component = components[i] as T;
					if (component != null)
					{
						found.Add(component);
					}
				}
				EnqueueChildren(pending, current);
			}
			return found.ToArray();
		}

		static void EnqueueChildren(Queue<Transform> pending, Transform parent)
		{
			for (int i = 0, count = parent.childCount; i < count; ++i)
			{
				pending.Enqueue(parent.GetChild(i));
			}
		}
	}
}
