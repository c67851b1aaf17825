using System;

namespace Telnolor.Core
{
	/// <summary>
	/// A moment of a skill's animation at which the skill acts (deals its damage, spawns its effect):
	/// Time seconds after the animation starts, lasting Duration seconds (0: a single instant).
	/// </summary>
	[Serializable]
	public class SkillAnimNotifyEvent
	{
		public float Time;
		public float Duration;

		public SkillAnimNotifyEvent() { }

		public SkillAnimNotifyEvent(float time, float duration)
		{
			Time = time;
			Duration = duration;
		}

		public override string ToString()
		{
			return string.Format("SkillAnimNotifyEvent(Time={0}, Duration={1})", Time, Duration);
		}
	}
}
