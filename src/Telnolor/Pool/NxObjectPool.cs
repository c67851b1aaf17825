using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.Pool
{
	/// <summary>
	/// Copies of one prefab, made ahead and handed out and taken back instead of being made and
	/// destroyed. A copy keeps the prefab's name; one that waits in the pool is inactive and hidden.
	/// </summary>
	public class NxObjectPool<T> where T : Component
	{
		readonly GameObject m_prefab;
		readonly bool m_bExpandable;
		readonly List<T> m_elements = new List<T>();
		readonly Stack<T> m_available = new Stack<T>();

		/// <summary>The copies are kept across level loads.</summary>
		public bool bDontDestroyOnLoad { get; private set; }

		/// <param name="prefab">the object to copy; it must hold a T</param>
		/// <param name="poolSize">how many copies are made now</param>
		/// <param name="bExpandable">when all are handed out, GetElement makes one more instead of giving null</param>
		/// <param name="bDontDestroyOnLoad">the copies are kept across level loads</param>
		public NxObjectPool(GameObject prefab, int poolSize, bool bExpandable = false, bool bDontDestroyOnLoad = false)
		{
			m_prefab = prefab;
			m_bExpandable = bExpandable;
			this.bDontDestroyOnLoad = bDontDestroyOnLoad;
			IncreasePool(poolSize);
		}

		/// <summary>The pool can still make copies: its prefab has not been unloaded.</summary>
		public bool IsValidPool() { return m_prefab != null; }

		/// <summary>How many copies the pool holds, handed out or not.</summary>
		public int GetPoolSize()
		{
			m_elements.RemoveAll(e => e == null);
			return m_elements.Count;
		}

		/// <summary>Makes that many more copies; nothing for zero or less.</summary>
		public void IncreasePool(int count)
		{
			for (int i = 0; i < count && IsValidPool(); i++)
			{
				T element = Create();
				if (element == null) break;
				m_available.Push(element);
			}
		}

		T Create()
		{
			var copy = UnityEngine.Object.Instantiate(m_prefab) as GameObject;
			T element = copy.GetComponent<T>();
			if (element == null)
			{
				UnityEngine.Object.Destroy(copy);
				return null;
			}
			copy.name = m_prefab.name;
			Park(element);
			if (bDontDestroyOnLoad) UnityEngine.Object.DontDestroyOnLoad(copy);
			m_elements.Add(element);
			return element;
		}

		static void Park(T element)
		{
			element.gameObject.SetActive(false);
			element.gameObject.hideFlags |= HideFlags.HideInHierarchy;
		}

		/// <summary>A waiting copy, now active; when none waits, a new one if the pool may grow, else null.</summary>
		public T GetElement()
		{
			T element = null;
			while (m_available.Count > 0 && element == null) element = m_available.Pop();
			if (element == null && m_bExpandable && IsValidPool()) element = Create();
			if (element == null) return null;
			element.gameObject.SetActive(true);
			return element;
		}

		/// <summary>Takes a copy back: it is turned off and hidden, and with bDetach taken off its parent.</summary>
		public void ReleaseElement(T element, bool bDetach = false)
		{
			if (element == null || !m_elements.Contains(element) || m_available.Contains(element)) return;
			if (bDetach) element.transform.parent = null;
			Park(element);
			m_available.Push(element);
		}

		/// <summary>Takes back every copy that is out, after calling onRelease on each.</summary>
		public void ReleaseAllElement(Action<T> onRelease)
		{
			foreach (T element in m_elements.ToArray())
			{
				if (element == null || m_available.Contains(element)) continue;
				if (onRelease != null) onRelease(element);
				ReleaseElement(element, true);
			}
		}

		/// <summary>From now on the copies are kept across level loads.</summary>
		public void SetDontDestroyOnLoad()
		{
			bDontDestroyOnLoad = true;
			foreach (T element in m_elements)
				if (element != null) UnityEngine.Object.DontDestroyOnLoad(element.gameObject);
		}

		/// <summary>Destroys every copy, out or waiting; the pool is empty after.</summary>
		public void CleanUp()
		{
			foreach (T element in m_elements)
				if (element != null) UnityEngine.Object.Destroy(element.gameObject);
			m_elements.Clear();
			m_available.Clear();
		}

		public void DestroyThis() { CleanUp(); }
	}
}
