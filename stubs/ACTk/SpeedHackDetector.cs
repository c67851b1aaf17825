// Stand-in for ACTk (Anti-Cheat Toolkit) CodeStage.AntiCheat.Detectors.SpeedHackDetector: fires when the game's clock runs ahead of the device's clock.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// The speed hack detector: while it runs, it compares over each second of the device's clock
	/// (DeviceClock, in seconds) how far the game's clock (Time.realtimeSinceStartup) went; the game's
	/// clock ahead by more than a fifth of a second in one such second is a speed hack.
	/// </summary>
	public class SpeedHackDetector : ActDetectorBase<SpeedHackDetector>
	{
		static readonly System.Diagnostics.Stopwatch s_deviceWatch = System.Diagnostics.Stopwatch.StartNew();

		/// <summary>The device's clock in seconds (default: the host's time since the process started).</summary>
		public static Func<double> DeviceClock = () => s_deviceWatch.Elapsed.TotalSeconds;

		double m_gameStart = -1, m_deviceStart;

		void Update()
		{
			double device = DeviceClock();
			if (!isRunning || m_gameStart < 0)
			{
				m_gameStart = isRunning ? Time.realtimeSinceStartup : -1;
				m_deviceStart = device;
			}
			else if (device - m_deviceStart >= 1.0)
			{
				bool ahead = (Time.realtimeSinceStartup - m_gameStart) - (device - m_deviceStart) > 0.2;
				m_gameStart = Time.realtimeSinceStartup;
				m_deviceStart = device;
				if (ahead) OnCheatingDetected();
			}
		}
	}
}
