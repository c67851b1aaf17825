// Stand-in for PlayMaker's HutongGames.PlayMaker.RequiredFieldAttribute: marks a field the editor asks to be filled; it only marks the code.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute { }
}
