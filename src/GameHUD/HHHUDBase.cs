/*
 * Base MonoBehaviour for HUD components that gives lazily cached access to shared singletons: the
 * network player, archetype data, HTTP client and HUD controller. Each accessor looks its object
 * up on first use and reuses it after that. It also caches the component's own transform, and
 * finds the wealth display only when the controller is the frontend one.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Engine;
using Telnolor.UnityCommon;
using CYRATIA.Unity.Client;
using Telnolor.HiddenHeart.GameHUD.Frontend;

namespace Telnolor.HiddenHeart.GameHUD
{
	public class HHHUDBase : MonoBehaviour
	{
		public delegate void VoidDelegateVoid();

		private HHNetworkPlayer _NetworkPlayer;
		protected HHNetworkPlayer NetworkPlayer
		{
			get
			{
				if (_NetworkPlayer == null) { _NetworkPlayer = NxSingleton<HHNetworkPlayer>.instance; }
				return _NetworkPlayer;
			}
		}

		private HHArchetypeDataManager _ArchetypeDataMgr;
		protected HHArchetypeDataManager ArchetypeDataMgr
		{
			get
			{
				if(_ArchetypeDataMgr == null)
				{
					_ArchetypeDataMgr = NxSingleton<HHArchetypeDataManager>.instance;
				}

				return _ArchetypeDataMgr;
			}
		}

		private Transform _transform;
		/// <summary>
		/// Hides Component.transform and caches it after the first read.
		/// </summary>
		public new Transform transform
		{
			get
			{
				if(_transform == null)
				{
					_transform = base.transform;
				}

				return _transform;
			}
		}

		private HHHttpClient _HttpClient;
		protected HHHttpClient HttpClient
		{
			get
			{
				if(_HttpClient == null)
				{
					_HttpClient = NxSingleton<HHHttpClient>.instance;
				}

				return _HttpClient;
			}
		}
		
		private HHGameHUDControllerBase _HudCtrl;
		protected HHGameHUDControllerBase HudCtrl
		{
			get
			{
				if(_HudCtrl == null)
				{
					_HudCtrl = HHGameHUDControllerBase.instance;
				}

				return _HudCtrl;
			}
		}

		private HHWealthInfo	_WealthCtrl;
		public HHWealthInfo WealthCtrl
		{
			get
			{
				// Checked before the cache, so null is returned whenever the current controller is
				// not the frontend controller, even if a value was cached before.
				if (!(HudCtrl is HHFrontendController))
				{
					return null;
				}

				if(_WealthCtrl == null)
				{
					// Searched among the controller's children; if nothing is found it stays null
					// and the search runs again on the next call.
					_WealthCtrl = (HudCtrl == null) ? null : HudCtrl.GetComponentInChildren<HHWealthInfo>();
				}

				return _WealthCtrl;
			}
		}

		/// <summary>
		/// Empty by default, for subclasses to override.
		/// </summary>
		public virtual void Reset()
		{
		}
	}
}
