/*
 * Selection ring drawn under an actor with a Spine animation. SetOwner parents the ring to the
 * owner, sizes it from the owner's collision radius, tints it with the team colour and stores its
 * base height. Select, Deselect and OnEnable switch its animations. AdjustLocation moves it up or
 * down from that base height.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Network;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
	[RequireComponent(typeof(HHSkeletonAnimation))]
	public class HHActorSelectionCircle : NxActorBase 
	{
		private Color _TeamColor;

		[SpineAnimation]
		public string IdleAnimName = "Effect";
		[SpineAnimation]
		public string SelectedAnimName = "Effect";
		[SpineAnimation]
		public string DeselectedAnimName = "Effect";

		private Vector3 localPosition = Vector3.zero;
		private Vector3 defaultLocalPosition = Vector3.zero;

		private HHSkeletonAnimation SelectionCircleAnimation;
		private NxActor Owner;
		private HHSkeletonAnimation OwnerMesh;

		public void SetOwner(NxActor newOwner)
		{
			Owner = newOwner;
			if(Owner != null)
			{
				NxTeamInfo teamInfo = Owner.GetTeam();
				if(teamInfo != null)
				{
					SetTeamColor(teamInfo.TeamColor);
				}
				else
				{
					// Owners without a team get a green ring.
					SetTeamColor(Color.green);
				}

				transform.parent = Owner.transform;
				transform.position = Owner.Location;
				// Scale is the owner's collision radius divided by 1.5, so a radius of 3 gives
				// scale 2.
				transform.localScale = Vector3.one * ((Owner.GetCollisionRadius() / 1.5f));
				localPosition = transform.localPosition;
				// Kept as the base that AdjustLocation offsets from.
				defaultLocalPosition = localPosition;
				
				// A pawn's mesh comes from its spine field; for other owners it comes from the
				// owner itself, then from its children.
				if(Owner as HHGamePawn != null)
				{
					OwnerMesh = (Owner as HHGamePawn).spineAnimation;
				}
				else
				{
					OwnerMesh = Owner.GetComponent<HHSkeletonAnimation>();
					if(OwnerMesh == null)
					{
						OwnerMesh = Owner.GetComponentInChildren<HHSkeletonAnimation>();
					}
				}
			}
		}

		public void SetTeamColor(Color teamColor)
		{
			_TeamColor = teamColor;
			if(SelectionCircleAnimation != null)
			{
				SelectionCircleAnimation.SetOverlayColor(_TeamColor);
			}
		}

		public void Select()
		{
			if(SelectionCircleAnimation != null && !string.IsNullOrEmpty(SelectedAnimName))
			{
				SelectionCircleAnimation.PlayAnimation(0, SelectedAnimName, true);
			}
		}

		public void Deselect()
		{
			if(SelectionCircleAnimation != null)
			{
				if(!string.IsNullOrEmpty(DeselectedAnimName))
				{
					SelectionCircleAnimation.PlayAnimation(0, DeselectedAnimName, false);
					// The deselect animation plays once without looping, then the idle loop is
					// queued after it.
					SelectionCircleAnimation.PlayQueueAnimation(IdleAnimName, true);
				}
				else
				{
					SelectionCircleAnimation.PlayAnimation(0, IdleAnimName, true);
				}
			}
		}

		private void OnEnable()
		{
			if(SelectionCircleAnimation == null)
			{
				SelectionCircleAnimation = GetComponent<HHSkeletonAnimation>();
			}
			if(SelectionCircleAnimation != null)
			{
				SelectionCircleAnimation.PlayAnimation(1f, 0, IdleAnimName, true, true);
			}
		}

		public void AdjustLocation(float localOffsetHeight)
		{
			// The offset is from the base height and does not accumulate, so calling
			// AdjustLocation(0.5) twice leaves the ring 0.5 above its base.
			localPosition.y = defaultLocalPosition.y + localOffsetHeight;
			transform.localPosition = localPosition;
		}

		public void SetActiveSystem(bool value)
		{
			gameObject.SetActive(value);
		}
	}
}
