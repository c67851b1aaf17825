using System.Collections.Generic;
using Telnolor.Helper;

namespace Telnolor
{
	/// <summary>
	/// The extension form of <see cref="GenericExtensionHelper.AddUnique{T}(List{T}, T)"/>. It is
	/// declared in the Telnolor namespace itself, so code in any Telnolor namespace finds it whatever
	/// it imports.
	/// </summary>
	public static class NxCollectionExtensions
	{
		/// <summary>Adds the item unless the list already holds an equal one; true when added.</summary>
		public static bool AddUnique<T>(this List<T> list, T item)
		{
			return GenericExtensionHelper.AddUnique(list, item);
		}

		/// <summary>Adds the entry unless the key is already there (the stored value stays); true when added.</summary>
		public static bool AddUnique<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			return GenericExtensionHelper.AddUnique(dictionary, key, value);
		}
	}
}
