// Stands in for Spine.Attachment (spine-csharp): an image or mesh shown in a slot (here only its name; nothing is drawn).
namespace Spine
{
	public class Attachment
	{
		public string Name { get; private set; }

		public Attachment(string name)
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
