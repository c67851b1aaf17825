using UnityEngine;

using Telnolor.HiddenHeart.HUD;

namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// The marker over a boss: a pawn indicator whose sprites take the boss colour when it is
	/// shown.
	/// </summary>
	public class HHBossIndicatorHelper : HHPawnIndicatorHelper
	{
		[SerializeField] private Color BossColor = new Color(169f / 255f, 0f, 0f, 1f);

		void Start()
		{
			ApplyColor();
		}

		/// <summary>Gives the marker's sprites the boss colour.</summary>
		public void ApplyColor()
		{
			SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
			for (int i = 0; i < renderers.Length; ++i)
			{
				renderers[i].color = BossColor;
			}
		}
	}
}
