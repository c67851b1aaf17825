// Stand-in for PlayMaker's HutongGames.PlayMaker.ActionCategoryAttribute: the action's menu group, by name or built-in category.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public readonly string category;
		public ActionCategoryAttribute(string category) { this.category = category; }
		public ActionCategoryAttribute(ActionCategory category) { this.category = category.ToString(); }
	}
}
