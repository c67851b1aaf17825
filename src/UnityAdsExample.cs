using UnityEngine;

public class UnityAdsExample : MonoBehaviour
{
	void Start()
	{
		UnityAdsHelper.Initialize();
	}
}
