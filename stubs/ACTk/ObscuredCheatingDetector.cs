// Stand-in for ACTk (Anti-Cheat Toolkit) CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector: a detector that runs and never fires by itself.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// The detector of changed obscured values: one component on its own object. It watches while
	/// running; the stand-in's obscured types (ObscuredLong) keep no decoy copy that a memory editor
	/// could change, so it never fires by itself. OnCheatingDetected is what a detection does.
	/// </summary>
	public class ObscuredCheatingDetector : MonoBehaviour
	{
		static ObscuredCheatingDetector s_instance;

		Action m_onDetected;
		bool m_running;

		/// <summary>The detector, made on an object of its own when there is none.</summary>
		public static ObscuredCheatingDetector Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = FindObjectOfType<ObscuredCheatingDetector>();
					if (s_instance == null)
						s_instance = new GameObject("ObscuredCheatingDetector").AddComponent<ObscuredCheatingDetector>();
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
			ObscuredCheatingDetector detector = Instance;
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
