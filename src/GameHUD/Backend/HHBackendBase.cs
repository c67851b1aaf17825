/*
 * Base class for backend HUD panels, giving subclasses typed access to their controller, a cached
 * world info and the main and UI cameras.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
	public class HHBackendBase : HHHUDBase
	{
		protected HHBackendController BackendHUDCtrl {
			get { return HudCtrl as HHBackendController; }
		}

        private NxWorldInfo _WorldInfo = null;
        protected NxWorldInfo WorldInfo
        {
            get
            {
                if (_WorldInfo == null)
                {
                    _WorldInfo = NxWorldInfo.instance;
                }
                return _WorldInfo;
            }
        }

		protected static Camera MainCamera {
			get { return Camera.main; }
		}
		
		static Camera _UICamera = null;
		/// <summary>
		/// Searches the enabled cameras for the first one tagged UICamera whose parent has a
		/// UIRoot, and caches it in a static shared by every subclass. If none matches, the result
		/// is null and the search runs again on the next access.
		/// </summary>
		protected static Camera UICamera {
			get { 
				if(null == _UICamera)
				{
					foreach(Camera cam in Camera.allCameras)
					{
						if(true == cam.CompareTag("UICamera") && true == cam.transform.parent.GetComponent<UIRoot>()){
							_UICamera = cam;
							break;
						}
					}
				}
				return _UICamera; 
			}
		}
	}

}
