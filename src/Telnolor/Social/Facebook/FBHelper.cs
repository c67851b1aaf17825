using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.Social.Facebook
{
	/// <summary>
	/// The player's Facebook friends as the friend screens show them: the friends who play
	/// (AppFriendLists, from "/me/friends") and those who can be invited (FriendLists, from
	/// "/me/invitable_friends"), each loaded once by its screen, and their profile pictures.
	/// </summary>
	public static class FBHelper
	{
		/// <summary>Side of a profile picture, as the graph's square picture.</summary>
		private const int ProfileImageSize = 50;

		private static readonly Dictionary<string, Texture2D> _ProfileImages = new Dictionary<string, Texture2D>();

		/// <summary>Friends who can be invited; null until the invite screen has loaded them.</summary>
		public static FriendLists FriendLists { get; set; }

		/// <summary>Friends who play the game; null until the friend screen has loaded them.</summary>
		public static FriendLists AppFriendLists { get; set; }

		public static FriendLists.FriendInfo GetFriendInfo(int index)
		{
			return FriendLists != null ? FriendLists.Get(index) : null;
		}

		public static FriendLists.FriendInfo GetAppFriendInfo(int index)
		{
			return AppFriendLists != null ? AppFriendLists.Get(index) : null;
		}

		/// <summary>
		/// Shows the user's profile picture in the portrait, which the screens keep hidden until then.
		/// No Facebook host is called: the picture comes back blank, one per user.
		/// </summary>
		public static void SetProfileImg(UITexture portrait, string id)
		{
			if (portrait == null || string.IsNullOrEmpty(id))
				return;

			Texture2D image;
			if (!_ProfileImages.TryGetValue(id, out image) || image == null)
			{
				image = new Texture2D(ProfileImageSize, ProfileImageSize);
				image.name = "profile_" + id;
				_ProfileImages[id] = image;
			}
			portrait.mainTexture = image;
			portrait.enabled = true;
		}
	}
}
