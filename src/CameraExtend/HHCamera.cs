using UnityEngine;
using System.Collections;
#if FLEXPLAY
namespace Telnolor.HiddenHeart.CameraExtend
{
	[DisallowMultipleComponent]
	[ExecuteInEditMode]
	public class HHCamera		: Telnolor.Core.NxActorBase
	{
		[UnityEngine.SerializeField]
		Camera						thisCamera;

		[UnityEngine.SerializeField]
		Camera						_UICamera;
		public Camera				UICamera
		{
			get
			{
				return _UICamera;
			}
		}

		public void Grayscale(bool bToggle)
		{
			if(PostProcess)
			{
				PostProcess.ActivateGrayscale(bToggle);
			}
		}

		public void TogglePhotoFilter(bool bToggle)
		{
			if(PostProcess)
			{
				PostProcess.ActivatePhotoFilter( bToggle );
			}
		}

		public void PhotoFilter(bool bToggle, Color color, float density)
		{
			if(PostProcess)
			{
				PostProcess.SetPhotoFilter( color, density );
			}
		}

        bool PP_FlashActivate           = false;
		
		public void PlayFlash(
			Telnolor.Engine.Controller.NxController EventInstigatorController,
			Telnolor.HiddenHeart.SpineExtends.HHSpineAnimNotifyScriptable_PlayFlashEffect animNotifyData)
		{
			if(animNotifyData!=null)
			{
				PlayFlash(
					EventInstigatorController,
					animNotifyData.lineColor,
					animNotifyData.flashStrength,
					animNotifyData.durationOn,
					animNotifyData.durationOff,
					animNotifyData.loopCount);
			}
		}

		public void PlayFlash(
			Telnolor.Engine.Controller.NxController EventInstigatorController,
			Color lineColor, float flashStrength,
			float durationOn, float durationOff, int loopCount)
		{
			if(PostProcess!=null)
			if(!PP_FlashActivate)
			{
					Telnolor.Core.NxSingleton<
						HHPlayTakeHitEffectHelper     >.instance.AddJob(PlayFlashEffect(
						lineColor,
						flashStrength,
						durationOn,
						durationOff,
						loopCount));
			}
		}

		IEnumerator PlayFlashEffect(
			Color lineColor, float flashStrength,
			float durationOn, float durationOff, int loopCount)
		{
			if(PP_FlashActivate)
			yield break;

			PP_FlashActivate = true;

			if(PostProcess)
			{
				PostProcess.SetFlashEffect      ( lineColor, flashStrength );
				PostProcess.ActivateFlashEffect ( true );
				{
					int		i	= 0;
					do
					{
						if(PostProcess)
						{
							PostProcess.SetFlashAmount ( flashStrength );
						}
						yield return   new WaitForSeconds		  ( durationOn );
						if(PostProcess)
						{
							PostProcess.SetFlashAmount ( 0.0f );
						}
						yield return   new WaitForSeconds		  ( durationOff );
						
						++i;
					}
					while(PP_FlashActivate&&i<=loopCount);
				}
				if(PostProcess)
				{
						PostProcess.ActivateFlashEffect( false );
				}
			}
			
			PP_FlashActivate = false;

			yield break;
		}
		
		public void SetWarningTexture(Texture2D warnTex)
		{
			if(PostProcess)
			{
				PostProcess.SetWarningTexture( warnTex );
			}
		}

        bool PP_WarningActivate = false;
		
		public void PlayWarning()
		{
			if(PostProcess==null)
			return;

			if(PP_WarningActivate)
			return;

					Telnolor.Core.NxSingleton<
						HHPlayTakeHitEffectHelper     >.instance.AddJob(PlayWarningEffect());
		}
		
		IEnumerator PlayWarningEffect()
		{
			PP_WarningActivate = true;

			PostProcess.ActivateWarningFilter( true );
			
			Color warnColor = Color.red;
			float startupTime = Time.realtimeSinceStartup;
			float accum		= 0.0f;
			
			do{
				warnColor.a = Mathf.Abs( Helper.GlobalMath.SinTab(accum*4.0f) );

				PostProcess.SetWarningColor( warnColor );

				yield return null;
				
				float deltaTime = Time.realtimeSinceStartup - startupTime;
				accum	   += deltaTime;
				startupTime = Time.realtimeSinceStartup;
			}
			while(accum<3.0f);

			PostProcess.ActivateWarningFilter( false );
			PP_WarningActivate = false;
			
			yield break;
		}

		[SerializeField]
		HHCameraShake				_CameraShake;
		public HHCameraShake		CameraShake
		{
			get
			{
				return _CameraShake;
			}
		}

		public void PlayShakeCamera(
			Telnolor.Engine.Controller.NxController EventInstigator,
			int InShakeLoopCount,
			bool InShakeDirection,
			float InShakeAmount,
			float InShakeDistance,
			float InShakeSpeed,
			float InShakeDecay)
		{
			if(CameraShake)
			{
				CameraShake.DoShake(
					InShakeLoopCount,
					InShakeDirection,
					InShakeAmount,
					InShakeDistance,
					InShakeSpeed,
					InShakeDecay);
			}
		}
		
		public static HHCamera	instance
		{
			get;
			private set;
		}


		[SerializeField]
		HHPostProcess			PostProcess;

		void OnEnable()
		{
			instance		= this;

			if(PostProcess==null)
			{
			PostProcess = HHPostProcess.instance;
			}
			if(thisCamera==null)
			{
				thisCamera = gameObject.GetComponent<Camera>();
			}

			if(_CameraShake==null)
			_CameraShake	= gameObject.GetComponent<HHCameraShake>();
			
			if(_CameraShake!=null)
			_CameraShake.Reset();

			ShotdownGlowSystem();
		}
		
		void OnDisable()
		{
			instance		= null;

			ShotdownGlowSystem();
		}

		#region > GLOW SYSTEM <
		int refActivated	= 0;
		public bool bActivated
		{
			get
			{
				return refActivated>0;
			}
		}
		public void ActivateGlowSystem(Transform targetTransform)
		{
			ActivateGlowSystem(
				targetTransform,
				CommonConstant.msFocusedLayerMask);
		}
		public void ActivateGlowSystem(Transform targetTransform, LayerMask cullingMask)
		{
			if(!Telnolor.Helper.Singleton<
					Networks.HHPlayerSetting>
					     .instance.ToggleManualSkillEffect)
			return;

			if(PostProcess==null)
			return;
			
			if(refActivated == 0)
			{
				PostProcess.ActivateGlowPerObject		( true );
				PostProcess.ActivateGodraysPerObject	( true );
			}
			++refActivated;
			
			PostProcess.SetGodraysPerObject				( targetTransform );
		}
		public void DeactivateGlowSystem()
		{		
			refActivated = Mathf.Max(0, refActivated-1);

			if(refActivated == 0)
			if(PostProcess!=null)
			{
				PostProcess.ActivateGlowPerObject( false );
				PostProcess.ActivateGodraysPerObject( false );
			}
		}
		public void ShotdownGlowSystem()
		{
			refActivated = 0;

			if(PostProcess!=null)
			{
				PostProcess.ActivateGlowPerObject( false );
				PostProcess.ActivateGodraysPerObject( false );
			}
		}
		#endregion // > Glow System <
	}

}
#endif
