using System;

namespace Telnolor.Helper
{
	/// <summary>
	/// Marks a field whose value comes from the settings files. NxConfigureFileManager.SetConfigure
	/// looks the field's name up as a key in the section named after the class's full name
	/// ("[Telnolor.HiddenHeart.HHTeamGame]") and sets the field from it; a field without an entry
	/// keeps its initializer. Written [NxConfig] or [NxConfigAttribute].
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class NxConfigAttribute : Attribute
	{
	}
}
