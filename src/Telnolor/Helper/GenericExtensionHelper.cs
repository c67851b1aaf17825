using System;
using System.Collections.Generic;

namespace Telnolor.Helper
{
	/// <summary>
	/// Helpers on collections and enum names. AddUnique is called as
	/// GenericExtensionHelper.AddUnique(list, item); its extension form (list.AddUnique(item)) is
	/// <see cref="Telnolor.NxCollectionExtensions"/>, which every file under the Telnolor namespaces
	/// sees without a using.
	/// </summary>
	public static class GenericExtensionHelper
	{
		/// <summary>
		/// Adds the item unless the list already holds an equal one. Returns true when it was added.
		/// </summary>
		public static bool AddUnique<T>(List<T> list, T item)
		{
			if (list == null || list.Contains(item))
			{
				return false;
			}
			list.Add(item);
			return true;
		}

		/// <summary>
		/// Adds the entry unless the key is already there, in which case the stored value stays.
		/// A null key is not added. Returns true when it was added.
		/// </summary>
		public static bool AddUnique<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (dictionary == null || key == null || dictionary.ContainsKey(key))
			{
				return false;
			}
			dictionary.Add(key, value);
			return true;
		}

		/// <summary>
		/// Adds each item that the list does not hold yet, in order; repeats within the items are
		/// added once. A null source adds nothing.
		/// </summary>
		public static void AddRangeUnique<T>(this List<T> list, IEnumerable<T> items)
		{
			if (list == null || items == null)
			{
				return;
			}
			foreach (T item in items)
			{
				AddUnique(list, item);
			}
		}

		/// <summary>The first element, or the type's default when there is none (or no sequence).</summary>
		public static T FirstOrDefaultExt<T>(this IEnumerable<T> source)
		{
			if (source == null)
			{
				return default(T);
			}

			IList<T> list = source as IList<T>;
			if (list != null)
			{
				return list.Count > 0 ? list[0] : default(T);
			}

			foreach (T item in source)
			{
				return item;
			}
			return default(T);
		}

		/// <summary>
		/// The first element that passes the test, or the type's default when none does. For a
		/// dictionary the default is a pair with a null key and value.
		/// </summary>
		public static T FirstOrDefaultExt<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			if (source == null || predicate == null)
			{
				return default(T);
			}

			foreach (T item in source)
			{
				if (predicate(item))
				{
					return item;
				}
			}
			return default(T);
		}

		/// <summary>
		/// The elements of one page, pages counted from 1: Paging(2, 5) gives the 6th to the 10th
		/// element. A page past the end gives an empty list; a page below 1 or a size below 1 too.
		/// </summary>
		public static List<T> Paging<T>(this IEnumerable<T> source, int page, int countPerPage)
		{
			List<T> result = new List<T>();
			if (source == null || page < 1 || countPerPage < 1)
			{
				return result;
			}

			long first = (long)(page - 1) * countPerPage;
			long last = first + countPerPage;
			long index = 0;
			foreach (T item in source)
			{
				if (index >= last)
				{
					break;
				}
				if (index >= first)
				{
					result.Add(item);
				}
				++index;
			}
			return result;
		}

		/// <summary>
		/// The enum member named by the text, ignoring case ("lobby" gives Lobby); a number gives the
		/// member of that value. Text that names no member gives the enum's default (its 0 value).
		/// </summary>
		public static T ToEnum<T>(this string value) where T : struct
		{
			T result;
			if (!string.IsNullOrEmpty(value) && Enum.TryParse<T>(value.Trim(), true, out result))
			{
				return result;
			}
			return default(T);
		}
	}
}
