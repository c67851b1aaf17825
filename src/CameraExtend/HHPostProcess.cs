using Telnolor.Core;
using UnityEngine;

namespace Telnolor.HiddenHeart.CameraExtend
{
	/// <summary>
	/// The game's full-screen effects over the camera's picture (HHCamera turns them on and off):
	/// grayscale, a photo filter (a colour at a density), a flash (a colour whose amount goes up and
	/// down), a warning filter (a texture tinted by a colour that pulses), and the glow and god rays
	/// drawn around one object (a pawn doing a manual skill). Nothing is drawn here: each effect
	/// keeps its state for whoever draws the picture. The scene transition between battle zones is
	/// the component beside it (SceneTransitionManager).
	/// </summary>
	public class HHPostProcess : NxSingleton<HHPostProcess>
	{
		[SerializeField]
		HHSceneTransitionManager _SceneTransitionManager;

		/// <summary>The transition between battle zones, on the post process's object; null once the game quits.</summary>
		public static HHSceneTransitionManager SceneTransitionManager
		{
			get
			{
				HHPostProcess postProcess = instance;
				if (postProcess == null)
					return null;

				if (postProcess._SceneTransitionManager == null)
				{
					postProcess._SceneTransitionManager = postProcess.GetComponent<HHSceneTransitionManager>();
					if (postProcess._SceneTransitionManager == null)
					{
						postProcess._SceneTransitionManager = postProcess.gameObject.AddComponent<HHSceneTransitionManager>();
						postProcess._SceneTransitionManager.enabled = false;
					}
				}
				return postProcess._SceneTransitionManager;
			}
		}

		#region Grayscale
		public bool bGrayscale { get; private set; }

		// A new level's picture starts plain: the grayscale and photo filter that the last level left
		// on (a lost match's, whose end state is never left) are off.
		void OnLevelWasLoaded(int level)
		{
			bGrayscale = false;
			bPhotoFilter = false;
		}

		public void ActivateGrayscale(bool bToggle)
		{
			bGrayscale = bToggle;
		}
		#endregion

		#region Photo filter
		public bool bPhotoFilter { get; private set; }
		public Color PhotoFilterColor { get; private set; } = Color.white;
		/// <summary>How strongly the filter's colour tints the picture, 0 to 1.</summary>
		public float PhotoFilterDensity { get; private set; }

		public void ActivatePhotoFilter(bool bToggle)
		{
			bPhotoFilter = bToggle;
		}

		public void SetPhotoFilter(Color color, float density)
		{
			PhotoFilterColor = color;
			PhotoFilterDensity = Mathf.Clamp01(density);
		}
		#endregion

		#region Flash
		public bool bFlashEffect { get; private set; }
		public Color FlashColor { get; private set; } = Color.white;
		/// <summary>The flash's full strength.</summary>
		public float FlashStrength { get; private set; }
		/// <summary>How much of the flash shows now (0: none).</summary>
		public float FlashAmount { get; private set; }

		public void SetFlashEffect(Color lineColor, float flashStrength)
		{
			FlashColor = lineColor;
			FlashStrength = flashStrength;
		}

		/// <summary>Turns the flash on or off; off, no flash shows.</summary>
		public void ActivateFlashEffect(bool bToggle)
		{
			bFlashEffect = bToggle;
			if (!bToggle)
				FlashAmount = 0f;
		}

		public void SetFlashAmount(float amount)
		{
			FlashAmount = Mathf.Max(0f, amount);
		}
		#endregion

		#region Warning
		public bool bWarningFilter { get; private set; }
		public Texture2D WarningTexture { get; private set; }
		/// <summary>The warning's tint; its alpha is how much of it shows.</summary>
		public Color WarningColor { get; private set; } = Color.clear;

		public void SetWarningTexture(Texture2D warnTex)
		{
			WarningTexture = warnTex;
		}

		/// <summary>Turns the warning filter on or off; off, it is cleared.</summary>
		public void ActivateWarningFilter(bool bToggle)
		{
			bWarningFilter = bToggle;
			if (!bToggle)
				WarningColor = Color.clear;
		}

		public void SetWarningColor(Color warnColor)
		{
			WarningColor = warnColor;
		}
		#endregion

		#region Glow and god rays per object
		public bool bGlowPerObject { get; private set; }
		public bool bGodraysPerObject { get; private set; }
		/// <summary>The object the god rays come from.</summary>
		public Transform GodraysTarget { get; private set; }

		public void ActivateGlowPerObject(bool bToggle)
		{
			bGlowPerObject = bToggle;
		}

		/// <summary>Turns the god rays on or off; off, they forget their object.</summary>
		public void ActivateGodraysPerObject(bool bToggle)
		{
			bGodraysPerObject = bToggle;
			if (!bToggle)
				GodraysTarget = null;
		}

		public void SetGodraysPerObject(Transform targetTransform)
		{
			GodraysTarget = targetTransform;
		}
		#endregion
	}
}
