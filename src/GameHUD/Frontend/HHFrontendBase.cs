using UnityEngine;
using Telnolor.Core;
using Telnolor.UnityCommon;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// Base of the frontend screens and their parts: the services of HHHUDBase plus the frontend
	/// controller and the helpers the screens share.
	/// </summary>
	public class HHFrontendBase : HHHUDBase
	{
		/// <summary>
		/// Called by a screen once it has what it shows: the loading screen that covered the
		/// level load fades out and the loading indicator stops.
		/// </summary>
		protected void DisabledLoadingObject()
		{
			HHLoadingScene loading = HHLoadingScene.instance;
			if (loading != null)
			{
				if (loading is HHFrontendLoadingScene)
				{
					// The frontend loading screen fades itself out and is destroyed at the end.
					loading.SendMessage("Disabled", SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					loading.FadeStart(0.5f);
				}
			}

			FBLoadingIndicator indicator = FBLoadingIndicator.instance;
			if (indicator != null && indicator.isActive)
			{
				indicator.Stop();
			}
		}

		/// <summary>The first object of that name under root, breadth first (root itself included).</summary>
		protected static Transform FindObjectByNameBFS(Transform root, string name)
		{
			return NxGameObjectExtensions.FindObjectByNameBFS(root, name);
		}
	}
}
