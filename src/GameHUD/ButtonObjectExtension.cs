/*
 * Adds a `Find` extension that returns the first button entry of a given type.
 */
using System.Collections.Generic;
using Telnolor.HiddenHeart.GameHUD;

namespace Telnolor.HiddenHeart.GameHUD {
	public static class ButtonObjectExtension 
	{
		public static HHPopupMessage.ButtonObject Find(this List<HHPopupMessage.ButtonObject> thisList,HHPopupMessage.eButtonType ButtonType)
		{
			for (int i = 0, iCount = thisList.Count; i < iCount; ++i) {
				if(thisList[i].Type == ButtonType)
					return thisList[i];
			}

			// Returns null when nothing matches, including on an empty list.
			return null;
		} // func : Find
	}
}
