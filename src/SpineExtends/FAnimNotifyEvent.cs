using System;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// One notify of an animation: the scriptable that fires at Time (seconds into the animation);
	/// with a Duration above 0 it is also ticked every step while the time is inside
	/// (Time, Time + Duration) and told when that window ends.
	/// </summary>
	[Serializable]
	public class FAnimNotifyEvent
	{
		public float Time;
		public float Duration;
		public HHSpineAnimNotifyScriptable ScriptableNotify;

		public FAnimNotifyEvent()
		{
		}

		public FAnimNotifyEvent(float time, HHSpineAnimNotifyScriptable scriptableNotify)
			: this(time, 0f, scriptableNotify)
		{
		}

		public FAnimNotifyEvent(float time, float duration, HHSpineAnimNotifyScriptable scriptableNotify)
		{
			Time = time;
			Duration = duration;
			ScriptableNotify = scriptableNotify;
		}
	}
}
