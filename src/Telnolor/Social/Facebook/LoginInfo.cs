using System;

namespace Telnolor.Social.Facebook
{
	/// <summary>The Facebook sign-in of the player: the user id that the game server links the account to, and its token.</summary>
	public class LoginInfo
	{
		public string UserId { get; set; }

		public string AccessToken { get; set; }

		public DateTime AccessTokenExpiresAt { get; set; }
	}
}
