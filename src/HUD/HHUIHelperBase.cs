/*
 * Places a HUD element relative to the edges of the main orthographic camera, and slides it in and
 * out along a configurable offset. UpdateLocation builds a local position from the alignment enums
 * plus offset, applies it, and stores it as the default position that both slides start or end at.
 * SlideIn and SlideOut each set a guard flag, snap the transform to a start point, and run a
 * coroutine. The coroutine goes through HHPlayTakeHitEffectHelper's job queue when that instance
 * exists, and otherwise runs on this component. Each coroutine clears the opposite direction's
 * flag when it finishes, so a repeated SlideIn is ignored until a SlideOut completes, and vice
 * versa.
 */
using UnityEngine;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.HUD
{
	[ExecuteInEditMode()]
	public abstract class HHUIHelperBase : MonoBehaviour
	{		
		[SerializeField()] private HHTeamHUD.EAlignVertical AlignVertical;
		[SerializeField()] private HHTeamHUD.EAlignHorizontal AlignHorizontal;

		protected Camera PlayerCamera;
		protected HHGameReplicationInfo GRI;

		public HHTeamHUD.EAlignVertical currentAlignVertical
		{
			get
			{
				return AlignVertical;
			}
		}

		public HHTeamHUD.EAlignHorizontal currentAlignHorizontal
		{
			get
			{
				return AlignHorizontal;
			}
		}

		public Vector2 currenttOffset
		{
			get
			{
				return offset;
			}
		}

		private Transform _cachedTransform;

		public Transform cachedTransform
		{
			get
			{
				if (_cachedTransform == null)
				{
					_cachedTransform = transform;
				}
				return _cachedTransform;
			}
		}

		[SerializeField()] private Vector2 offset = Vector2.zero;

		protected Vector3 localPosition = Vector3.forward;

		protected Vector3 _defaultPosition = Vector3.forward;

		public Vector3 defaultPosition
		{
			get
			{
				return _defaultPosition;
			}
		}

		public void SetActive(bool bActive)
		{
			gameObject.SetActive(bActive);
		}

		public void SetAlign(Vector2 offset)
		{
			this.offset = offset;
			UpdateLocation();
		}

		public void SetAlign(HHTeamHUD.EAlignVertical AlignVertical, HHTeamHUD.EAlignHorizontal AlignHorizontal, Vector2 offset)
		{
			this.AlignVertical = AlignVertical;
			this.AlignHorizontal = AlignHorizontal;
			this.offset = offset;
			UpdateLocation();
		}

		protected void UpdateLocation()
		{
			// Camera.main is looked up only while PlayerCamera is still null, so a camera assigned
			// by a subclass is kept.
			if (PlayerCamera == null)
			{
				PlayerCamera = Camera.main;
			}

			//정렬 
			switch (AlignHorizontal)
			{
				case HHTeamHUD.EAlignHorizontal.Left:
					// Half the view width is orthographicSize times aspect; for example, size 5
					// and aspect 16/9 give about 8.89, so Left with offset.x 1 puts x near -7.89.
					localPosition.x = -PlayerCamera.orthographicSize * PlayerCamera.aspect + offset.x;
					break;
				case HHTeamHUD.EAlignHorizontal.Center:
					localPosition.x = offset.x;
					break;
				case HHTeamHUD.EAlignHorizontal.Right:
					localPosition.x = PlayerCamera.orthographicSize * PlayerCamera.aspect + offset.x;
					break;
				case HHTeamHUD.EAlignHorizontal.Custom:
					localPosition.x = offset.x;
					break;
			}

			switch (AlignVertical)
			{
				case HHTeamHUD.EAlignVertical.Top:
					localPosition.y = PlayerCamera.orthographicSize + offset.y;
					break;
				case HHTeamHUD.EAlignVertical.Center:
					localPosition.y = offset.y;
					break;
				case HHTeamHUD.EAlignVertical.Bottom:
					localPosition.y = -PlayerCamera.orthographicSize + offset.y;
					break;
				case HHTeamHUD.EAlignVertical.Custom:
					localPosition.y = offset.y;
					break;
			}
			// Only x and y are written, so z keeps its earlier value, which starts at 1 from
			// Vector3.forward.
			cachedTransform.transform.localPosition = localPosition;

			// Both slides read this stored position, so any alignment change also moves where
			// later slides begin and end.
			_defaultPosition = localPosition;
		}

		#region SLIDING

		public bool bSliding
		{
			set;
			get;
		}
		private bool bSlidingIn;
		private bool bSlidingOut;

		[SerializeField()] private Vector3 slideOffset = Vector3.zero;
		/// <summary>
		/// The x value is the slide-in time and the y value is the slide-out time, both in seconds
		/// of Time.deltaTime.
		/// </summary>
		[SerializeField()] private Vector2 slidingDuration = Vector2.one;

		public void SlideIn()
		{
			if (bSlidingIn)
			{
				return;
			}
			bSlidingIn = true;

			Vector3 targetPosition = _defaultPosition;
			// Starts away from home and moves back; with default (0,4,1) and slideOffset (0,-2,0),
			// the start is (0,6,1).
			localPosition = _defaultPosition;
			localPosition -= slideOffset;
			cachedTransform.transform.localPosition = localPosition;
			if (HHPlayTakeHitEffectHelper.instance != null)
			{
				HHPlayTakeHitEffectHelper.instance.AddJob(SlideIn(targetPosition, slidingDuration.x));
			}
			else
			{
				StartCoroutine(SlideIn(targetPosition, slidingDuration.x));
			}
		}

		public void SlideOut()
		{
			if (bSlidingOut)
			{
				return;
			}
			bSlidingOut = true;

			// Moves the opposite way: from home to home minus slideOffset.
			Vector3 targetPosition = _defaultPosition;
			targetPosition -= slideOffset;
			localPosition = _defaultPosition;
			cachedTransform.transform.localPosition = localPosition;
			if (HHPlayTakeHitEffectHelper.instance != null)
			{
				HHPlayTakeHitEffectHelper.instance.AddJob(SlideOut(targetPosition, slidingDuration.y));
			}
			else
			{
				StartCoroutine(SlideOut(targetPosition, slidingDuration.y));
			}
		}

		System.Collections.IEnumerator SlideIn(Vector3 targetPosition, float duration)
		{
			bSliding = true;
			// Waits one frame before moving.
			yield return null;
			float deltaTime = 0f;
			do
			{
				deltaTime += Time.deltaTime;
				// localPosition stays the fixed start point during the loop, and Lerp clamps t at
				// 1; with duration 0.5 and 0.2-second frames, t runs 0.4, 0.8, 1.2, so the loop
				// takes three steps.
				cachedTransform.transform.localPosition = Vector3.Lerp(localPosition, targetPosition, deltaTime / duration);
				yield return null;
			}
			while (deltaTime / duration < 1f);
			localPosition = targetPosition;
			cachedTransform.transform.localPosition = localPosition;
			// Frees SlideOut to run again; bSlidingIn stays set, so another SlideIn is ignored
			// until a slide-out finishes.
			bSlidingOut = false;
			bSliding = false;
		}

		System.Collections.IEnumerator SlideOut(Vector3 targetPosition, float duration)
		{
			bSliding = true;
			yield return null;
			float deltaTime = 0f;
			do
			{
				deltaTime += Time.deltaTime;
				cachedTransform.transform.localPosition = Vector3.Lerp(localPosition, targetPosition, deltaTime / duration);
				yield return null;
			}
			while (deltaTime / duration < 1f);
			localPosition = targetPosition;
			cachedTransform.transform.localPosition = localPosition;
			bSlidingIn = false;
			bSliding = false;
		}

		#endregion
	}
}
