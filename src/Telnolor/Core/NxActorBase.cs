using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// The root of the engine's scene objects: every actor, camera, gauge and level part is one. It
	/// offers the engine's hierarchy searches (NxGameObjectExtensions) to its subclasses and callers.
	/// </summary>
	public class NxActorBase : MonoBehaviour
	{
		/// <summary>Where the object is in the world.</summary>
		public Vector3 Location { get { return transform.position; } set { transform.position = value; } }

		public static Transform FindObjectByNameBFS(Transform root, string name) { return root.FindObjectByNameBFS(name); }
		public static Transform FindObjectByName(Transform root, string name) { return root.FindObjectByName(name); }
		public static Transform GetRootTransform(Transform transform) { return transform.GetRootTransform(); }
		public static T NxGetComponent<T>(Transform transform) where T : class { return transform.NxGetComponent<T>(); }
		public static T NxGetComponent<T>(GameObject gameObject) where T : class { return gameObject.NxGetComponent<T>(); }
		public static T NxGetComponentBFS<T>(Transform root) where T : class { return root.NxGetComponentBFS<T>(); }
		public static T NxGetComponentBFS<T>(GameObject root) where T : class { return root.NxGetComponentBFS<T>(); }
	}
}
