/*
 * Base for timed buffs that keeps the overlay effect placed on the pawn. GivenTo and then every
 * OnUpdate compute OverlayEffectOffset before calling the HHTimedInventory base, and OnUpdate also
 * sizes the effect from the pawn's collision. An empty socket name means above the head. "root"
 * means the pawn's location, "Center" or a "Pelvis" prefix means the pelvis socket, and any other
 * name means that socket, with the pelvis as the fallback when it is not found.
 */
using System;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Effects;
using Telnolor.Pool;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Level;


namespace Telnolor.HiddenHeart
{
	/// <summary> [상태효과:플러스]타이머가 OFF가 아닌 버프 (주고 끝나는게 아닌) </summary>
	public class HHInv_BuffBase : Telnolor.HiddenHeart.HHTimedInventory
	{
		/// <summary> 캐싱용(Alloc) </summary>
		private Vector3 cachedSocketLocation = Vector3.zero;

		/// <summary> 캐싱용(Alloc) </summary>
		private Quaternion cachedSocketRotation = Quaternion.identity;

		public HHInv_BuffBase() : base()
		{
		}

		public override void GivenTo(Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{
			// The offset is only computed when myGamePawn is already set on entry; otherwise
			// base.GivenTo runs with the offset unchanged.
			if (myGamePawn)
			{
				if (string.IsNullOrEmpty(AttachmentSockekName))
				{
					OverlayEffectOffset = myGamePawn.Location;
					OverlayEffectOffset.y = OverlayEffectOffset.y + myGamePawn.GetCollisionHeight();
				}
				else if (string.Equals(AttachmentSockekName, "root", StringComparison.OrdinalIgnoreCase))
				{
					OverlayEffectOffset = myGamePawn.Location;
				}
				else if (string.Equals(AttachmentSockekName, "Center", StringComparison.OrdinalIgnoreCase) ||
						AttachmentSockekName.StartsWith("Pelvis", true, CultureInfo.CurrentCulture))
				{
					OverlayEffectOffset = myGamePawn.PelvisSocketLocation;
					// Keeps the effect from sitting below the pawn's location, e.g. a pelvis at y
					// −5 on a pawn at y 0 is lifted to 0.
					OverlayEffectOffset.y = Mathf.Max(OverlayEffectOffset.y, myGamePawn.Location.y);
				}
				else if (myGamePawn.GetSocketWorldLocationAndRotation(AttachmentSockekName, ref cachedSocketLocation, ref cachedSocketRotation))
				{
					OverlayEffectOffset = cachedSocketLocation;
					OverlayEffectOffset.y = Mathf.Max(OverlayEffectOffset.y, myGamePawn.Location.y);
				}
				else
				{
					OverlayEffectOffset = myGamePawn.PelvisSocketLocation;
					OverlayEffectOffset.y = Mathf.Max(OverlayEffectOffset.y, myGamePawn.Location.y);
				}

				// This is applied after every branch, including the empty-name and root cases.
				OverlayEffectOffset.z -= HHGame.MakePixelPerfectUnit;
			}

			base.GivenTo(thisPawn, bDoNotActivate);
		}

		public override void OnUpdate(float deltaTime)
		{

			if (myGamePawn != null)
			{
				if (string.IsNullOrEmpty(AttachmentSockekName))
				{
					OverlayEffectOffset = myGamePawn.Location;
					OverlayEffectOffset.y = OverlayEffectOffset.y + myGamePawn.GetCollisionHeight();
				}
				else if (string.Equals(AttachmentSockekName, "root", StringComparison.OrdinalIgnoreCase))
				{
					OverlayEffectOffset = myGamePawn.Location;
				}
				else if (string.Equals(AttachmentSockekName, "Center", StringComparison.OrdinalIgnoreCase) ||
						AttachmentSockekName.StartsWith("Pelvis", true, CultureInfo.CurrentCulture))
				{
					OverlayEffectOffset = myGamePawn.PelvisSocketLocation;
				}
				else if (myGamePawn.GetSocketWorldLocationAndRotation(AttachmentSockek, ref cachedSocketLocation, ref cachedSocketRotation))
				{
					OverlayEffectOffset = cachedSocketLocation;
				}
				else
				{
					OverlayEffectOffset = myGamePawn.PelvisSocketLocation;
				}

				// Unlike GivenTo, the floor at the pawn's y is applied here after every case,
				// including the empty and root ones.
				OverlayEffectOffset.y = Mathf.Max(OverlayEffectOffset.y, myGamePawn.Location.y);
				OverlayEffectOffset.z -= HHGame.MakePixelPerfectUnit;

				// The effect is scaled to the smaller of 1.45 × radius and 0.35 × height. Radius
				// 20 and height 80 give min(29, 28) = 28, so the scale becomes (28, 28, 1).
				float fAdjustedSize = Mathf.Min(myGamePawn.GetCollisionRadius() * 1.45f, myGamePawn.GetCollisionHeight() * 0.35f);
				adjustOverlayEffectScale.Set(fAdjustedSize, fAdjustedSize, 1.0f);
			}

			base.OnUpdate(deltaTime);
		}
	}
}
