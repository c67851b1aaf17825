using Telnolor.Core;
using Telnolor.Engine.Message;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Network;

namespace Telnolor.HiddenHeart.Message
{
	/// <summary>
	/// The game's messages to its players: the text a message carries (its OptionalObject) is a key
	/// of the localized texts, and the player is shown that text in the player's language; a text
	/// that is no key is shown as it is.
	/// </summary>
	public class HHLocalizedMessage : NxLocalizedMessage
	{
		public override string GetString(int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
		{
			if (string.IsNullOrEmpty(OptionalObject))
				return string.Empty;

			HHLocalizedTextDataManager localizedTexts = NxSingleton<HHLocalizedTextDataManager>.instance;
			string text = (null != localizedTexts) ? localizedTexts.GetLocalizedTextValue(OptionalObject) : string.Empty;
			return string.IsNullOrEmpty(text) ? OptionalObject : text;
		}
	}
}
