// Stand-in for PlayMaker's HutongGames.PlayMaker.TooltipAttribute: the editor's help text of an action or of its field.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		public readonly string text;
		public TooltipAttribute(string text) { this.text = text; }
	}
}
