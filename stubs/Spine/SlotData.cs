// Stands in for Spine.SlotData (spine-csharp): a draw slot on a bone and the attachment it shows in the setup pose.
namespace Spine
{
	public class SlotData
	{
		public string name;
		public BoneData boneData;
		/// <summary>The name (skin key) of the attachment shown in the setup pose; null shows nothing.</summary>
		public string attachmentName;


		public override string ToString()
		{
			return name;
		}
	}
}
