// Stands in for Spine.EventData (spine-csharp): the named kind of an animation event, with its default values.
namespace Spine
{
	public class EventData
	{
		public string Name { get; private set; }
		public int Int;
		public float Float;
		public string String;

		public EventData(string name)
		{
			if (name == null)
				throw new System.ArgumentNullException("name");
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
