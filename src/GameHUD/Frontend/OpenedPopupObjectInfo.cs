using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>A popup open over the frontend, newest last in HHFrontendController.OpenedPopupList.</summary>
	public class OpenedPopupObjectInfo
	{
		public GameObject PopupObject;
		/// <summary>Whether the Escape key closes it.</summary>
		public bool bCloseByEscape;

		public OpenedPopupObjectInfo(GameObject popupObject, bool closeByEscape)
		{
			PopupObject = popupObject;
			bCloseByEscape = closeByEscape;
		}
	}

	public static class OpenedPopupObjectInfoExtension
	{
		/// <summary>Puts the popup at the end of the list (moving it there when it is already in).</summary>
		public static void Add(this List<OpenedPopupObjectInfo> list, GameObject popupObject, bool closeByEscape = true)
		{
			if (list == null || popupObject == null)
			{
				return;
			}
			Closed(list, popupObject);
			list.Add(new OpenedPopupObjectInfo(popupObject, closeByEscape));
		}

		/// <summary>Takes the popup (and any popup already destroyed) out of the list.</summary>
		public static void Closed(this List<OpenedPopupObjectInfo> list, GameObject popupObject)
		{
			if (list == null)
			{
				return;
			}
			list.RemoveAll(info => info == null || info.PopupObject == null || info.PopupObject == popupObject);
		}

		/// <summary>The newest open popup that Escape may close, or null.</summary>
		public static OpenedPopupObjectInfo LastClosable(this List<OpenedPopupObjectInfo> list)
		{
			if (list == null)
			{
				return null;
			}
			for (int i = list.Count - 1; i >= 0; --i)
			{
				if (list[i] != null && list[i].PopupObject != null && list[i].bCloseByEscape)
				{
					return list[i];
				}
			}
			return null;
		}
	}
}
