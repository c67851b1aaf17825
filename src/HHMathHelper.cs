using Telnolor.Core;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The game's 2D math helpers. Effects are placed with a positive scale (MathHelper.Abs of the
	/// wanted scale) and a rotation, so a mirror of the wanted scale or of the owner's facing is
	/// given as Euler angles added to the effect's rotation: turning 180 degrees about y mirrors x,
	/// turning 180 degrees about x mirrors y (a sprite has no depth to show the z that turns too).
	/// </summary>
	public static class HHMathHelper
	{
		/// <summary>
		/// The Euler angles that stand for the mirrors of scale once it is made positive: 180 about
		/// x when y is negative (upside down), 180 about y when x is negative.
		/// </summary>
		public static Vector3 IsFlipedVert(Vector3 scale)
		{
			return new Vector3(scale.y < 0f ? 180f : 0f, scale.x < 0f ? 180f : 0f, 0f);
		}

		/// <summary>
		/// The Euler angles that turn an effect to the side its owner faces: 180 about y when the
		/// owner is flipped (its scale's x is negative: it faces left), else none. Without an owner
		/// the skeleton's own world scale tells.
		/// </summary>
		public static Vector3 IsFlipedHorz(Component skeleton, IActor owner)
		{
			bool bFlipped = false;
			if (null != owner)
				bFlipped = owner.GetScale().x < 0f;
			else if (null != skeleton)
				bFlipped = skeleton.transform.lossyScale.x < 0f;

			return bFlipped ? new Vector3(0f, 180f, 0f) : Vector3.zero;
		}

		/// <summary>
		/// The rotation about z that turns the x axis (an effect's forward in 2D) to direction; the
		/// identity for a zero direction.
		/// </summary>
		public static Quaternion LookRotation2D(Vector3 direction)
		{
			if (direction.x == 0f && direction.y == 0f)
				return Quaternion.identity;

			return Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
		}
	}
}
