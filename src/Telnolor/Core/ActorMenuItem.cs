using System;

namespace Telnolor.Core
{
	/// <summary>
	/// Puts an actor class in the editor's actor menu under Shortcut ("/Archetype/Projectile/Tracer").
	/// The game reads it through AttributeExtensions; it changes nothing at run time.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class ActorMenuItem : Attribute
	{
		/// <summary>The menu path of the actor class.</summary>
		public string Shortcut { get; set; }

		public ActorMenuItem()
		{
		}

		public ActorMenuItem(string shortcut)
		{
			Shortcut = shortcut;
		}
	}
}
