// Stand-in for Unity's UnityEngine.Debug: the log goes to the console (errors to standard error).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>Every line logged, for whoever wants to read the log back (the start, a test).</summary>
		public static event Action<string, string> logged;

		static void Write(string kind, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			logged?.Invoke(kind, text);
			if (kind == "Log") Console.Out.WriteLine(text);
			else Console.Error.WriteLine(kind + ": " + text);
		}

		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogException(Exception exception) { Write("Exception", exception); }
	}
}
