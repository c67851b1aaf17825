// Stand-in for NGUI's UICamera (the UI's event system): only where the last touch or click was on the screen, which the input sets.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>Screen position of the last touch or click.</summary>
	public static Vector2 lastEventPosition = Vector2.zero;
}
