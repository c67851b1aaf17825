namespace Telnolor.Helper
{
	/// <summary>
	/// One link of a forward-only list, handled like <see cref="NxLinkedList{T}"/>: null is the
	/// empty list, <c>list = list.Add(x)</c> and <c>list = list.Remove(x)</c> keep it, and it is
	/// walked through <see cref="Next"/>.
	/// </summary>
	public class NxSinglyLinkedList<T>
	{
		/// <summary>The element held by this link.</summary>
		public T Node;

		/// <summary>The following link, or null at the end.</summary>
		public NxSinglyLinkedList<T> Next;

		public NxSinglyLinkedList()
		{
		}

		public NxSinglyLinkedList(T node)
		{
			Node = node;
		}

		public NxSinglyLinkedList(T node, NxSinglyLinkedList<T> next)
		{
			Node = node;
			Next = next;
		}
	}
}
