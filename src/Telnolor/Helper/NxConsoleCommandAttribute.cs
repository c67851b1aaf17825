using System;

namespace Telnolor.Helper
{
	/// <summary>
	/// Marks a method that can be run from the console: NxConsole finds it by reflection on the
	/// objects it is given and calls it by name (case-insensitive) with the typed arguments, e.g.
	/// "ToggleBlobShadow false" or "InputGroup Main". Written [NxConsoleCommand].
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class NxConsoleCommandAttribute : Attribute
	{
	}
}
