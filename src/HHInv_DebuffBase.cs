/*
 * Keeps a debuff's overlay effect placed on its pawn. When the item is given, and again on every
 * update, it works out a world point from AttachmentSockekName. That point is raised to at least
 * the pawn's own y position and shifted by HHGame.MakePixelPerfectUnit on z before control passes
 * to HHTimedInventory. Each update also sizes the overlay from the pawn's collision shape. The two
 * cached socket fields are shared by both paths as output buffers for the socket lookup.
 */
using UnityEngine;
using System;
using System.Globalization;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;
using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Debuff定时道具基类
	/// </summary>
	public class HHInv_DebuffBase : HHTimedInventory
	{
		/// <summary>
		/// Output buffers for GetSocketWorldLocationAndRotation, kept as fields so each lookup
		/// reuses them; only the location is read afterwards.
		/// </summary>
		private Vector3 cachedSocketLocation = Vector3.zero;
		private Quaternion cachedSocketRotation = Quaternion.identity;

		public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
		{
			// The offset is computed before base.GivenTo runs; with no pawn available the offset
			// is left unchanged.
			if (myGamePawn)
			{
				// 获取OverlayEffect显示坐标
				if (string.IsNullOrEmpty(AttachmentSockekName))
				{
					// An empty name puts the effect at the pawn's location raised by its collision
					// height. "root", "Center" and names starting with "Pelvis" are matched
					// case-insensitively. Any other name is looked up as a socket, with the pelvis
					// as the fallback.
					OverlayEffectOffset = myGamePawn.Location;
					OverlayEffectOffset.y += myGamePawn.GetCollisionHeight();
				}
				else if (string.Equals(AttachmentSockekName, "root", StringComparison.CurrentCultureIgnoreCase))
                {
					OverlayEffectOffset = myGamePawn.Location;
                }
				else if (string.Equals(AttachmentSockekName, "Center", StringComparison.CurrentCultureIgnoreCase) || AttachmentSockekName.StartsWith("Pelvis", true, CultureInfo.CurrentCulture))
				{
                    OverlayEffectOffset = myGamePawn.PelvisSocketLocation;
				}
				else if (myGamePawn.GetSocketWorldLocationAndRotation(AttachmentSockekName, ref cachedSocketLocation, ref cachedSocketRotation))
				{
                    OverlayEffectOffset = cachedSocketLocation;
				}
				else // 如果Socket插槽失败则取盆骨插槽
				{
                    OverlayEffectOffset = myGamePawn.PelvisSocketLocation;
				}

                // Keeps the effect from sinking below the pawn's own y, e.g. a socket at y 0.2 on
                // a pawn standing at y 1 gives y 1.
                OverlayEffectOffset.y = Mathf.Max(OverlayEffectOffset.y, myGamePawn.Location.y);
                // Then shifts it by HHGame.MakePixelPerfectUnit toward negative z.
                OverlayEffectOffset.z -= HHGame.MakePixelPerfectUnit;
			}


			base.GivenTo(thisPawn, bDoNotActivate);
		}

		public override void OnUpdate(float deltaTime)
		{
			if (myGamePawn != null)
			{
				// 获取OverlayEffect显示坐标
				if (string.IsNullOrEmpty(AttachmentSockekName))
				{
					// Same socket rules as GivenTo, repeated each update so the effect follows the
					// pawn as it moves.
					OverlayEffectOffset = myGamePawn.Location;
					OverlayEffectOffset.y += myGamePawn.GetCollisionHeight();
				}
                else if (string.Equals(AttachmentSockekName, "root", StringComparison.CurrentCultureIgnoreCase))
                {
					OverlayEffectOffset = myGamePawn.Location;
                }
                else if (string.Equals(AttachmentSockekName, "Center", StringComparison.CurrentCultureIgnoreCase) || AttachmentSockekName.StartsWith("Pelvis", true, CultureInfo.CurrentCulture))
				{
                    OverlayEffectOffset = myGamePawn.PelvisSocketLocation;
				}
				else if (myGamePawn.GetSocketWorldLocationAndRotation(AttachmentSockek, ref cachedSocketLocation, ref cachedSocketRotation))
				{
                    OverlayEffectOffset = cachedSocketLocation;
				}
				else // 如果Socket插槽失败则取盆骨插槽
				{
                    OverlayEffectOffset = myGamePawn.PelvisSocketLocation;
				}
                OverlayEffectOffset.y = Mathf.Max(OverlayEffectOffset.y, myGamePawn.Location.y);
                OverlayEffectOffset.z -= HHGame.MakePixelPerfectUnit;

                // 获取OverlayEffect大小
                var scaleValue = Mathf.Min(myGamePawn.GetCollisionRadius() * 1.45f, myGamePawn.GetCollisionHeight() * 0.35f);
                // Uses the smaller of 1.45 times the collision radius and 0.35 times the collision
                // height. Radius 0.5 and height 2 give min(0.725, 0.7) = 0.7 for x and y, with z
                // kept at 1.
                adjustOverlayEffectScale.Set(scaleValue, scaleValue, 1f);
			}

			base.OnUpdate(deltaTime);
		}

	}
}
