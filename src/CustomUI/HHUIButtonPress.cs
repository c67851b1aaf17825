using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.CustomUI
{
	/// <summary>
	/// Runs delegates on NGUI's press messages: onPress when the widget is pressed, and on release
	/// onPressEnd when the touch is still over the widget or onPressEndOutObj when it was dragged
	/// off it (the tooltips of the wallet show on press and hide on either end).
	/// </summary>
	public class HHUIButtonPress : MonoBehaviour
	{
		public List<EventDelegate> onPress = new List<EventDelegate>();
		public List<EventDelegate> onPressEnd = new List<EventDelegate>();
		public List<EventDelegate> onPressEndOutObj = new List<EventDelegate>();

		bool _IsPressed;
		bool _IsOver;

		public bool isPressed
		{
			get { return _IsPressed; }
		}

		void OnPress(bool pressed)
		{
			if (!enabled)
			{
				return;
			}

			if (pressed)
			{
				_IsPressed = true;
				_IsOver = true;
				EventDelegate.Execute(onPress);
			}
			else if (_IsPressed)
			{
				_IsPressed = false;
				EventDelegate.Execute(_IsOver ? onPressEnd : onPressEndOutObj);
			}
		}

		void OnDragOut()
		{
			_IsOver = false;
		}

		void OnDragOver()
		{
			_IsOver = true;
		}

		void OnDisable()
		{
			// A press cut short by the widget going away ends outside it.
			if (_IsPressed)
			{
				_IsPressed = false;
				EventDelegate.Execute(onPressEndOutObj);
			}
		}
	}
}
