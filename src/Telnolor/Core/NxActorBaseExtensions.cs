namespace Telnolor.Core
{
	/// <summary>
	/// Helpers for the engine's fixed arrays of actors (a squad's enemy slots...): an array keeps
	/// its length, so taking an actor out empties its slots.
	/// </summary>
	public static class NxActorBaseExtensions
	{
		/// <summary>Empties every slot of array that holds item; true when there was one.</summary>
		public static bool Remove<T>(T[] array, T item) where T : class
		{
			if (array == null || item == null)
				return false;
			bool bRemoved = false;
			for (int i = 0; i < array.Length; ++i)
			{
				if (ReferenceEquals(array[i], item))
				{
					array[i] = null;
					bRemoved = true;
				}
			}
			return bRemoved;
		}
	}
}
