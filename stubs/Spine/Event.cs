// Stands in for Spine.Event (spine-csharp): one firing of an animation event at a time of its animation.
namespace Spine
{
	public class Event
	{
		public EventData Data { get; private set; }
		/// <summary>The time within its animation at which the event fires.</summary>
		public float Time { get; private set; }
		public int Int;
		public float Float;
		public string String;

		public Event(float time, EventData data)
		{
			if (data == null)
				throw new System.ArgumentNullException("data");
			Time = time;
			Data = data;
			Int = data.Int;
			Float = data.Float;
			String = data.String;
		}

		public override string ToString()
		{
			return Data.Name;
		}
	}
}
