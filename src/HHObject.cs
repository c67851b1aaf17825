using Telnolor.Core;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The game's null checks for any object: a Unity object that has been destroyed counts as
	/// null (as Unity's own == does), and an actor that is being deleted is not valid any more.
	/// The AI commands guard every use of their controller, pawn and skill with them.
	/// </summary>
	public static class HHObject
	{
		/// <summary>True when obj is null, or a Unity object that has been destroyed.</summary>
		public static bool ObjIsNull(object obj)
		{
			if (ReferenceEquals(obj, null))
				return true;

			UnityEngine.Object unityObject = obj as UnityEngine.Object;
			if (!ReferenceEquals(unityObject, null))
				return unityObject == null;

			return false;
		}

		/// <summary>True when obj is there (ObjIsNull is false) and, for an actor, it is not being deleted.</summary>
		public static bool IsValid(object obj)
		{
			if (ObjIsNull(obj))
				return false;

			IActor actor = obj as IActor;
			if (null != actor && actor.bDeleteMe)
				return false;

			return true;
		}
	}
}
