// Stand-in for VoxelBusters NativePlugins UI: native alert dialogs, which stay open until the start or a test presses one of their buttons.
using System;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	/// <summary>
	/// The native dialogs. A dialog is logged when shown and stays open (a player who has not answered)
	/// until PressButton answers it with one of its buttons.
	/// </summary>
	public class UI
	{
		string[] m_buttons;
		Action<string> m_onCompletion;

		/// <summary>The title of the dialog that is open, or null.</summary>
		public string OpenDialogTitle { get; private set; }

		public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, Action<string> onCompletion)
		{
			OpenDialogTitle = title ?? string.Empty;
			m_buttons = buttons ?? new string[0];
			m_onCompletion = onCompletion;
			Debug.Log("NativePlugins: dialog \"" + title + "\": " + message + " [" + string.Join(" | ", m_buttons) + "]");
		}

		/// <summary>
		/// For the start or a test: presses the open dialog's button of that label, which closes the
		/// dialog and reports the label. False when no dialog is open or it has no such button.
		/// </summary>
		public bool PressButton(string label)
		{
			if (OpenDialogTitle == null || Array.IndexOf(m_buttons, label) < 0)
				return false;
			Action<string> onCompletion = m_onCompletion;
			OpenDialogTitle = null;
			m_buttons = null;
			m_onCompletion = null;
			if (onCompletion != null)
				onCompletion(label);
			return true;
		}
	}
}
