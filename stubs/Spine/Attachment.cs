// Stands in for Spine.Attachment (spine-csharp): an image or mesh shown in a slot (here only its name; nothing is drawn).
namespace Spine
{
	public class Attachment
	{
		public string Name { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
