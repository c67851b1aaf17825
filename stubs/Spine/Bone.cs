// Stands in for Spine.Bone (spine-csharp): a bone of a skeleton, its local pose (x, y, rotation, scale) and its place in the skeleton (worldX, worldY, worldRotation).
using System;

namespace Spine
{
	public class Bone
	{
		public BoneData data;
		public Skeleton skeleton;
		public Bone parent;
		public float x, y, rotation, scaleX, scaleY;
		public float worldX, worldY, worldRotation, worldScaleX, worldScaleY;
		// the world matrix's 2x2 part (rotation and scale, flips included)
		internal float m00, m01, m10, m11;

		public Bone(BoneData data, Skeleton skeleton, Bone parent)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			this.data = data;
			this.skeleton = skeleton;
			this.parent = parent;
			SetToSetupPose();
		}

		public float X { get { return x; } set { x = value; } }
		public float WorldX { get { return worldX; } }
		public float WorldY { get { return worldY; } }
		/// <summary>Degrees, counter-clockwise, in the skeleton's space.</summary>
		public float WorldRotation { get { return worldRotation; } }

		public void SetToSetupPose()
		{
			x = data.x;
			y = data.y;
			rotation = data.rotation;
			scaleX = data.scaleX;
			scaleY = data.scaleY;
		}

		/// <summary>
		/// Places the bone in the skeleton's space from its local pose and its parent's place (the
		/// parent must be placed first); the skeleton's flips mirror the root.
		/// </summary>
		public void UpdateWorldTransform()
		{
			bool flipX = skeleton != null && skeleton.flipX;
			bool flipY = skeleton != null && skeleton.flipY;
			if (parent != null)
			{
				worldX = x * parent.m00 + y * parent.m01 + parent.worldX;
				worldY = x * parent.m10 + y * parent.m11 + parent.worldY;
				worldScaleX = data.inheritScale ? parent.worldScaleX * scaleX : scaleX;
				worldScaleY = data.inheritScale ? parent.worldScaleY * scaleY : scaleY;
				worldRotation = data.inheritRotation ? parent.worldRotation + rotation : rotation;
			}
			else
			{
				worldX = flipX ? -x : x;
				worldY = flipY ? -y : y;
				worldScaleX = scaleX;
				worldScaleY = scaleY;
				worldRotation = rotation;
			}
			double radians = worldRotation * Math.PI / 180.0;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			m00 = cos * worldScaleX * (flipX ? -1 : 1);
			m01 = -sin * worldScaleY * (flipX ? -1 : 1);
			m10 = sin * worldScaleX * (flipY ? -1 : 1);
			m11 = cos * worldScaleY * (flipY ? -1 : 1);
		}

		public override string ToString()
		{
			return data.name;
		}
	}
}
