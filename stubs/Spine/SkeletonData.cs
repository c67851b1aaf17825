// Stands in for Spine.SkeletonData (spine-csharp): a character's bones, slots, skins and animations, shared by its skeletons. Made in code (no JSON here).
using System;
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		public string name;
		public List<BoneData> bones = new List<BoneData>();	// parents come before their children
		public List<SlotData> slots = new List<SlotData>();
		public List<Skin> skins = new List<Skin>();
		public Skin defaultSkin;
		public List<Animation> animations = new List<Animation>();

		/// <summary>A skeleton made in code: a name and a root bone "root" (more bones, slots and animations are added after).</summary>
		public SkeletonData(string name)
		{
			this.name = name;
			AddBone("root", null, 0f, 0f);
			defaultSkin = new Skin("default");
			skins.Add(defaultSkin);
		}

		public Skin DefaultSkin { get { return defaultSkin; } }
		public List<Animation> Animations { get { return animations; } }

		// --- building ---
		/// <summary>Adds a bone at (x, y) from its parent (null or empty: the root bone).</summary>
		public BoneData AddBone(string boneName, string parentName, float x, float y)
		{
			BoneData parent = string.IsNullOrEmpty(parentName) ? (bones.Count > 0 ? bones[0] : null) : FindBone(parentName);
			if (!string.IsNullOrEmpty(parentName) && parent == null)
				throw new ArgumentException("Parent bone not found: " + parentName);
			BoneData bone = new BoneData(boneName, parent);
			bone.x = x;
			bone.y = y;
			bones.Add(bone);
			return bone;
		}

		/// <summary>Adds an animation of that name and length (seconds).</summary>
		public Animation AddAnimation(string animationName, float duration)
		{
			return AddAnimation(new Animation(animationName, duration));
		}

		public Animation AddAnimation(Animation animation)
		{
			if (animation == null)
				throw new ArgumentNullException("animation");
			animations.Add(animation);
			return animation;
		}

		// --- finding ---
		public BoneData FindBone(string boneName)
		{
			int index = FindBoneIndex(boneName);
			return index >= 0 ? bones[index] : null;
		}

		public int FindBoneIndex(string boneName)
		{
			for (int i = 0; i < bones.Count; i++)
			{
				if (bones[i].name == boneName)
					return i;
			}
			return -1;
		}

		public Skin FindSkin(string skinName)
		{
			for (int i = 0; i < skins.Count; i++)
			{
				if (skins[i].Name == skinName)
					return skins[i];
			}
			return null;
		}

		public Animation FindAnimation(string animationName)
		{
			if (animationName == null)
				throw new ArgumentNullException("animationName");
			for (int i = 0; i < animations.Count; i++)
			{
				if (animations[i].name == animationName)
					return animations[i];
			}
			return null;
		}

		public override string ToString()
		{
			return name ?? base.ToString();
		}
	}
}
