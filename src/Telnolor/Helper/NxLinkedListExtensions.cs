using System.Collections.Generic;

namespace Telnolor.Helper
{
	/// <summary>
	/// The operations of <see cref="NxLinkedList{T}"/> and <see cref="NxSinglyLinkedList{T}"/>.
	/// Each takes the list's first link (null for an empty list, which is allowed everywhere) and
	/// returns the first link after the change, which the caller has to store back.
	/// <para>
	/// Add puts the new element in front, so a list walks from the newest element to the oldest.
	/// Elements are matched with their type's default equality (reference identity for objects).
	/// Remove and RemoveAt leave the removed link's Next as it was, so a loop that removes the
	/// element it stands on can still step on; RemoveNode and PopNode hand the link out detached,
	/// ready for AddNode into another list.
	/// </para>
	/// </summary>
	public static class NxLinkedListExtensions
	{
		#region NxLinkedList

		/// <summary>Puts the element in front; returns the new first link.</summary>
		public static NxLinkedList<T> Add<T>(this NxLinkedList<T> list, T item)
		{
			return new NxLinkedList<T>(item, list);
		}

		/// <summary>Adds the element in front unless the list already holds it.</summary>
		public static NxLinkedList<T> AddUnique<T>(this NxLinkedList<T> list, T item)
		{
			return Contains(list, item) ? list : new NxLinkedList<T>(item, list);
		}

		/// <summary>How many links the list has (0 for an empty list).</summary>
		public static int Count<T>(this NxLinkedList<T> list)
		{
			int count = 0;
			for (NxLinkedList<T> it = list; it != null; it = it.Next) count++;
			return count;
		}

		/// <summary>True when a link of the list holds the element (false for an empty list).</summary>
		public static bool Contains<T>(this NxLinkedList<T> list, T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (NxLinkedList<T> it = list; it != null; it = it.Next)
			{
				if (comparer.Equals(it.Node, item))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Removes the first link that holds the element; the list is unchanged without one.</summary>
		public static NxLinkedList<T> Remove<T>(this NxLinkedList<T> list, T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			NxLinkedList<T> previous = null;
			for (NxLinkedList<T> it = list; it != null; previous = it, it = it.Next)
			{
				if (comparer.Equals(it.Node, item))
				{
					if (previous == null)
					{
						return it.Next;
					}
					previous.Next = it.Next;
					return list;
				}
			}
			return list;
		}

		/// <summary>
		/// Removes the link at the position (0 is the first); a position outside the list changes
		/// nothing.
		/// </summary>
		public static NxLinkedList<T> RemoveAt<T>(this NxLinkedList<T> list, int index)
		{
			if (list == null || index < 0)
			{
				return list;
			}
			if (index == 0)
			{
				return list.Next;
			}

			NxLinkedList<T> previous = list;
			for (int i = 1; i < index && previous != null; ++i)
			{
				previous = previous.Next;
			}
			if (previous != null && previous.Next != null)
			{
				previous.Next = previous.Next.Next;
			}
			return list;
		}

		/// <summary>
		/// Takes the first element off the list: outItem gets it, or the type's default when the
		/// list is empty; returns the rest of the list.
		/// </summary>
		public static NxLinkedList<T> Pop<T>(this NxLinkedList<T> list, ref T outItem)
		{
			if (list == null)
			{
				outItem = default(T);
				return null;
			}
			outItem = list.Node;
			return list.Next;
		}

		/// <summary>Puts an existing link in front of the list; returns it as the new first link.</summary>
		public static NxLinkedList<T> AddNode<T>(this NxLinkedList<T> list, NxLinkedList<T> node)
		{
			if (node == null)
			{
				return list;
			}
			node.Next = list;
			return node;
		}

		/// <summary>
		/// Takes the first link off the list: outNode gets it (detached), or null when the list is
		/// empty; returns the rest of the list.
		/// </summary>
		public static NxLinkedList<T> PopNode<T>(this NxLinkedList<T> list, ref NxLinkedList<T> outNode)
		{
			outNode = list;
			if (list == null)
			{
				return null;
			}
			NxLinkedList<T> rest = list.Next;
			list.Next = null;
			return rest;
		}

		/// <summary>
		/// Takes the link that holds the element out of the list. outNode gets that link (detached)
		/// and is left untouched when the element is not in the list; returns the new first link.
		/// </summary>
		public static NxLinkedList<T> RemoveNode<T>(this NxLinkedList<T> list, T item, ref NxLinkedList<T> outNode)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			NxLinkedList<T> previous = null;
			for (NxLinkedList<T> it = list; it != null; previous = it, it = it.Next)
			{
				if (comparer.Equals(it.Node, item))
				{
					NxLinkedList<T> head = list;
					if (previous == null)
					{
						head = it.Next;
					}
					else
					{
						previous.Next = it.Next;
					}
					it.Next = null;
					outNode = it;
					return head;
				}
			}
			return list;
		}

		#endregion

		#region NxSinglyLinkedList

		/// <summary>Puts the element in front; returns the new first link.</summary>
		public static NxSinglyLinkedList<T> Add<T>(this NxSinglyLinkedList<T> list, T item)
		{
			return new NxSinglyLinkedList<T>(item, list);
		}

		/// <summary>Adds the element in front unless the list already holds it.</summary>
		public static NxSinglyLinkedList<T> AddUnique<T>(this NxSinglyLinkedList<T> list, T item)
		{
			return Contains(list, item) ? list : new NxSinglyLinkedList<T>(item, list);
		}

		/// <summary>True when a link of the list holds the element.</summary>
		static bool Contains<T>(NxSinglyLinkedList<T> list, T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (NxSinglyLinkedList<T> it = list; it != null; it = it.Next)
			{
				if (comparer.Equals(it.Node, item))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Removes the first link that holds the element; the list is unchanged without one.</summary>
		public static NxSinglyLinkedList<T> Remove<T>(this NxSinglyLinkedList<T> list, T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			NxSinglyLinkedList<T> previous = null;
			for (NxSinglyLinkedList<T> it = list; it != null; previous = it, it = it.Next)
			{
				if (comparer.Equals(it.Node, item))
				{
					if (previous == null)
					{
						return it.Next;
					}
					previous.Next = it.Next;
					return list;
				}
			}
			return list;
		}

		#endregion
	}
}
