using System.ComponentModel;
using Spine;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// The hit frame of a melee or blast animation: hands the owner the socket the hit comes from,
	/// the radius it reaches and the damage type, and the owner's special move deals the damage.
	/// </summary>
	public class HHSpineAnimNotifyScriptable_TakeDamage : HHSpineAnimNotifyScriptable
	{
		[Description("Socket the hit is traced from.")]
		public string Socketname = string.Empty;

		[Description("Radius of the hit around the socket, in pixels.")]
		public float checkRadius;

		[Description("Damage type of the hit.")]
		public string MyDamageType = string.Empty;

		protected override void eventNotify(IActor Owner, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry)
		{
			// Damage is dealt whatever the distance to the camera (unlike effects); an owner that
			// does not take notifies deals none.
			ISpineAnimNotify notifyOwner = Owner as ISpineAnimNotify;
			if (notifyOwner != null)
				notifyOwner.AnimNotify_TakeDamage(this, thisSkeletonAnimation, trackEntry);
		}
	}
}
