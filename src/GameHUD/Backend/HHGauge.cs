/*
 * Energy bar sprite drawn with a custom shader. OnEnable gives each component its own material
 * built from that shader. Update then pushes the public fields into the material every frame, in
 * the editor as well as in play. BarProgress is clamped to 0..1 before it is sent.
 */
using UnityEngine;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
	[ExecuteInEditMode, RequireComponent(typeof(SpriteRenderer))] 
	public class HHGauge : NxActorBase 
	{
		/// <summary>
		/// Created once per component and reassigned to the renderer each time the component is
		/// enabled.
		/// </summary>
		private Material material;
		private SpriteRenderer spriteRenderer;

		[System.NonSerialized, Tooltip("Fade from nothing to showing"), Range(0f, 1f)] 
		public float _FadeAlpha;
		[Range(0f, 1f), Tooltip("Fade of the transparency dark")] 
		public float _TransparencyDark;

		[System.NonSerialized, Tooltip("Change the gauge value from 0 to 1"), Range(0f, 1f)] 
		public float BarProgress = 1f;
		[Range(0.9f, 1f), Tooltip("Smooth Line")] 
		public float _SmoothLine = 0.025f;
		[Range(0f, 1f), Tooltip("Darker Value")] 
		public float _DarkerValue = 0.5f;
		[Range(0f, 1f), Tooltip("Use the color energy red danger status, 0 = none / 1 = red")] 
		public float _RedDanger = 1f;

		public Sprite sprite
		{
			get
			{
				// Returns null when no renderer has been found yet.
				return (!(spriteRenderer == null)) ? spriteRenderer.sprite : null;
			}
			set
			{
				if (spriteRenderer != null)
				{
					spriteRenderer.sprite = value;
				}
			}
		}
		public Color spriteColor
		{
			get
			{
				// Returns white when no renderer has been found yet.
				return (!(spriteRenderer == null)) ? spriteRenderer.color : Color.white;
			}
			set
			{
				if (spriteRenderer != null)
				{
					spriteRenderer.color = value;
				}
			}
		}

		private void OnEnable()
		{
			if (material == null)
			{
				material = new Material(Shader.Find("Sprites/Energybar"));
			}
			if (spriteRenderer == null)
			{
				spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
			}
			if (spriteRenderer != null)
			{
				spriteRenderer.material = material;
			}
		}

		private void Update()
		{
			if (spriteRenderer == null)
			{
				// Covers the case where the renderer was missing when the component was enabled.
				spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
				if (spriteRenderer != null)
				{
					spriteRenderer.material = material;
				}
			}
			BarProgress = Mathf.Clamp01(BarProgress);
			if (spriteRenderer != null)
			{
				// Writes to the renderer's shared material, which OnEnable set to the material
				// this component created.
				spriteRenderer.sharedMaterial.SetFloat("_Alpha", _FadeAlpha);
				spriteRenderer.sharedMaterial.SetFloat("_BarProgress", BarProgress);
				spriteRenderer.sharedMaterial.SetFloat("_SmoothLine", _SmoothLine);
				spriteRenderer.sharedMaterial.SetFloat("_DarkerValue", _DarkerValue);
				spriteRenderer.sharedMaterial.SetFloat("_RedDanger", _RedDanger);
				spriteRenderer.sharedMaterial.SetFloat("_TransparencyDark", _TransparencyDark);
			}
		}
	}
}
