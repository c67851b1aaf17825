// Stand-in for NGUI's UIDragScrollView: marks an item that belongs to a scroll view and passes the mouse wheel on to it.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnEnable()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}
}
