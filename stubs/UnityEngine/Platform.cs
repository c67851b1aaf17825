// Stand-ins for what the phone and the editor hold: Android's Java bridge (there is no Java VM here, so
// each call throws, as it does off the device), crash reports, the legacy network view id, the
// animator and asset bundles of the art that is not here, and the immediate-mode GUI (draws nothing;
// a button answers the click that the player gives it by its text).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		readonly string m_className;
		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
			throw NoVm();
		}
		protected AndroidJavaObject(string className, bool isClass) { m_className = className; }
		protected Exception NoVm() { return new AndroidJavaException("no Java VM: " + m_className + " is only on the device"); }
		public T Call<T>(string methodName, params object[] args) { throw NoVm(); }
		public T CallStatic<T>(string methodName, params object[] args) { throw NoVm(); }
		public T GetStatic<T>(string fieldName) { throw NoVm(); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true) { throw NoVm(); }
	}

	public sealed class CrashReport
	{
		static readonly List<CrashReport> s_reports = new List<CrashReport>();
		public readonly DateTime time;
		public readonly string text;
		public static CrashReport[] reports { get { return s_reports.ToArray(); } }
		public static void RemoveAll() { s_reports.Clear(); }
	}

	public struct NetworkViewID
	{
		int m_id;
		public static NetworkViewID unassigned { get { return new NetworkViewID(); } }
		public override bool Equals(object other) { return other is NetworkViewID id && id.m_id == m_id; }
		public override int GetHashCode() { return m_id; }
		public override string ToString() { return "ViewID " + m_id; }
	}

	public struct AnimatorStateInfo
	{
		public float length { get { return Animator.StateLength; } }
	}

	// No animation clips are here: a state that is played lasts one second.
	public class Animator : Behaviour
	{
		internal const float StateLength = 1f;
		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
	}

	public class AssetBundle : Object
	{
		readonly byte[] m_data;
		AssetBundle(byte[] data) { m_data = data; }
		public static AssetBundle LoadFromMemory(byte[] binary) { return new AssetBundle(binary); }
		// Art is blank; a prefab is the one registered under its name (Resources), if any.
		public Object LoadAsset(string name, Type type) { return Placeholder.IsArt(type) ? Placeholder.Make(type, name) : Resources.Load(name, type); }
		public Object Load(string name, Type type) { return LoadAsset(name, type); }
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { asset = LoadAsset(name, type), isDone = true }; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		public int fontSize { get; set; }
	}

	public class GUISkin
	{
		public GUIStyle button { get; } = new GUIStyle();
	}

	public static class GUI
	{
		static string s_pressed;
		static readonly HashSet<string> s_drawn = new HashSet<string>();

		public static GUISkin skin { get; } = new GUISkin();
		public static bool Button(Rect position, string text) { return Button(position, text, skin.button); }

		/// <summary>True once, in the frame's OnGUI, for the button whose text the player clicked.</summary>
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			s_drawn.Add(text);
			if (s_pressed == null || s_pressed != text) return false;
			s_pressed = null;
			return true;
		}

		/// <summary>A frame's OnGUI begins: the buttons are drawn anew.</summary>
		internal static void BeginFrame()
		{
			s_drawn.Clear();
		}

		/// <summary>A click on the button of that text that the last frame drew, in the next frame's OnGUI; false when there is none.</summary>
		public static bool Press(string text)
		{
			if (!s_drawn.Contains(text)) return false;
			s_pressed = text;
			PlayerLoop.RunFrame();
			bool taken = s_pressed == null;
			s_pressed = null;
			return taken;
		}
	}
}
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text { get; } = "";
	}
}
