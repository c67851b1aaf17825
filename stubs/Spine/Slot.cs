// Stands in for Spine.Slot (spine-csharp): a slot of a skeleton and the attachment it shows now.
namespace Spine
{
	public class Slot
	{
		public SlotData data;
		public Bone bone;
		/// <summary>The skin key of what the slot shows (the attachment found for it in the skin, or the default skin).</summary>
		public string attachmentKey;
		private Attachment attachment;

		public Slot(SlotData data, Bone bone)
		{
			this.data = data;
			this.bone = bone;
		}

		public Attachment Attachment { get { return attachment; } set { attachment = value; } }

		public override string ToString()
		{
			return data.name;
		}
	}
}
