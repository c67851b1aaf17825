using UnityEngine;
#if FLEXPLAY
namespace Telnolor.HiddenHeart.CameraExtend
{
	[ExecuteInEditMode]
	public class HHPerObjectCamera : MonoBehaviour
	{
		Camera									_parentCamera;	
		
		GameObject  							shaderCameraObject;
		Camera			   						shaderCamera;
		RenderTexture							RTGlow;
		LayerMask								_GlowCullingMask;
		Vector4									GlobalGlowBufferTextureSize = Vector4.zero;
		
		public void SetParams(
			Camera									thisCamera,
			LayerMask								GlowCullingMask)
		{
			_parentCamera							= thisCamera;
			_GlowCullingMask						= GlowCullingMask;
			
			GlobalGlowBufferTextureSize.x			= Screen.width  /2;
			GlobalGlowBufferTextureSize.y			= Screen.height /2;
		}

		public void Init()
		{
			if(RTGlow==null)
			{
				RTGlow = new RenderTexture(Screen.width/2,Screen.height/2,0);
				RTGlow.hideFlags					= HideFlags.HideAndDontSave;
                RTGlow.generateMips					= false;
				RTGlow.format						= RenderTextureFormat.ARGB32;
				RTGlow.filterMode					= FilterMode.Bilinear;
				RTGlow.anisoLevel					= 0;			
				RTGlow.Create();
				
				GlobalGlowBufferTextureSize.x		= RTGlow.width;
				GlobalGlowBufferTextureSize.y		= RTGlow.height;
			}

			if(shaderCamera == null)
			{
				shaderCameraObject					= new GameObject("Camera-GlowBuffer");
				shaderCamera						= shaderCameraObject.AddComponent<Camera>();
				shaderCamera.enabled				= false;
				shaderCameraObject.hideFlags		= HideFlags.HideAndDontSave;
			}
		}

		void OnEnable()
		{
			Init();
		}
		
		void OnDestroy()
		{
			if(RTGlow!=null)
			{
				RTGlow.Release();
					if(!Application.isPlaying&&
					    Application.isEditor)
					DestroyImmediate(RTGlow);
					else
					Destroy(RTGlow);
					RTGlow = null;
			}
			
			if(shaderCamera)
				DestroyImmediate(shaderCamera);
		}

		void OnPreCull()
		{
			if(_parentCamera==null || shaderCamera==null)
			return;

			shaderCamera.CopyFrom				(_parentCamera);
			shaderCamera.cullingMask			= _GlowCullingMask.value;
			shaderCamera.backgroundColor		= Color.black;
			shaderCamera.clearFlags				= CameraClearFlags.SolidColor;
			shaderCamera.targetTexture			= RTGlow;

			RenderTexture save					= RenderTexture.active;
			RenderTexture.active				= shaderCamera.targetTexture;
			shaderCamera.Render					();
			RenderTexture.active				= save;

			shaderCamera.targetTexture			= null;  			
			
			Shader.SetGlobalTexture				("_GlobalGlowBufferTexture"  , RTGlow);
			Shader.SetGlobalVector				("_GlobalGlowBufferTextureSize", GlobalGlowBufferTextureSize);
		}
	}
}
#endif
