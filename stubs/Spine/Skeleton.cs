// Stands in for Spine.Skeleton (spine-csharp): one posed instance of a SkeletonData (bones, slots, skin, colour, flips).
using System;
using System.Collections.Generic;

namespace Spine
{
	public class Skeleton
	{
		internal SkeletonData data;
		internal List<Bone> bones;
		internal List<Slot> slots;
		internal Skin skin;
		internal float r = 1, g = 1, b = 1, a = 1;
		internal float time;
		internal bool flipX, flipY;

		public Skeleton(SkeletonData data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			this.data = data;
			bones = new List<Bone>(data.bones.Count);
			foreach (BoneData boneData in data.bones)
			{
				Bone parent = boneData.parent == null ? null : bones[data.bones.IndexOf(boneData.parent)];
				bones.Add(new Bone(boneData, this, parent));
			}
			slots = new List<Slot>(data.slots.Count);
			foreach (SlotData slotData in data.slots)
				slots.Add(new Slot(slotData, bones[data.bones.IndexOf(slotData.boneData)]));
			SetSlotsToSetupPose();
			UpdateWorldTransform();
		}

		public SkeletonData Data { get { return data; } }
		public List<Bone> Bones { get { return bones; } }
		public Bone RootBone { get { return bones.Count == 0 ? null : bones[0]; } }
		public float R { get { return r; } set { r = value; } }
		public float G { get { return g; } set { g = value; } }
		public float B { get { return b; } set { b = value; } }
		public float A { get { return a; } set { a = value; } }
		public bool FlipX { get { return flipX; } }
		public bool FlipY { get { return flipY; } }

		/// <summary>Places every bone (parents first) from the current local pose.</summary>
		public void UpdateWorldTransform()
		{
			for (int i = 0; i < bones.Count; i++)
				bones[i].UpdateWorldTransform();
		}

		public void SetSlotsToSetupPose()
		{
			for (int i = 0; i < slots.Count; i++)
			{
				slots[i].attachmentKey = slots[i].data.attachmentName;
				slots[i].Attachment = slots[i].attachmentKey == null ? null : GetAttachment(i, slots[i].attachmentKey);
			}
		}

		public Bone FindBone(string boneName)
		{
			if (boneName == null)
				throw new ArgumentNullException("boneName");
			for (int i = 0; i < bones.Count; i++)
			{
				if (bones[i].data.name == boneName)
					return bones[i];
			}
			return null;
		}

		/// <summary>Sets the skin by name; an unknown name throws.</summary>
		public void SetSkin(string skinName)
		{
			Skin found = data.FindSkin(skinName);
			if (found == null)
				throw new ArgumentException("Skin not found: " + skinName);
			SetSkin(found);
		}

		/// <summary>
		/// Sets the skin: each slot shows what the new skin has for the key it shows now (or keeps
		/// what it shows when the new skin has nothing for it).
		/// </summary>
		public void SetSkin(Skin newSkin)
		{
			skin = newSkin;
			for (int i = 0; i < slots.Count; i++)
			{
				string key = slots[i].attachmentKey;
				if (key == null)
					continue;
				Attachment attachment = GetAttachment(i, key);
				if (attachment != null)
					slots[i].Attachment = attachment;
			}
		}

		/// <summary>The attachment for that key in that slot: the skin's, else the default skin's.</summary>
		public Attachment GetAttachment(int slotIndex, string attachmentName)
		{
			if (attachmentName == null)
				return null;
			if (skin != null)
			{
				Attachment attachment = skin.GetAttachment(slotIndex, attachmentName);
				if (attachment != null)
					return attachment;
			}
			return data.defaultSkin != null ? data.defaultSkin.GetAttachment(slotIndex, attachmentName) : null;
		}

		public void Update(float delta)
		{
			time += delta;
		}
	}
}
