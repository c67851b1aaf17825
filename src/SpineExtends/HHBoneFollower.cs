using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// A bone follower that carries particle effects (its children) and is known to its skeleton
	/// animation by a GUID, so animation notifies can start and stop them
	/// (HHSpineAnimNotifyScriptable_ActivateParticleSystem).
	/// </summary>
	public class HHBoneFollower : BoneFollower
	{
		public string GUID = string.Empty;

		private HHSkeletonAnimation m_attachedTo;

		protected override void Awake()
		{
			base.Awake();
			Register();
		}

		void Start()
		{
			Register();
		}

		void OnDestroy()
		{
			if (m_attachedTo != null)
			{
				m_attachedTo.DetachBoneFollower(this);
				m_attachedTo = null;
			}
		}

		/// <summary>Registers with the skeleton animation it follows (once; again if that changed).</summary>
		private void Register()
		{
			HHSkeletonAnimation skeletonAnimation = skeletonRenderer as HHSkeletonAnimation;
			if (skeletonAnimation == m_attachedTo)
				return;
			if (m_attachedTo != null)
				m_attachedTo.DetachBoneFollower(this);
			m_attachedTo = skeletonAnimation;
			if (m_attachedTo != null)
				m_attachedTo.AttachBoneFollower(this);
		}

		/// <summary>Plays every particle system carried (from the start).</summary>
		public void ActivateSystem()
		{
			ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>(true);
			for (int i = 0; i < systems.Length; i++)
			{
				systems[i].Stop(false);
				systems[i].Play(false);
			}
		}

		/// <summary>Stops every particle system carried.</summary>
		public void DeactivateSystem()
		{
			ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>(true);
			for (int i = 0; i < systems.Length; i++)
				systems[i].Stop(false);
		}
	}
}
