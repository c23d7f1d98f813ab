// Stands in for the Facebook sign-in plug-in: a local session with a made-up token and an in-memory friends graph.
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 67
namespace Prime31
{
	public enum HTTPVerb
	{
		GET,
		POST
	}

	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action reauthorizationSucceededEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<P31Error> reauthorizationFailedEvent;
		public static event Action<P31Error> dialogFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;

		internal static void sessionOpened() => sessionOpenedEvent?.Invoke();
		internal static void reauthorizationSucceeded() => reauthorizationSucceededEvent?.Invoke();
		internal static void dialogCompletedWithUrl(string url) => dialogCompletedWithUrlEvent?.Invoke(url);
	}

	public static class FacebookCombo
	{
		static string accessToken = string.Empty;
		internal static List<string> grantedPermissions = new List<string>();

		// Opens a session with a new token; only read permissions asked for later are granted.
		public static void login()
		{
			accessToken = "EAA" + Guid.NewGuid().ToString("N");
			grantedPermissions.Clear();
			FacebookManager.sessionOpened();
		}

		public static string getAccessToken()
		{
			return accessToken;
		}

		public static void logout()
		{
			accessToken = string.Empty;
			grantedPermissions.Clear();
		}

		public static void reauthorizeWithReadPermissions(string[] permissions)
		{
			grantedPermissions.AddRange(permissions);
			FacebookManager.reauthorizationSucceeded();
		}

		public static void showDialog(string dialog, Dictionary<string, string> parameters)
		{
			Debug.Log("Facebook dialog " + dialog + " completed");
			FacebookManager.dialogCompletedWithUrl("fbconnect://success?id=" + Guid.NewGuid().ToString("N"));
		}
	}

	public class Facebook
	{
		public static Facebook instance = new Facebook();
		// The player's Facebook friends; starts empty, a test may add some.
		public static List<(string name, string id)> friends = new List<(string name, string id)>();

		// Answers at once: error text, or an object of "data" (a list of dictionaries) like the graph's JSON.
		public void graphRequest(string path, HTTPVerb verb, Action<string, object> completionHandler)
		{
			if (FacebookCombo.getAccessToken().Length == 0)
			{
				completionHandler("An active access token must be used", null);
				return;
			}
			List<object> data = new List<object>();
			if (path == "v2.1/me/permissions/user_friends")
			{
				if (FacebookCombo.grantedPermissions.Contains("user_friends"))
				{
					data.Add(new Dictionary<string, object> { { "permission", "user_friends" }, { "status", "granted" } });
				}
			}
			else if (path == "v2.1/me/friends")
			{
				foreach ((string name, string id) friend in friends)
				{
					data.Add(new Dictionary<string, object> { { "name", friend.name }, { "id", friend.id } });
				}
			}
			else
			{
				completionHandler("Unknown graph path " + path, null);
				return;
			}
			completionHandler(null, new Dictionary<string, object> { { "data", data } });
		}
	}
}
