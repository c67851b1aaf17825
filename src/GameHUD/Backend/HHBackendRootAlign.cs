/*
 * Places a HUD root at an edge or corner of the visible UI area, then removes the component
 * because it runs only once. The first instance computes the UI size in virtual pixels from the
 * scene UIRoot's scaling settings and caches it in a static field. Later instances reuse that
 * cached size.
 */
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
	public class HHBackendRootAlign : MonoBehaviour
	{
		/// <summary>
		/// Zero means not yet computed; the value is shared by all instances.
		/// </summary>
		private static Vector2 activeScreen = Vector2.zero;

		public ALIGN_TYPE AlignType;

		private void Start() 
		{
			if(activeScreen == Vector2.zero)
			{
				UIRoot r = HHGameHUDControllerBase.instance.GetComponent<UIRoot>();
				if(r == null)
				{
					// Without a UIRoot there is no size to align to, so the component removes
					// itself and leaves the position unchanged.
					Destroy(this);
					return;
				}

				activeScreen = NGUITools.screenSize;
				// Screen aspect ratio, used to derive the width from the adjusted height.
				float pixelSizeAdjustment = activeScreen.x / activeScreen.y;

				switch (r.activeScaling)
				{
				case UIRoot.Scaling.Flexible:
					// Flexible scaling clamps the height into the root's minimum..maximum range; a
					// 1920x1080 screen with a maximum of 768 gives 768 high and about 1365 wide.
					if (activeScreen.y < r.minimumHeight)
					{
						activeScreen.y = r.minimumHeight;
						activeScreen.x = activeScreen.y * pixelSizeAdjustment;
					}
					else if (activeScreen.y > r.maximumHeight)
					{
						activeScreen.y = r.maximumHeight;
						activeScreen.x = activeScreen.y * pixelSizeAdjustment;
					}

					int height = Mathf.RoundToInt(r.shrinkPortraitUI && activeScreen.y > activeScreen.x ? (activeScreen.y / pixelSizeAdjustment) : activeScreen.y);
					activeScreen.y = r.adjustByDPI ? NGUIMath.AdjustByDPI(height) : height;
					activeScreen.x = activeScreen.y * pixelSizeAdjustment;
					break;

				default:
					UIRoot.Constraint type = r.constraint;

					if (type == UIRoot.Constraint.FitHeight) 
					{
						activeScreen.y = r.manualHeight;
					}

					float aspect = (float)r.manualWidth / r.manualHeight;

					// For constrained scaling with FitWidth and a manualWidth of 1280, a 1920x1080
					// screen gives 1280 / 1.78, which rounds to 720 high and 1280 wide.
					switch (type)
					{
					case UIRoot.Constraint.FitWidth:
						activeScreen.y = Mathf.RoundToInt(r.manualWidth / pixelSizeAdjustment);
						break;
					case UIRoot.Constraint.Fit:
						activeScreen.y = (aspect > pixelSizeAdjustment) ? Mathf.RoundToInt(r.manualWidth / pixelSizeAdjustment) : r.manualHeight;
						break;
					case UIRoot.Constraint.Fill:
						activeScreen.y = (aspect < pixelSizeAdjustment) ? Mathf.RoundToInt(r.manualWidth / pixelSizeAdjustment) : r.manualHeight;
						break;
					}

					activeScreen.x = activeScreen.y * pixelSizeAdjustment;
					break;
				}
			}

			Vector3 localPos = transform.localPosition;
			switch (AlignType)
			{
			case ALIGN_TYPE.LEFT:
				// Each offset is half the width or height from the centre, so LEFT on a 1280-wide
				// area puts x at -640.
				localPos.x = activeScreen.x * -0.5f;
				localPos.y = 0;
				break;

			case ALIGN_TYPE.RIGHT:
				localPos.x = activeScreen.x * 0.5f;
				localPos.y = 0;
				break;

			case ALIGN_TYPE.TOP:
				localPos.x = 0;
				localPos.y = activeScreen.y * 0.5f;
				break;
				
			case ALIGN_TYPE.BOTTOM:
				localPos.x = 0;
				localPos.y = activeScreen.y * -0.5f;
				break;

			case ALIGN_TYPE.LEFT_TOP:
				localPos.x = activeScreen.x * -0.5f;
				localPos.y = activeScreen.y * 0.5f;
				break;

			case ALIGN_TYPE.LEFT_BOTTOM:
				localPos.x = activeScreen.x * -0.5f;
				localPos.y = activeScreen.y * -0.5f;
				break;

			case ALIGN_TYPE.RIGHT_TOP:
				localPos.x = activeScreen.x * 0.5f;
				localPos.y = activeScreen.y * 0.5f;
				break;

			case ALIGN_TYPE.RIGHT_BOTTOM:
				localPos.x = activeScreen.x * 0.5f;
				localPos.y = activeScreen.y * -0.5f;
				break;
			}
			transform.localPosition = localPos;
			
			// Only the component is destroyed; the GameObject keeps its new position.
			Destroy(this);
		}
	}

}
