using UnityEngine;
using Telnolor.Helper;
#if FLEXPLAY
namespace Telnolor.HiddenHeart.CameraExtend
{
	[DisallowMultipleComponent]
	public class HHCameraShake	: MonoBehaviour
	{
		Transform	cachedTransform		= null;
		
		[UnityEngine.SerializeField]
		float		DefaultShakeAmount	= 25f;		/// the initial shake amount, 
		float		ShakeAmount			= 25f;		/// the initial shake amount, 

		[UnityEngine.SerializeField]
		float		DefaultShakeDistance= 25f;		/// the amount to shake in a particular direction
		float		ShakeDistance		= 25f;		/// the amount to shake in a particular direction

		[UnityEngine.SerializeField]
		float		DefaultShakeSpeed	= 10000f;	/// the speed at which the shaking occurs, the higher the speed the slower the shake
		float		ShakeSpeed			= 10000f;	/// the speed at which the shaking occurs, the higher the speed the slower the shake

		[UnityEngine.SerializeField]
		float		DefaultShakeDecay	= 0.4f;		/// the decay of the shake, new shake distance = ShakeDistance - (ShakeDistance*ShakeDecay)
		float		ShakeDecay			= 0.4f;		/// the decay of the shake, new shake distance = ShakeDistance - (ShakeDistance*ShakeDecay)
		
		float		minShakeValue		= 0.001f;	/// the value at which shaking will stop
		
		bool		ShakeDirection		= true; /// true is up, false is left
		int			ShakeLoopCount		= 1;
		int			currentLoopCount	= 0;
		
		[UnityEngine.SerializeField]
		bool		bDoingShake			= false;
		float		startShakeTime		= 0.0f;
		float		ShakeTimer			= 0.0f;
		
		void Awake()
		{
			this.hideFlags |= UnityEngine.HideFlags.HideInInspector;
		}
		public void Reset()
		{
			ShakeAmount			= DefaultShakeAmount;
			ShakeDistance		= DefaultShakeDistance;
			ShakeSpeed			= DefaultShakeSpeed;
			ShakeDecay			= DefaultShakeDecay;
		}
		public void SetDefaultShakeValues(
			float InShakeAmount,
			float InShakeDistance,
			float InShakeSpeed,
			float InShakeDecay)
		{
			DefaultShakeAmount	= InShakeAmount  *HHGame.MakePixelPerfectUnit;
			{
				ShakeAmount		= DefaultShakeAmount;
			}
			
			DefaultShakeDistance= InShakeDistance*HHGame.MakePixelPerfectUnit;
			{
				ShakeDistance	= DefaultShakeDistance;
			}

			DefaultShakeSpeed	= InShakeSpeed   *HHGame.MakePixelPerfectUnit;
			{
			ShakeSpeed			= DefaultShakeSpeed;
			}
			
			DefaultShakeDecay	= InShakeDecay;
			{
			ShakeDecay			= DefaultShakeDecay;
			}
		}
		
		// Use this for initialization
		void Start()
		{
			cachedTransform		= gameObject.transform;
			
			minShakeValue		= HHGame.MakePixelPerfectUnit;
		}
		
		// This is in the update method as opposed to fixed update as we
		// need to compute shakes at the rendering rate since we are interpolating positions.
		void Update()
		{			
			if(bDoingShake)
			if(cachedTransform!=null)
			{
				if(Mathf.Abs(ShakeAmount	) > float.Epsilon && 
				   Mathf.Abs(ShakeDistance	) > float.Epsilon && ShakeDistance <= minShakeValue)
				{
					cachedTransform.localPosition = Vector3.zero;
					
					currentLoopCount = currentLoopCount + 1;
					
					if(currentLoopCount >= ShakeLoopCount)
					{
						bDoingShake			 = false;
					}
					else
					{
						Reset();
							startShakeTime   = Time.time;
					}
				}
				else
				{
					ShakeTimer						 = ((Time.time - startShakeTime)*ShakeSpeed);
					
					cachedTransform.localPosition = ShakeDirection ? 
						(Vector3.up * (Helper.GlobalMath.SinTab(ShakeTimer)*(ShakeAmount*ShakeDistance*Time.timeScale))) :
						(Vector3.right * (Helper.GlobalMath.SinTab(ShakeTimer)*(ShakeAmount*ShakeDistance*Time.timeScale)));
					
					if(ShakeTimer > (Mathf.PI*2f))
					{
							startShakeTime =Time.time;
							ShakeDistance *=1.0f-Mathf.Clamp01(ShakeDecay);
					}
				}
			}
		}
		
		public void StopShake()
		{
			cachedTransform.localPosition	= Vector3.zero;
			
			bDoingShake					= false;
		}
		
		public void DoShake()
		{
			DoShake
			(1,
			 true,
			25f,//these are preset shake values,
			25f,//these are preset shake values,
		 10000f,//these are preset shake values,
			0.4f //these are preset shake values
			);
		}
		public void DoShake(
			int		InShakeLoopCount,
			bool	isVertical,
			float	InShakeAmount,
			float	InShakeDistance,
			float	InShakeSpeed,
			float	InShakeDecay)
		{
			if(bDoingShake&&
			   (   isVertical != ShakeDirection)) // 카메라에 다른 쥑같은이펙은 넣지 맙시다.
				return;
			startShakeTime		= Time.time;
			
			bDoingShake			= true;
			
			ShakeLoopCount		= InShakeLoopCount;
			currentLoopCount	= 0;
			ShakeDirection		= isVertical;
			
			SetDefaultShakeValues
			   (InShakeAmount,
			    InShakeDistance,
			    InShakeSpeed,
			    InShakeDecay);
		}
	}
}
#endif
