using UnityEngine;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The round shadow drawn under a character (part of the character prefab); the pawn shows it
	/// while it is spawned and the player's setting allows it.
	/// </summary>
	public class HHBlobShadow : MonoBehaviour
	{

		/// <summary>Shows or hides the shadow.</summary>
		public void SetActiveSystem(bool bActive)
		{
			if (gameObject.activeSelf != bActive)
				gameObject.SetActive(bActive);
		}
	}
}
