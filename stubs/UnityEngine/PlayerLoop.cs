// The stand-in's own engine loop (no such class in Unity's public API): what the Unity player does
// for the game. It keeps the live objects, calls the behaviours' messages in Unity's order, runs
// coroutines, destroys objects at the end of the frame, and loads scenes by build
// index from the builders that the start program registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		sealed class SceneEntry { public string name; public Action build; }
		sealed class DestroyEntry { public Object target; public float due; }

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<DestroyEntry> s_destroys = new List<DestroyEntry>();
		static readonly List<Component> s_pendingAwake = new List<Component>();
		static readonly List<Action> s_nextFrame = new List<Action>();
		static readonly Dictionary<int, SceneEntry> s_scenes = new Dictionary<int, SceneEntry>();
		static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
		static int s_deferDepth;
		static int s_assetDepth;
		static float s_fixedAccumulator;
		static int s_pendingLevel = -1;
		static readonly List<AsyncOperation> s_pendingOps = new List<AsyncOperation>();

		/// <summary>Seconds of game time that one frame takes (before Time.timeScale).</summary>
		public static float FrameStep = 1f / 30f;
		public static int loadedLevel { get; private set; } = -1;
		public static string loadedLevelName { get; private set; } = "";
		public static bool isLoadingLevel { get { return s_pendingLevel >= 0; } }
		public static bool QuitRequested { get; private set; }

		// --- scenes ---
		public static void RegisterScene(int buildIndex, string name, Action build)
		{
			s_scenes[buildIndex] = new SceneEntry { name = name, build = build };
		}
		public static int SceneIndex(string name)
		{
			foreach (var pair in s_scenes)
				if (pair.Value.name == name) return pair.Key;
			return -1;
		}
		internal static AsyncOperation RequestLoad(int buildIndex)
		{
			var op = new AsyncOperation();
			if (!s_scenes.ContainsKey(buildIndex))
			{
				Debug.LogError("Level " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
				op.isDone = true;
				return op;
			}
			s_pendingLevel = buildIndex;
			s_pendingOps.Add(op);
			return op;
		}

		/// <summary>Loads a scene now: destroys what is not kept across loads, builds the scene, wakes it.</summary>
		public static void LoadScene(int buildIndex)
		{
			if (!s_scenes.TryGetValue(buildIndex, out SceneEntry scene))
				throw new ArgumentException("no scene registered at build index " + buildIndex);
			foreach (GameObject go in s_objects.ToArray())
				if (go.transform.parent == null && !go.m_dontDestroyOnLoad) go.DestroyNow();
			loadedLevel = buildIndex;
			loadedLevelName = scene.name;
			using (DeferAwake()) scene.build?.Invoke();
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Alive(mb) && mb.gameObject.activeInHierarchy) Message(mb, "OnLevelWasLoaded", buildIndex, false);
		}

		// --- objects ---
		sealed class Scope : IDisposable
		{
			readonly Action m_end;
			public Scope(Action end) { m_end = end; }
			public void Dispose() { m_end(); }
		}

		/// <summary>While open, new objects keep their Awake until the scope closes (as a scene or a prefab
		/// copy is set up before it wakes).</summary>
		public static IDisposable DeferAwake()
		{
			s_deferDepth++;
			return new Scope(() =>
			{
				if (--s_deferDepth > 0) return;
				while (s_pendingAwake.Count > 0)
				{
					Component[] pending = s_pendingAwake.ToArray();
					s_pendingAwake.Clear();
					foreach (Component c in pending) Awaken(c);
				}
			});
		}

		/// <summary>While open, new GameObjects are assets (prefabs): not in the scene, never woken.</summary>
		public static IDisposable BuildAssets()
		{
			s_assetDepth++;
			return new Scope(() => s_assetDepth--);
		}
		internal static bool BuildingAsset { get { return s_assetDepth > 0; } }

		internal static void Register(GameObject go) { s_objects.Add(go); }
		internal static void Unregister(GameObject go) { s_objects.Remove(go); }
		internal static void Track(Component c)
		{
			if (c is MonoBehaviour mb && !c.gameObject.m_isAsset) s_behaviours.Add(mb);
		}
		public static GameObject[] LiveObjects()
		{
			s_objects.RemoveAll(o => o.m_destroyed);
			return s_objects.ToArray();
		}
		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }

		internal static void Awaken(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.m_awoken || c.gameObject.m_isAsset || !Alive(c)) return;
			if (s_deferDepth > 0) { s_pendingAwake.Add(c); return; }
			if (!c.gameObject.activeInHierarchy) return;
			mb.m_awoken = true;
			Message(mb, "Awake", null, false);
			if (mb.m_enabled && Alive(mb) && mb.gameObject.activeInHierarchy) Message(mb, "OnEnable", null, false);
		}

		internal static void ActivationChanged(GameObject go, bool activated)
		{
			if (go.m_isAsset || go.m_destroyed) return;
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || !Alive(mb)) continue;
				if (activated)
				{
					if (!mb.m_awoken) Awaken(mb);
					else if (mb.m_enabled) Message(mb, "OnEnable", null, false);
				}
				else if (mb.m_awoken)
				{
					if (mb.m_enabled) Message(mb, "OnDisable", null, false);
					StopCoroutines(mb, co => true);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
				if (child.gameObject.m_activeSelf) ActivationChanged(child.gameObject, activated);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || !mb.m_awoken || !mb.gameObject.activeInHierarchy) return;
			Message(mb, mb.m_enabled ? "OnEnable" : "OnDisable", null, false);
		}

		// A script about to go hears OnDisable and OnDestroy once (DestroyComponent then tells it no more).
		internal static void WillDestroy(Component c, bool wasActive)
		{
			if (c.m_destroyed || !(c is MonoBehaviour mb) || !mb.m_awoken) return;
			mb.m_awoken = false;
			if (wasActive && mb.m_enabled) Message(mb, "OnDisable", null, false);
			Message(mb, "OnDestroy", null, false);
		}

		internal static void DestroyComponent(Component c, bool wasActive)
		{
			if (c.m_destroyed) return;
			if (c is MonoBehaviour mb)
			{
				if (mb.m_awoken)
				{
					if (wasActive && mb.m_enabled) Message(mb, "OnDisable", null, false);
					Message(mb, "OnDestroy", null, false);
				}
				StopCoroutines(mb, co => true);
				s_behaviours.Remove(mb);
			}
			c.m_destroyed = true;
			c.gameObject?.m_components.Remove(c);
		}

		internal static void ScheduleDestroy(Object target, float delay)
		{
			s_destroys.Add(new DestroyEntry { target = target, due = Time.time + Math.Max(0f, delay) });
		}

		// --- messages ---
		static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			if (s_methods.TryGetValue(key, out MethodInfo found)) return found;
			// The most derived declaration; of its overloads, the one without parameters first.
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract && (found == null || m.GetParameters().Length == 0)) found = m;
			}
			s_methods[key] = found;
			return found;
		}

		/// <summary>Calls the named method of the object, if it has one; logs what it throws, as Unity does.</summary>
		internal static object Call(object target, string name, object value)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value ?? DefaultOf(m.GetParameters()[0].ParameterType) });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
		static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

		internal static bool Message(MonoBehaviour mb, string name, object value, bool startCoroutines)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) return false;
			object result = Call(mb, name, value);
			if (result is IEnumerator routine && Alive(mb)) StartCoroutine(mb, routine, name);
			return true;
		}

		// --- coroutines ---
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			var co = new Coroutine(owner, routine, methodName);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
				if (co.owner == (object)owner && which(co)) { co.done = true; s_coroutines.Remove(co); }
		}

		// Runs the coroutine until it yields something to wait for, or ends.
		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
					co.stack.Clear();
				}
				if (co.done) return;
				if (!more)
				{
					if (co.stack.Count > 0) co.stack.Pop();
					if (co.stack.Count == 0) { co.done = true; s_coroutines.Remove(co); }
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitingFor = current;
				co.resumeFrame = Time.frameCount + 1;
				if (current is WaitForSeconds wait) co.resumeTime = Time.time + wait.m_Seconds;
				return;
			}
		}

		enum Phase { Fixed, Update, EndOfFrame }

		static bool Ready(Coroutine co, Phase phase)
		{
			object w = co.waitingFor;
			if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
			if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
			if (phase != Phase.Update) return false;
			if (w is WaitForSeconds) return Time.time >= co.resumeTime;
			if (w is Coroutine other) return other.done;
			if (w is AsyncOperation op) return op.isDone;
			if (w is WWW www) return www.isDone;
			return Time.frameCount >= co.resumeFrame;
		}

		static void RunCoroutines(Phase phase)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
				if (!co.done && Alive(co.owner) && Ready(co, phase)) Advance(co);
		}

		/// <summary>
		/// Runs an answer of a plug-in's native side on the next frame, before the Updates (a native
		/// answer never arrives inside the call that asked for it).
		/// </summary>
		internal static void NextFrame(Action answer)
		{
			if (answer != null) s_nextFrame.Add(answer);
		}

		// --- the frame ---
		static void Broadcast(string message, Func<MonoBehaviour, bool> when)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Alive(mb) && mb.m_awoken && mb.m_enabled && mb.gameObject.activeInHierarchy && when(mb))
					Message(mb, message, null, false);
		}

		/// <summary>
		/// Runs before each frame: what the frame waits for (the start waits there for the game's
		/// requests to the server), so that a run repeats whatever the machine's speed.
		/// </summary>
		public static Action BeforeFrame;

		public static void RunFrame()
		{
			WWW.WaitForPending();
			BeforeFrame?.Invoke();
			Time.frameCount++;
			Time.unscaledDeltaTime = FrameStep;
			Time.unscaledTime += FrameStep;
			Time.deltaTime = FrameStep * Time.timeScale;
			Time.time += Time.deltaTime;

			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Alive(mb) && mb.m_awoken && !mb.m_started && mb.m_enabled && mb.gameObject.activeInHierarchy)
				{
					mb.m_started = true;
					Message(mb, "Start", null, true);
				}

			s_fixedAccumulator += Time.deltaTime;
			while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				s_fixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedTime += Time.fixedDeltaTime;
				Broadcast("FixedUpdate", mb => mb.m_started);
				Physics2D.SimulateTriggers();
				RunCoroutines(Phase.Fixed);
			}

			// Answers posted while these run wait for the next frame.
			Action[] due = s_nextFrame.ToArray();
			s_nextFrame.Clear();
			foreach (Action answer in due) answer();

			Broadcast("Update", mb => mb.m_started);
			RunCoroutines(Phase.Update);
			Broadcast("LateUpdate", mb => mb.m_started);
			// Rendering: the scripts on each enabled camera hear OnPreCull before it culls.
			foreach (Camera camera in Camera.allCameras)
				foreach (MonoBehaviour mb in camera.GetComponents<MonoBehaviour>())
					if (Alive(mb) && mb.m_awoken && mb.m_enabled) Message(mb, "OnPreCull", null, false);
			GUI.BeginFrame();
			Broadcast("OnGUI", mb => mb.m_started);
			RunCoroutines(Phase.EndOfFrame);

			foreach (DestroyEntry entry in s_destroys.ToArray())
				if (Time.time >= entry.due)
				{
					s_destroys.Remove(entry);
					if (Alive(entry.target)) entry.target.DestroyNow();
				}

			Input.EndFrame();

			if (s_pendingLevel >= 0)
			{
				int level = s_pendingLevel;
				s_pendingLevel = -1;
				LoadScene(level);
				foreach (AsyncOperation op in s_pendingOps) op.isDone = true;
				s_pendingOps.Clear();
			}
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count && !QuitRequested; i++) RunFrame();
		}

		/// <summary>Runs frames until the given seconds of unscaled time have passed.</summary>
		public static void RunSeconds(float seconds)
		{
			RunFrames((int)System.Math.Ceiling(seconds / FrameStep - 1e-4));
		}

		// --- application events ---
		internal static void RequestQuit()
		{
			if (QuitRequested) return;
			QuitRequested = true;
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Alive(mb) && mb.gameObject.activeInHierarchy) Message(mb, "OnApplicationQuit", null, false);
		}
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Alive(mb) && mb.gameObject.activeInHierarchy) Message(mb, "OnApplicationPause", paused, false);
		}

		/// <summary>
		/// Forgets every object, scene, timer and clock but the frame count, which goes on from a frame of
		/// its own (a new player in the same process, for a fresh start or a test; a script knows a quit
		/// player by its last frame).
		/// </summary>
		public static void Reset()
		{
			// The player before ends as a player does: its scripts hear that the application quits.
			RequestQuit();
			foreach (GameObject go in s_objects.ToArray())
			{
				go.m_destroyed = true;
				foreach (Component c in go.m_components) c.m_destroyed = true;
			}
			s_objects.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_destroys.Clear();
			s_pendingAwake.Clear();
			s_nextFrame.Clear();
			s_pendingOps.Clear();
			s_scenes.Clear();
			s_deferDepth = s_assetDepth = 0;
			s_fixedAccumulator = 0f;
			s_pendingLevel = -1;
			loadedLevel = -1;
			loadedLevelName = "";
			QuitRequested = false;
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.fixedTime = 0f;
			Time.frameCount++;
			Time.timeScale = 1f;
			Input.Reset();
		}
	}
}
