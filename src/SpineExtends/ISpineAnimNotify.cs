using Spine;
using Telnolor.Engine.Effects;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// An actor (the pawn) that the notifies of its skeleton's animations call back: the notify
	/// scriptables hand it what they fire (effects, firing flashes, footsteps, buffs, guided
	/// projectiles, damage, the dying sound) and it passes them to its special move or weapon.
	/// </summary>
	public interface ISpineAnimNotify
	{
		/// <summary>An effect notify has spawned and activated this emitter.</summary>
		void AnimNotify_PlayEffect(NxEmitterBase playEmitter);

		void AnimNotify_PlayBombardEffects(HHSpineAnimNotifyScriptable_PlayBombardEffects animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry);

		void AnimNotify_PlayFiringEffect(HHSpineAnimNotifyScriptable_PlayFiringEffect animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry);

		/// <summary>True when the actor handled the footstep itself, so the notify spawns no effect.</summary>
		bool AnimNotify_PlayFootDownEffect(HHSpineAnimNotifyScriptable_PlayFootDownEffect animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry);

		void AnimNotify_PlayBuffEnforceEffect(HHSpineAnimNotifyScriptable_BuffEnforce animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry);

		void AnimNotify_DrawGuidedProjectile(HHSpineAnimNotifyScriptable_GuidedProjectile animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry);

		void AnimNotify_TakeDamage(HHSpineAnimNotifyScriptable_TakeDamage animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry);

		void PlayDyingSound(HHSpineAnimNotifyScriptable_PlayDyingSound animNotifyData, HHSkeletonAnimation thisSkeletonAnimation, TrackEntry trackEntry);
	}
}
