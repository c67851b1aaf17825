namespace Telnolor.Helper
{
	/// <summary>
	/// One link of a list that is handled through its first link: a null reference is the empty
	/// list, and a list is walked with <c>for (var it = list; it != null; it = it.Next)</c>. The
	/// operations of <see cref="NxLinkedListExtensions"/> take the first link and give back the new
	/// first link, which the caller stores again (<c>list = list.Add(x)</c>).
	/// </summary>
	public class NxLinkedList<T>
	{
		/// <summary>The element held by this link.</summary>
		public T Node;

		/// <summary>The following link, or null at the end.</summary>
		public NxLinkedList<T> Next;

		/// <summary>Number of links from this one to the end of the list.</summary>
		public int Count { get { return NxLinkedListExtensions.Count(this); } }

		public NxLinkedList()
		{
		}

		public NxLinkedList(T node)
		{
			Node = node;
		}

		public NxLinkedList(T node, NxLinkedList<T> next)
		{
			Node = node;
			Next = next;
		}
	}
}
