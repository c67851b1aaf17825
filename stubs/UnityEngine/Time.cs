// Stand-in for Unity's UnityEngine.Time: a fixed step per frame (PlayerLoop.FrameStep) so that runs repeat.
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_timeScale = 1f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; } = 0.02f;
		/// <summary>
		/// Unlike Unity's wall-clock value, this equals unscaledTime and moves with frames.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static int frameCount { get; internal set; }
		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}
	}
}
