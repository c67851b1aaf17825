using UnityEngine;
using Telnolor.HiddenHeart.Networks;
using HutongGames.PlayMaker;
using Telnolor.HiddenHeart.CameraExtend;
namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	/// <summary>
	/// 	Shake the Camera
	/// </summary>
	[ActionCategory("HiddenHeart.Camera")]
	public class playMaker_ViewShake : FsmStateAction
	{
		///<summary>
		///  Target Camera that needs to be shake.
		/// </summary>
		[UIHint(UIHint.Variable)]
		public FsmGameObject goTargetCamera;
		/// <summary>
		/// Overwritten on every entry, so a value set in the inspector has no effect.
		/// </summary>
		public Camera targetCamera;

		/// <summary>
		/// Number of times to repeat the animation camera shake.
		/// How many times you want the camera shake the animation.
		/// the higer the value, the longer the camera will shake.
		/// </summary>
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.FsmInt)]
		[HutongGames.PlayMaker.Tooltip("Number of times to repeat the animation camera shake.")]
		public FsmInt ShakeLoopCount = 1;
		
		/// <value>
		/// if True, means vertical view shake
		/// else, horizontal view shake
		/// </value>
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.FsmBool)]
		[HutongGames.PlayMaker.Tooltip("if True, means vertical view shake")]
		public FsmBool ShakeDirection = true;
		
		/// <value>
		/// The power of the camera shake
		/// The higher the number the horriffic the camera shake animation will look like.
		/// </value> 
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.FsmFloat)]
		public FsmFloat ShakeAmount = 50.0f;
		
		/// <summary>
		/// Passed to the shake unchanged; defaults to 50, as ShakeAmount does.
		/// </summary>
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.FsmFloat)]
		public FsmFloat ShakeDistance = 50.0f;
		
		/// <value>
		/// How fast the camera shake will be inflected on the Player.
		/// </value>
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.FsmFloat)]
		public FsmFloat ShakeSpeed = 10000.0f;

		
		/// <value>
		/// Shake Decay means the time of camera shake.
		/// the lower the value the shorter atmosphere of the duration of the shake value.
		/// </value>
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.FsmFloat)]
		public FsmFloat ShakeDecay = 0.4f;
					
		/// <summary>
		/// These defaults match the field initialisers, so a reset action shakes the same as a new
		/// one.
		/// </summary>
		public override void Reset()
		{
			goTargetCamera = null;
			targetCamera = null;
			ShakeLoopCount = 1;
			ShakeDirection = true;
			ShakeAmount = 50.0f;
			ShakeDistance = 50.0f;
			ShakeSpeed = 10000.0f;
			ShakeDecay = 0.4f;	
		}
		
		public override void OnEnter()
		{
			// Without a local controller nothing shakes, but the action still finishes.
			if ( HHNetworkPlayer.LocalPC != null )
			{
				// Camera order: the given object's camera, then the player camera, then
				// Camera.main.
				targetCamera = goTargetCamera.Value != null ? goTargetCamera.Value.camera : null;
				if ( targetCamera == null )
				{
					if ( HHNetworkPlayer.LocalPC.PlayerCamera != null )
						targetCamera = HHNetworkPlayer.LocalPC.PlayerCamera;
					else
						targetCamera = Camera.main;
				}
				
				// The chosen camera only gates the call; the shake itself is given the controller,
				// not the camera.
				if ( targetCamera != null && HHCamera.instance != null )
				{
					HHCamera.instance.PlayShakeCamera( HHNetworkPlayer.LocalPC, ShakeLoopCount.Value, ShakeDirection.Value, ShakeAmount.Value, ShakeDistance.Value, ShakeSpeed.Value, ShakeDecay.Value ); 
				}
			}
			
			Finish();
		}
	}
}
