// Stands in for Spine.Event (spine-csharp): one firing of an animation event at a time of its animation.
namespace Spine
{
	public class Event
	{
		public EventData Data { get; }
		/// <summary>The time within its animation at which the event fires.</summary>
		public float Time { get; }

		public override string ToString()
		{
			return Data.Name;
		}
	}
}
