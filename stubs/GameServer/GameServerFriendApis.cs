// Stands in for the game server's friend APIs (platform friends, recommendations, invitations, game friends) over the server's few made-up players.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace HiddenHeartServer
{
	public partial class GameServer
	{
		void RegisterFriendApis()
		{
			m_apis["PlatformFriends"] = PlatformFriends;
			m_apis["RecommendFriends"] = RecommendFriends;
			m_apis["InviteFriend"] = InviteFriend;
			m_apis["AcceptFriend"] = AcceptFriend;
			m_apis["RejectFriend"] = RejectFriend;
			m_apis["GameFriends"] = GameFriends;
			m_apis["NotifyDataRequest"] = NotifyDataRequest;
		}

		static JObject FriendshipJson(GameServerState.OtherUser other)
		{
			return new JObject(
				new JProperty("InviteFriendInfoIdx", other.InviteIdx),
				new JProperty("UserInfoIdx", other.UserInfoIdx),
				new JProperty("NickName", other.NickName),
				new JProperty("FriendshipState", other.FriendshipState),
				new JProperty("CID", other.CID),
				new JProperty("Level", other.Level),
				new JProperty("Reinforce", other.Reinforce));
		}

		// The platform's friends of a linked account (the Facebook stand-in's test user): two who play
		// (with their game nicknames) and three who could be invited.
		static readonly string[,] s_platformAppFriends = { { "100000000000002", "Ari" }, { "100000000000003", "Bora" } };
		static readonly string[] s_platformFriends = { "invite-100000000000004", "invite-100000000000005", "invite-100000000000006" };

		/// <summary>The social platform's friends: none for an account that is not linked to the platform.</summary>
		JObject PlatformFriends(JObject request)
		{
			RequireSession(request);
			bool linked = !string.IsNullOrEmpty(State.ExternalID);
			JArray appFriends = new JArray();
			JArray friends = new JArray();
			for (int i = 0; linked && i < s_platformAppFriends.GetLength(0); ++i)
				appFriends.Add(new JObject(new JProperty("user_id", s_platformAppFriends[i, 0]), new JProperty("nickname", s_platformAppFriends[i, 1]), new JProperty("friend_nickname", s_platformAppFriends[i, 1])));
			for (int i = 0; linked && i < s_platformFriends.Length; ++i)
				friends.Add(new JObject(new JProperty("user_id", s_platformFriends[i])));
			JObject reply = Ok();
			reply["FriendsInfo"] = new JObject(
				new JProperty("status", 0),
				new JProperty("message", string.Empty),
				new JProperty("friends_count", appFriends.Count + friends.Count),
				new JProperty("app_friends_info", appFriends),
				new JProperty("friends_info", friends));
			return reply;
		}

		JObject RecommendFriends(JObject request)
		{
			RequireSession(request);
			JObject reply = Ok();
			reply["RecommendFriendsInfo"] = new JArray(State.Others.Where(o => o.FriendshipState == 0).Select(FriendshipJson));
			reply["InviteFriendsInfo"] = new JArray(State.Others.Where(o => o.FriendshipState == 1 && !o.InvitedByPlayer).Select(FriendshipJson));
			return reply;
		}

		GameServerState.OtherUser OtherOf(long userInfoIdx, long inviteIdx)
		{
			GameServerState.OtherUser other = State.Others.FirstOrDefault(o => (inviteIdx != 0 && o.InviteIdx == inviteIdx) || o.UserInfoIdx == userInfoIdx);
			if (other == null)
			{
				throw new ApiFault(FaultCode.UnknownData, "No such player.");
			}
			return other;
		}

		JObject InviteFriend(JObject request)
		{
			RequireSession(request);
			GameServerState.OtherUser other = OtherOf(L(request, "FriendUserInfoIdx"), 0);
			if (other.FriendshipState != 0)
			{
				throw new ApiFault(FaultCode.NotAllowed, "Already invited or friends.");
			}
			other.FriendshipState = 1;
			other.InvitedByPlayer = true;
			other.InviteIdx = State.NextIdx();
			return Ok();
		}

		JObject AcceptFriend(JObject request)
		{
			RequireSession(request);
			GameServerState.OtherUser other = OtherOf(L(request, "UserInfoIdx"), L(request, "InviteFriendInfoIdx"));
			if (other.FriendshipState != 1 || other.InvitedByPlayer)
			{
				throw new ApiFault(FaultCode.NotAllowed, "There is no invitation from this player.");
			}
			other.FriendshipState = 2;
			State.Friendship += 10;
			JObject reply = Ok();
			reply["FriendshipInfo"] = FriendshipJson(other);
			return reply;
		}

		JObject RejectFriend(JObject request)
		{
			RequireSession(request);
			GameServerState.OtherUser other = OtherOf(L(request, "UserInfoIdx"), L(request, "InviteFriendInfoIdx"));
			other.FriendshipState = 0;
			other.InvitedByPlayer = false;
			JObject reply = Ok();
			reply["FriendshipInfo"] = FriendshipJson(other);
			other.InviteIdx = 0;
			return reply;
		}

		JObject GameFriends(JObject request)
		{
			RequireSession(request);
			JObject reply = Ok();
			reply["FriendshipInfo"] = new JArray(State.Others.Where(o => o.FriendshipState == 2).Select(FriendshipJson));
			return reply;
		}

		JObject NotifyDataRequest(JObject request)
		{
			RequireSession(request);
			return Ok();
		}
	}
}
