// Stand-in for PlayMaker's HutongGames.PlayMaker.UIHintAttribute: marks how the editor shows a field; it only marks the code.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute
	{
		public readonly UIHint hint;
		public UIHintAttribute(UIHint hint) { this.hint = hint; }
	}
}
