using Telnolor.Engine.Controller;
using Telnolor.Network;
using UnityEngine;

namespace Telnolor.Engine.Message
{
	/// <summary>
	/// A kind of message that the game sends to its players (NxGameInfo.BroadcastLocalized): the
	/// game keeps one instance per class, and each player gets it through ClientReceive with the
	/// message's switch (which message of the kind), the players it is about and a text.
	/// </summary>
	public class NxLocalizedMessage
	{
		/// <summary>Seconds that the message stays on the screen.</summary>
		public float Lifetime = 3f;
		public Color DrawColor = Color.white;

		/// <summary>The message's text; the game's messages give their own.</summary>
		public virtual string GetString(int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
		{
			return OptionalObject ?? string.Empty;
		}

		/// <summary>The player P receives the message: its HUD shows it.</summary>
		public virtual void ClientReceive(NxPlayerController P, int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
		{
			if (P == null || P.MyHUD == null)
				return;
			string text = GetString(Switch, RelatedPRI_1, RelatedPRI_2, OptionalObject);
			if (!string.IsNullOrEmpty(text))
				P.MyHUD.LocalizedMessage(this, Switch, text, Lifetime, DrawColor);
		}
	}
}
