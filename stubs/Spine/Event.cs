// Stands in for Spine.Event (spine-csharp): one firing of an animation event.
namespace Spine
{
	public class Event
	{
		public EventData Data { get; }

		public override string ToString()
		{
			return Data.Name;
		}
	}
}
