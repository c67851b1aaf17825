// Stand-in for PlayMaker's HutongGames.PlayMaker.ObjectTypeAttribute: the object type the editor offers for an FsmObject field.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ObjectTypeAttribute : Attribute
	{
		public readonly Type objectType;
		public ObjectTypeAttribute(Type objectType) { this.objectType = objectType; }
	}
}
