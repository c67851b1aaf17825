// Stand-in for NGUI's UIFont (a bitmap font kept on a prefab): only its material.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	[SerializeField] Material mMat;

	public Material material
	{
		get { return mMat; }
	}
}
