// Stands in for the Twitter sign-in plug-in: the login dialog always succeeds and every status post finishes.
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 67
namespace Prime31
{
	public static class TwitterManager
	{
		public static event Action<string> loginSucceededEvent;
		public static event Action<string> loginFailedEvent;
		public static event Action<object> requestDidFinishEvent;
		public static event Action<string> requestDidFailEvent;

		internal static void loginSucceeded(string username) => loginSucceededEvent?.Invoke(username);
		internal static void requestDidFinish(object result) => requestDidFinishEvent?.Invoke(result);
	}

	public static class TwitterCombo
	{
		static bool loggedIn;

		public static bool isLoggedIn()
		{
			return loggedIn;
		}

		public static void showLoginDialog()
		{
			loggedIn = true;
			// No dialog appears: success fires before this call returns, always with the username
			// "player".
			TwitterManager.loginSucceeded("player");
		}

		public static void postStatusUpdate(string status)
		{
			Debug.Log("Twitter status posted: " + status);
			TwitterManager.requestDidFinish(new Dictionary<string, object> { { "text", status } });
		}
	}
}
