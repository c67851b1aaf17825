using System.Collections.Generic;

namespace Telnolor.Social.Facebook
{
	/// <summary>
	/// A friend list as the graph answers "/me/friends" or "/me/invitable_friends", read with
	/// JsonConvert: the friends are in "data" (the fields keep the graph's names).
	/// </summary>
	public class FriendLists
	{
		public class FriendInfo
		{
			/// <summary>The friend's user id (an invite token for an invitable friend).</summary>
			public string id;
			public string name;
		}

		public List<FriendInfo> data = new List<FriendInfo>();

		/// <summary>The friend at that place in the list, or null past its end.</summary>
		public FriendInfo Get(int index)
		{
			if (data == null || index < 0 || index >= data.Count)
				return null;
			return data[index];
		}
	}
}
