using System;
using System.Collections.Generic;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// Pools of plain game objects (AI commands and the like), one a type: PickUpFromPool takes a
	/// free one (or makes one) and ReturnToPool gives it back once nothing uses it.
	/// </summary>
	public static class NxGameObjectPools
	{
		static readonly Dictionary<Type, Stack<object>> s_Pools = new Dictionary<Type, Stack<object>>();

		public static T PickUpFromPool<T>() where T : class, new()
		{
			Stack<object> pool;
			T picked = null;
			if (s_Pools.TryGetValue(typeof(T), out pool) && pool.Count > 0)
				picked = (T)pool.Pop();
			if (picked == null)
				picked = new T();
			NxAICommand command = picked as NxAICommand;
			if (command != null)
				command.bFromPool = true;
			return picked;
		}

		public static void ReturnToPool(object obj)
		{
			if (obj == null)
				return;
			NxAICommand command = obj as NxAICommand;
			if (command != null)
			{
				if (!command.bFromPool || command.bPushed)
					return;
				command.ResetCommand();
			}
			Stack<object> pool;
			if (!s_Pools.TryGetValue(obj.GetType(), out pool))
			{
				pool = new Stack<object>();
				s_Pools[obj.GetType()] = pool;
			}
			if (!pool.Contains(obj))
				pool.Push(obj);
		}

		public static int CountInPool(Type type)
		{
			Stack<object> pool;
			return s_Pools.TryGetValue(type, out pool) ? pool.Count : 0;
		}

		public static void Clear()
		{
			s_Pools.Clear();
		}
	}
}
