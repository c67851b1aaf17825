// Stand-in for ACTk (Anti-Cheat Toolkit) detectors (CodeStage.AntiCheat.Detectors): what every detector does — one component on its own object that runs and, on a detection, calls back once.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// A detector of type T: one component on its own object, watching while running.
	/// OnCheatingDetected is what a detection does.
	/// </summary>
	public abstract class ActDetectorBase<T> : MonoBehaviour where T : ActDetectorBase<T>
	{
		static T s_instance;

		Action m_onDetected;
		bool m_running;

		/// <summary>The detector, made on an object of its own when there is none.</summary>
		public static T Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = FindObjectOfType<T>();
					if (s_instance == null)
						s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				return s_instance;
			}
		}

		public static bool isRunning
		{
			get { return s_instance != null && s_instance.m_running; }
		}

		/// <summary>Starts watching; callback is called once, on a detection.</summary>
		public static void StartDetection(Action callback)
		{
			T detector = Instance;
			detector.m_onDetected = callback;
			detector.m_running = true;
		}

		public static void StopDetection()
		{
			if (s_instance == null)
				return;
			s_instance.m_running = false;
			s_instance.m_onDetected = null;
		}

		/// <summary>A detection: while running, it stops watching and calls the callback.</summary>
		public void OnCheatingDetected()
		{
			if (!m_running)
				return;
			Action onDetected = m_onDetected;
			m_running = false;
			m_onDetected = null;
			if (onDetected != null)
				onDetected();
		}

		void OnDestroy()
		{
			if (s_instance == this)
				s_instance = null;
		}
	}
}
