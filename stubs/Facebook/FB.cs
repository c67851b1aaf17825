// Stand-in for the Facebook SDK for Unity 6.x FB (global): sign-in answers as a test user; graph calls and app requests answer from a small list; no Facebook host is called.
using System;
using System.Collections.Generic;
using System.Text;
using Facebook;
using UnityEngine;

/// <summary>
/// The Facebook SDK's entry points. Init and Login always succeed, as a test user; the graph answers
/// "/me", "/me/friends" (friends who play) and "/me/invitable_friends" from the lists below. Every
/// answer comes back on a later frame.
/// </summary>
public static class FB
{
	const string TestUserId = "100000000000001";
	const string TestUserName = "Test User";

	// id, name: friends who play the game, then friends who could be invited.
	static readonly string[,] s_appFriends =
	{
		{ "100000000000002", "Alex Test" },
		{ "100000000000003", "Sam Test" },
	};
	static readonly string[,] s_invitableFriends =
	{
		{ "invite-100000000000004", "Jamie Test" },
		{ "invite-100000000000005", "Robin Test" },
		{ "invite-100000000000006", "Casey Test" },
	};

	static int s_requestCount;

	public static bool IsInitialized { get; private set; }

	public static bool IsLoggedIn { get; private set; }

	public static string UserId { get; private set; } = string.Empty;

	public static string AccessToken { get; private set; } = string.Empty;

	public static DateTime AccessTokenExpiresAt { get; private set; }

	/// <summary>Initializes the SDK. onHideUnity is never called: no native Facebook screen covers the game here.</summary>
	public static void Init(Action onInitComplete, Action<bool> onHideUnity, string authResponse = null)
	{
		PlayerLoop.NextFrame(() =>
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		});
	}

	/// <summary>Signs in as the test user with the asked permissions.</summary>
	public static void Login(string scope, Action<FBResult> callback)
	{
		PlayerLoop.NextFrame(() =>
		{
			FBResult result;
			if (!IsInitialized)
			{
				result = new FBResult(null, "FB.Login called before FB.Init");
			}
			else
			{
				IsLoggedIn = true;
				UserId = TestUserId;
				AccessToken = "stand-in-token-" + TestUserId;
				AccessTokenExpiresAt = DateTime.UtcNow.AddDays(60);
				result = new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + UserId + "\",\"access_token\":\"" + AccessToken
					+ "\",\"granted_scopes\":\"" + Escape(scope) + "\"}", null);
			}
			if (callback != null)
				callback(result);
		});
	}

	public static void Logout()
	{
		IsLoggedIn = false;
		UserId = string.Empty;
		AccessToken = string.Empty;
		AccessTokenExpiresAt = default(DateTime);
	}

	/// <summary>A graph call: "/me" and the two friend lists are answered; any other path is an error.</summary>
	public static void API(string query, HttpMethod method, Action<FBResult> callback)
	{
		PlayerLoop.NextFrame(() =>
		{
			FBResult result;
			string path = (query ?? string.Empty).Split('?')[0].Trim('/');
			if (!IsLoggedIn)
				result = new FBResult(null, "An active access token must be used to query information about the current user.");
			else if (method != HttpMethod.GET)
				result = new FBResult(null, "Unsupported " + method + " request to /" + path);
			else if (path == "me")
				result = new FBResult(MeJson(), null);
			else if (path == "me/friends")
				result = new FBResult(ListJson(s_appFriends), null);
			else if (path == "me/invitable_friends")
				result = new FBResult(ListJson(s_invitableFriends), null);
			else
				result = new FBResult(null, "Unknown path components: /" + path);
			if (callback != null)
				callback(result);
		});
	}

	/// <summary>
	/// The app request dialog. The test user sends it to the given recipients, or, when none are given,
	/// to the invitable friends (those that the usual "app_non_users" filter offers); what it sends is printed.
	/// </summary>
	public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, Action<FBResult> callback)
	{
		PlayerLoop.NextFrame(() =>
		{
			FBResult result;
			if (!IsLoggedIn)
			{
				result = new FBResult(null, "User is not logged in");
			}
			else
			{
				List<string> recipients = new List<string>();
				if (to != null && to.Length > 0)
				{
					recipients.AddRange(to);
				}
				else
				{
					for (int i = 0; i < s_invitableFriends.GetLength(0); ++i)
						recipients.Add(s_invitableFriends[i, 0]);
				}
				if (excludeIds != null)
					recipients.RemoveAll(id => Array.IndexOf(excludeIds, id) >= 0);
				if (maxRecipients.HasValue && recipients.Count > maxRecipients.Value)
					recipients.RemoveRange(maxRecipients.Value, recipients.Count - maxRecipients.Value);

				StringBuilder json = new StringBuilder();
				json.Append("{\"request\":\"").Append(++s_requestCount).Append("\",\"to\":[");
				for (int i = 0; i < recipients.Count; ++i)
					json.Append(i > 0 ? "," : string.Empty).Append('"').Append(Escape(recipients[i])).Append('"');
				json.Append("]}");
				result = new FBResult(json.ToString(), null);
				Debug.Log("FB.AppRequest \"" + message + "\" (" + title + ") sent: " + json);
			}
			if (callback != null)
				callback(result);
		});
	}

	static string MeJson()
	{
		return "{\"id\":\"" + TestUserId + "\",\"name\":\"" + TestUserName + "\",\"email\":\"test.user@example.com\","
			+ "\"first_name\":\"Test\",\"last_name\":\"User\",\"gender\":\"\",\"link\":\"\",\"locale\":\"en_US\",\"verified\":true}";
	}

	static string ListJson(string[,] friends)
	{
		StringBuilder json = new StringBuilder("{\"data\":[");
		for (int i = 0; i < friends.GetLength(0); ++i)
		{
			json.Append(i > 0 ? "," : string.Empty)
				.Append("{\"id\":\"").Append(Escape(friends[i, 0]))
				.Append("\",\"name\":\"").Append(Escape(friends[i, 1])).Append("\"}");
		}
		return json.Append("]}").ToString();
	}

	static string Escape(string text)
	{
		return (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
	}
}
