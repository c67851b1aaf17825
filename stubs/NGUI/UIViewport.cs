// Stand-in for NGUI's UIViewport (a camera shown in a rectangle of the UI): keeps the UI camera that it follows; renders nothing.
using UnityEngine;

public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
}
