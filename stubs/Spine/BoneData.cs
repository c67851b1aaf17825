// Stands in for Spine.BoneData (spine-csharp): a bone's setup pose, relative to its parent.
namespace Spine
{
	public class BoneData
	{
		public string name;
		public BoneData parent;
		public float x, y, rotation, scaleX = 1, scaleY = 1;
		public bool inheritScale = true, inheritRotation = true;

		public BoneData(string name, BoneData parent)
		{
			if (name == null)
				throw new System.ArgumentNullException("name");
			this.name = name;
			this.parent = parent;
		}


		public override string ToString()
		{
			return name;
		}
	}
}
