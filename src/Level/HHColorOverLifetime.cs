/*
 * Tints a set of sprite renderers along a gradient over Duration seconds, including in edit mode.
 * ActivateSystem and DeactivateSystem go through SetActivate, which refuses a repeated state, a
 * null gradient or a non-positive Duration. Update advances accumTime while active and writes the
 * sampled color to every renderer.
 */
using UnityEngine;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.Level
{
	[ExecuteInEditMode]
	public class HHColorOverLifetime : NxActorBase
	{
		public bool			bAutoActivate = true;
		public float		Duration = 5f;
		public bool			bLoop = true;
		public Gradient		_Gradient;

		public SpriteRenderer[] thisSpriteRenderers;

		private float		accumTime;
		private double		previewStartTime;
		private	bool		bActivated;

		//---------------------------------------------------------------------------
		#region :: Properties ::
		
		public bool		IsActive {	get { return bActivated; }	}

		//---------------------------------------------------------------------------
		#endregion :: Properties ::	

		//---------------------------------------------------------------------------
		#region :: MonoBehaviour Methods ::
		void Start()
		{
			if(bAutoActivate == true)
			{
				ActivateSystem();
			}
		}

		void OnEnable()
		{
			if(bAutoActivate == true)
			{
				ActivateSystem();
			}
		}

		/// <summary>
		/// Returns true only when the state actually changes and the gradient and Duration are
		/// usable.
		/// </summary>
		bool SetActivate(bool bActivate)
		{
			if(bActivated == bActivate)
			{
				return false;
			}

			if(_Gradient == null || Duration <= 0.0f)
			{
				return false;
			}

			bActivated = bActivate;
			return true;
		}

		#endregion :: MonoBehaviour Methods ::
		//---------------------------------------------------------------------------
		#region :: Public Methods ::

		public void ActivateSystem()
		{
			if(SetActivate(true) == true)
			{
			}
		}

		public void DeactivateSystem()
		{
			SetActivate(false);
		}

		private void Update()
		{
			var dt = Time.deltaTime;
			
			if(bActivated == true)
			{
				accumTime += dt;
				// Without looping, the first frame past Duration resets the time to 0 and
				// deactivates; that frame still writes the gradient's start color.
				if(accumTime > Duration && bLoop == false)
				{
					accumTime = 0;
					DeactivateSystem();
				}

				// Looping wraps the time. Example: with Duration 5 and accumTime 7, the sample
				// point is 2/5 = 0.4.
				var c = _Gradient.Evaluate((accumTime % Duration) / Duration);
				
				for(int i = 0, cnt = (thisSpriteRenderers != null) ? thisSpriteRenderers.Length : 0; i < cnt; i++)
				{
					thisSpriteRenderers[i].color = c;
				}
			}
		}
		//---------------------------------------------------------------------------
		#endregion :: Public Methods ::	
	}
}
