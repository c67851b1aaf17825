// Stand-in for PlayMaker's HutongGames.PlayMaker.HasFloatSliderAttribute: the editor's slider range of a float field.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HasFloatSliderAttribute : Attribute
	{
		public readonly float minValue;
		public readonly float maxValue;
		public HasFloatSliderAttribute(float minValue, float maxValue) { this.minValue = minValue; this.maxValue = maxValue; }
	}
}
