using UnityEngine;

namespace Telnolor.Engine.Effects
{
	/// <summary>
	/// A plain effect: an object shown while the effect plays, for its duration (or until it is
	/// deactivated when it loops). It counts its own time, at the owner's dilation, and shows its
	/// children only while it plays.
	/// </summary>
	public class NxEmitter : NxEmitterBase
	{
		void Start()
		{
			if (bAutoActivate)
				ActivateSystem();
		}

		void Update()
		{
			OnUpdate(Time.deltaTime);
		}

		public override void ActivateSystem()
		{
			base.ActivateSystem();
			ShowChildren(true);
		}

		public override void DeactivateSystem()
		{
			ShowChildren(false);
			base.DeactivateSystem();
		}

		public override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);
			if (!bActivated)
				ShowChildren(false);
		}

		void ShowChildren(bool bShow)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				if (child.gameObject.activeSelf != bShow)
					child.gameObject.SetActive(bShow);
			}
		}
	}
}
