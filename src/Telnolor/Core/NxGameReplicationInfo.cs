using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// The match's shared state: whether it has begun or is over, its time limit and the time
	/// left and gone. The game info ticks it (Tick) and OnTimer runs once a second of game time.
	/// </summary>
	public class NxGameReplicationInfo : ScriptableObject
	{
		public bool bMatchHasBegun;
		public bool bMatchIsOver;
		/// <summary>While true, the remaining time does not count down.</summary>
		public bool bStopCountDown = true;
		/// <summary>The match's time limit in seconds (0: none).</summary>
		public int TimeLimit;
		/// <summary>Seconds left of the time limit.</summary>
		public int RemainingTime;
		/// <summary>Seconds since the match began.</summary>
		public int ElapsedTime;
		/// <summary>The game info class of the match.</summary>
		public System.Type GameClass;

		float m_TimerAccumulator;

		public NxWorldInfo WorldInfo { get { return NxWorldInfo.instance; } }

		/// <summary>Sets the time limit (seconds) and restarts the count down from it.</summary>
		public void SetTimeLimit(int timeLimit)
		{
			TimeLimit = Mathf.Max(0, timeLimit);
			RemainingTime = TimeLimit;
		}

		/// <summary>Advances the clock by deltaTime seconds; OnTimer runs for each whole second.</summary>
		public void Tick(float deltaTime)
		{
			if (deltaTime <= 0f)
				return;
			m_TimerAccumulator += deltaTime;
			while (m_TimerAccumulator >= 1f)
			{
				m_TimerAccumulator -= 1f;
				OnTimer();
			}
		}

		/// <summary>
		/// Once a second: counts the time of a begun match and, while the count down runs, the
		/// time left of its limit. The first second's tick leaves the limit whole, so that the game,
		/// which checks its marks after this, sees each of them (the limit itself first).
		/// </summary>
		protected virtual void OnTimer()
		{
			if (!bMatchHasBegun || bMatchIsOver)
				return;
			if (!bStopCountDown && TimeLimit > 0 && RemainingTime > 0 && ElapsedTime > 0)
				--RemainingTime;
			++ElapsedTime;
		}

		/// <summary>The match starts: the clock starts from zero and the count down from the limit.</summary>
		public virtual void StartMatch()
		{
			bMatchHasBegun = true;
			bMatchIsOver = false;
			bStopCountDown = false;
			ElapsedTime = 0;
			RemainingTime = TimeLimit;
			m_TimerAccumulator = 0f;
		}

		/// <summary>The match is over: the clocks stop.</summary>
		public virtual void EndGame()
		{
			bMatchIsOver = true;
			bStopCountDown = true;
		}
	}
}
