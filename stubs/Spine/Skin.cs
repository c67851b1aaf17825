// Stands in for Spine.Skin (spine-csharp): the attachments a skeleton shows, by slot and key name.
using System.Collections.Generic;

namespace Spine
{
	public class Skin
	{
		private readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();

		public string Name { get; private set; }

		public Skin(string name)
		{
			if (name == null)
				throw new System.ArgumentNullException("name");
			Name = name;
		}

		/// <summary>Sets the attachment shown for that key in that slot (a later one for the same key replaces it).</summary>
		public void AddAttachment(int slotIndex, string name, Attachment attachment)
		{
			if (attachment == null)
				throw new System.ArgumentNullException("attachment");
			attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
		}

		/// <summary>The attachment for that key in that slot, or null.</summary>
		public Attachment GetAttachment(int slotIndex, string name)
		{
			Attachment attachment;
			attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out attachment);
			return attachment;
		}

		/// <summary>Adds to attachments every attachment this skin has for the slot.</summary>
		public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments)
		{
			foreach (KeyValuePair<KeyValuePair<int, string>, Attachment> entry in this.attachments)
			{
				if (entry.Key.Key == slotIndex)
					attachments.Add(entry.Value);
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
