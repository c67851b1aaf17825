/*
 * After the base setup, records what a homing projectile aims at: the target actor, plus a target
 * location taken from that actor or from the given point when there is none.
 */
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Level;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HHProj_SeekerBase : HHProjectile
	{
		private NxActor _Enemy = null;
		private Vector3 _TargetLocation = Vector3.zero;

		public Vector3 TargetLocation
		{
			get { return _TargetLocation; }
			protected set { _TargetLocation = value; }
		}

		public NxActor Enemy
		{
			get { return _Enemy; }
			protected set { _Enemy = value; }
		}

		public override void Init(Vector3 initDir, NxActor TargetActor, Vector3 InTargetLocation)
		{
			base.Init(initDir, TargetActor, InTargetLocation);

			Enemy = TargetActor;

			TargetLocation = Enemy ? Enemy.Location : InTargetLocation;
		}
	}
}
