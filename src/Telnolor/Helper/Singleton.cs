namespace Telnolor.Helper
{
	/// <summary>One plain object of type T for the whole game, made on its first use.</summary>
	public class Singleton<T> where T : class, new()
	{
		static T s_instance;

		public static T instance
		{
			get
			{
				if (s_instance == null) s_instance = new T();
				return s_instance;
			}
		}
	}
}
