// Stands in for Spine.EventData (spine-csharp): the named kind of an animation event.
namespace Spine
{
	public class EventData
	{
		public string Name { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
