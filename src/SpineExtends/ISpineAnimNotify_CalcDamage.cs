using Spine;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// An actor (a level damage actor) whose animation tells it when to deal its damage: the
	/// CalcDamage notify calls it at the notify's time.
	/// </summary>
	public interface ISpineAnimNotify_CalcDamage
	{
		void AnimNotify_CalcDamage(HHSpineAnimNotifyScriptable_CalcDamage animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry);
	}
}
