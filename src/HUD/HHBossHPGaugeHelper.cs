using System;
using UnityEngine;

namespace Telnolor.HiddenHeart.HUD
{
	/// <summary>
	/// The boss's health bar in front of the HUD camera: a gauge that polls the boss's health
	/// fraction (0 to 1) every frame, in the colour the team HUD gives it, sliding in when the boss
	/// appears and out when it dies. It hides itself once the match is over.
	/// </summary>
	public class HHBossHPGaugeHelper : HHUIHelperBase
	{
		[SerializeField] private HHGaugeHelper Gauge;

		private Color _color = Color.white;

		/// <summary>The colour of the gauge's foreground.</summary>
		public Color color
		{
			get
			{
				return _color;
			}
			set
			{
				_color = value;
				if (gauge != null)
				{
					gauge.color = value;
				}
			}
		}

		private HHGaugeHelper gauge
		{
			get
			{
				if (Gauge == null)
				{
					Gauge = GetComponentInChildren<HHGaugeHelper>(true);
				}
				return Gauge;
			}
		}

		/// <summary>Puts the bar in front of the camera and reads the boss's health through currentHealth.</summary>
		public void Init(HHGameReplicationInfo GRI, Camera PlayerCamera, Func<float> currentHealth)
		{
			this.GRI = GRI;
			this.PlayerCamera = PlayerCamera;

			if (PlayerCamera != null && cachedTransform.parent == null)
			{
				cachedTransform.parent = PlayerCamera.transform;
			}
			localPosition = Vector3.forward;
			cachedTransform.localPosition = localPosition;

			if (gauge != null)
			{
				gauge.Init(GRI, currentHealth);
				gauge.color = _color;
			}

			UpdateLocation();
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
			}
		}
	}
}
