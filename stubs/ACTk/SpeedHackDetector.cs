// Stand-in for ACTk (Anti-Cheat Toolkit) CodeStage.AntiCheat.Detectors.SpeedHackDetector: fires when the game's clock runs ahead of the device's clock.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// The speed hack detector: while it runs, it compares each frame how far the game's clock
	/// (Time.realtimeSinceStartup) and the device's clock (DeviceClock, in seconds) have gone since it
	/// started; the game's clock ahead by more than a second is a speed hack.
	/// </summary>
	public class SpeedHackDetector : ActDetectorBase<SpeedHackDetector>
	{
		static readonly System.Diagnostics.Stopwatch s_deviceWatch = System.Diagnostics.Stopwatch.StartNew();

		/// <summary>The device's clock in seconds (default: the host's time since the process started).</summary>
		public static Func<double> DeviceClock = () => s_deviceWatch.Elapsed.TotalSeconds;

		double m_gameStart = -1, m_deviceStart;

		void Update()
		{
			if (!isRunning)
			{
				m_gameStart = -1;
				return;
			}
			if (m_gameStart < 0)
			{
				m_gameStart = Time.realtimeSinceStartup;
				m_deviceStart = DeviceClock();
			}
			else if ((Time.realtimeSinceStartup - m_gameStart) - (DeviceClock() - m_deviceStart) > 1.0)
				OnCheatingDetected();
		}
	}
}
