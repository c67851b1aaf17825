using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// One component of type T for the whole game. The first use of <see cref="instance"/> finds the one
	/// in the scene or makes a host object for it, kept across level loads; after the application has
	/// begun to quit none is made again, so instance is null then.
	/// </summary>
	public class NxSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T s_instance;
		// The frame in which the application began to quit (-1: it has not). A quitting player runs
		// no frame after it, so a later frame is a new player's.
		static int s_quitFrame = -1;

		public static T instance
		{
			get
			{
				if (s_instance != null) return s_instance;
				if (s_quitFrame == Time.frameCount) return null;
				s_quitFrame = -1;
				s_instance = FindObjectOfType<T>();
				if (s_instance == null)
				{
					var host = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(host);
					s_instance = host.AddComponent<T>();
				}
				return s_instance;
			}
		}

		/// <summary>Makes component the instance (a component that is not itself a singleton but is asked for as one).</summary>
		public static void SetInstance(T component)
		{
			s_instance = component;
		}

		/// <summary>The level's world info.</summary>
		protected NxWorldInfo WorldInfo { get { return NxWorldInfo.instance; } }

		/// <summary>Set by the singleton once it can serve its callers.</summary>
		public bool IsReady { get; protected set; }

		/// <summary>The flags that the host object gets, to keep it out of the editor's views.</summary>
		public virtual HideFlags HideInEditorFlags { get { return HideFlags.None; } }

		void Awake()
		{
			if (s_instance != null && s_instance != this)
			{
				Destroy(gameObject);
				return;
			}
			s_instance = this as T;
			gameObject.hideFlags |= HideInEditorFlags;
			OnAwake();
		}

		/// <summary>Puts the singleton's object at location (out of the way, or where the game is).</summary>
		public void SetLocation(Vector3 location)
		{
			transform.position = location;
		}

		/// <summary>The singleton's own start-up, once, when it wakes.</summary>
		protected virtual void OnAwake() { }

		/// <summary>Drops what the singleton holds for the current game; it stays usable.</summary>
		public virtual void Reset() { }

		protected virtual void OnApplicationQuit()
		{
			s_quitFrame = Time.frameCount;
		}
	}

	/// <summary>A singleton component that is hidden from the editor's views by default (see NxSingleton).</summary>
	public class NxMonoSingleton<T> : NxSingleton<T> where T : MonoBehaviour
	{
		public override HideFlags HideInEditorFlags { get { return HideFlags.HideInHierarchy | HideFlags.HideInInspector; } }
	}
}
