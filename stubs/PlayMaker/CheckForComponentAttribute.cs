// Stand-in for PlayMaker's HutongGames.PlayMaker.CheckForComponentAttribute: the component the editor expects on a target GameObject.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CheckForComponentAttribute : Attribute
	{
		public readonly Type type;
		public CheckForComponentAttribute(Type type) { this.type = type; }
	}
}
