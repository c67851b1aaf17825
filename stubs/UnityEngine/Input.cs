// Stand-in for Unity's UnityEngine.Input: keys and mouse buttons that the start presses for a frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();

		/// <summary>
		/// Settable here so input can be fed in, unlike Unity, where mousePosition is read-only and
		/// comes from the device.
		/// </summary>
		public static Vector3 mousePosition { get; set; }

		/// <summary>A press: down in the next frame, up in the one after it.</summary>
		public static void Press(KeyCode key)
		{
			s_held.Add(key);
			s_down.Add(key);
		}
		internal static void EndFrame()
		{
			s_up.Clear();
			foreach (KeyCode key in s_down) s_up.Add(key);
			foreach (KeyCode key in s_up) s_held.Remove(key);
			s_down.Clear();
		}
		internal static void Reset()
		{
			s_held.Clear();
			s_down.Clear();
			s_up.Clear();
		}

		public static bool anyKeyDown { get { return s_down.Count > 0; } }
		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
	}
}
