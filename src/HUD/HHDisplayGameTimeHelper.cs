using UnityEngine;

namespace Telnolor.HiddenHeart.HUD
{
	/// <summary>
	/// The match clock in front of the HUD camera, drawn as minutes and seconds with the digit
	/// sprites 0 to 9 of the sprite assets it is given. With a time limit it counts the remaining
	/// time down; without one (TimeLimit 0) it shows the elapsed time. For example, 125 seconds
	/// shows 02:05. Minutes past 99 show as 99. It hides itself once the match is over.
	/// </summary>
	public class HHDisplayGameTimeHelper : HHUIHelperBase
	{
		[SerializeField] private SpriteRenderer sprMinute10;
		[SerializeField] private SpriteRenderer sprMinute1;
		[SerializeField] private SpriteRenderer sprSecond10;
		[SerializeField] private SpriteRenderer sprSecond1;

		private HHSpriteAssets SpriteCollections;

		/// <summary>-1 never matches a real time, so the first Update always draws the digits.</summary>
		private int lastDisplayedTime = -1;

		public void Init(HHSpriteAssets SpriteCollections, HHGameReplicationInfo GRI, Camera PlayerCamera)
		{
			this.SpriteCollections = SpriteCollections;
			this.GRI = GRI;
			this.PlayerCamera = PlayerCamera;

			lastDisplayedTime = -1;

			if (PlayerCamera != null && cachedTransform.parent == null)
			{
				cachedTransform.parent = PlayerCamera.transform;
			}
			localPosition = Vector3.forward;
			cachedTransform.localPosition = localPosition;

			UpdateLocation();
			UpdateTime();
		}

		/// <summary>The seconds shown: the remaining time under a limit, otherwise the elapsed time.</summary>
		private int displayedTime
		{
			get
			{
				if (GRI == null)
				{
					return 0;
				}
				return Mathf.Max(0, (GRI.TimeLimit > 0) ? GRI.RemainingTime : GRI.ElapsedTime);
			}
		}

		void Update()
		{
			if (GRI == null)
			{
				return;
			}

			if (GRI.bMatchHasBegun && GRI.bMatchIsOver)
			{
				gameObject.SetActive(false);
				return;
			}

			UpdateTime();
		}

		private void UpdateTime()
		{
			if (GRI == null || SpriteCollections == null || SpriteCollections.SpriteCollection == null || SpriteCollections.SpriteCollection.Length < 10)
			{
				return;
			}

			int time = displayedTime;
			if (time == lastDisplayedTime)
			{
				return;
			}
			lastDisplayedTime = time;

			int minutes = Mathf.Min(99, time / 60);
			int seconds = time % 60;

			SetDigit(sprMinute10, minutes / 10);
			SetDigit(sprMinute1, minutes % 10);
			SetDigit(sprSecond10, seconds / 10);
			SetDigit(sprSecond1, seconds % 10);
		}

		private void SetDigit(SpriteRenderer renderer, int digit)
		{
			if (renderer != null)
			{
				renderer.sprite = SpriteCollections.SpriteCollection[digit];
			}
		}
	}
}
