/*
 * Stores the local player's camera object into a GameObject variable once on entering the state,
 * falling back to the main camera.
 */
using UnityEngine;
using Telnolor.Core;
using HutongGames.PlayMaker;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategoryAttribute("HiddenHeart.Camera")]
	public class playMaker_GetPlayerCamera : FsmStateAction
	{		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmGameObject storePlayerCamera;

		public override void Reset(){
			storePlayerCamera = null;
		}

		public override void OnEnter(){
		  if( Application.isPlaying )
		  {
				if ( HHNetworkPlayer.LocalPC != null && HHNetworkPlayer.LocalPC.PlayerCamera != null )
				{
					storePlayerCamera.Value = HHNetworkPlayer.LocalPC.PlayerCamera.gameObject;
				}
				else
				{
					// Without a local player or player camera, or outside play mode, Camera.main
					// is used; if none exists, the variable is set to null.
					storePlayerCamera.Value = Camera.main != null ? Camera.main.gameObject : null;
				}
			}
			else
			{
				storePlayerCamera.Value = Camera.main != null ? Camera.main.gameObject : null;
			}

		  Finish();
		}
	}
}
