using System;

namespace Telnolor.Core
{
	/// <summary>
	/// A moment of a weapon's attack animation at which the weapon fires once: Time seconds after the
	/// animation starts, lasting Duration seconds (0: a single instant).
	/// </summary>
	[Serializable]
	public class WeaponFiringAnimNotifyEvent
	{
		public float Time;
		public float Duration;

		public WeaponFiringAnimNotifyEvent() { }

		public WeaponFiringAnimNotifyEvent(float time, float duration)
		{
			Time = time;
			Duration = duration;
		}

		public override string ToString()
		{
			return string.Format("WeaponFiringAnimNotifyEvent(Time={0}, Duration={1})", Time, Duration);
		}
	}
}
