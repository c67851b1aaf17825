using UnityEngine;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.CustomUI
{
	/// <summary>
	/// A label whose text comes from the localized texts: it shows the text of LocalizedTextKey at its
	/// first frame and when the key changes, and whenever SetLocalizedText is called (HHLocalizedTextDataManager calls it on
	/// every label of the HUD when the language changes). With UsedLocalDataColor the text's own
	/// colours (normal, gradient, outline or shadow) are applied too.
	/// </summary>
	public class HHUILabel : UILabel
	{
		/// <summary>Key of the localized text shown; empty for a label whose text is set directly.</summary>
		public string LocalizedTextKey = string.Empty;
		/// <summary>Whether the colours of the localized text are applied with it.</summary>
		public bool UsedLocalDataColor = true;

		string m_ShownKey;

		// The key's text shows at the label's first frame, unless its owner has shown it already, and
		// a key given later (the result screen gives its failed banner one) at the next frame.
		protected virtual void Update()
		{
			if (!string.IsNullOrEmpty(LocalizedTextKey) && LocalizedTextKey != m_ShownKey)
			{
				SetLocalizedText();
			}
		}

		/// <summary>Shows the text of LocalizedTextKey again (the text is kept when the key has none).</summary>
		public void SetLocalizedText()
		{
			if (string.IsNullOrEmpty(LocalizedTextKey))
			{
				return;
			}
			m_ShownKey = LocalizedTextKey;
			HHUILabel label = this;
			NxSingleton<HHLocalizedTextDataManager>.instance.SetLabelLocalizedText(ref label, LocalizedTextKey);
		}

		/// <summary>Shows the localized text of key and keeps the key; an empty key empties the label.</summary>
		public void SetLocalizedText(string key)
		{
			LocalizedTextKey = key ?? string.Empty;
			if (string.IsNullOrEmpty(LocalizedTextKey))
			{
				text = string.Empty;
				return;
			}
			SetLocalizedText();
		}

		/// <summary>Shows that localized text (with its colours when UsedLocalDataColor).</summary>
		public void SetLocalizedText(HHLocalizedTextArchetype localizedText)
		{
			if (localizedText == null)
			{
				return;
			}
			LocalizedTextKey = m_ShownKey = localizedText.TextKey ?? string.Empty;
			HHUILabel label = this;
			NxSingleton<HHLocalizedTextDataManager>.instance.SetLabelLocalizedText(ref label, localizedText);
		}

		/// <summary>Shows a text as it is; the label no longer follows a localized key.</summary>
		public void SetText(string value)
		{
			LocalizedTextKey = string.Empty;
			text = value;
		}
	}
}
