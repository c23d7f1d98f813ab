/*
 * Turns each public call into one HTTP request. url joins the configured base with the route, form
 * or the query string adds auth_token, and get or post wrap the result in a WWW that send hands to
 * answer. answer runs as a coroutine on one Server component made on first use. It waits for the
 * download, drops the result if CancelAllRequests ran since sending, and otherwise calls the
 * success or failed callback the public method passed. Those callbacks only raise static events,
 * so every subscriber to a pair hears each answer, whichever screen sent the request; instance and
 * generation are shared by all requests.
 */
using UnityEngine;
using System;
using System.Collections;
using MiniJSON;

/// <summary>
/// The game's REST client. Each static call sends one request, signed with the authentication
/// token, from a coroutine of a hidden object kept across scenes; the answer raises the call's
/// success event with the response body, or its failed event with the server's "errors" text (else
/// the WWW error). A 401 to a request signed with the player's token marks the session lost, so
/// MenuLogin warns at its next start. The routes are listed in stubs/GameServer/Program.cs.
/// </summary>
public class Server : MonoBehaviour
{
	/// <summary>
	/// Each request raises at most one event of its pair, from answer's coroutine; ?.Invoke skips
	/// an event with no handlers, so an answer nobody listens for is simply dropped.
	/// </summary>
	public static event Action<string> registerSuccessEvent, registerFailedEvent;
	public static event Action<string> loginSuccessEvent, loginFailedEvent;
	public static event Action<string> linkWithFacebookSuccessEvent, linkWithFacebookFailedEvent;
	public static event Action<string> resetPasswordSuccess, resetPasswordFailed;
	public static event Action<string> putProfileSuccessEvent, putProfileFailedEvent;
	public static event Action<string> getChampionshipsSuccess, getChampionshipsFailed;
	public static event Action<string> getAcademicChallengesSuccessEvent, getAcademicChallengesFailedEvent;
	public static event Action<string> getTournamentsSuccessEvent, getTournamentsFailedEvent;
	public static event Action<string> deleteTournamentSuccess;
	public static event Action<string> searchUserSuccessEvent, searchUserFailedEvent;
	public static event Action<string> getFriendsSuccessEvent, getFriendsFailedEvent;
	public static event Action<string> postFriendSuccess, postFriendFailed;
	public static event Action<string> deleteFriendSuccess, deleteFriendFailed;
	public static event Action<string> getChatMessagesSuccess, getChatMessagesFailed;
	public static event Action<string> postChatMessageSuccess, postChatMessageFailed;
	public static event Action<string> getLevelTestQuestionsSuccessEvent, getLevelTestQuestionsFailedEvent;
	public static event Action<string> getRankingSuccess, getRankingFailed;
	public static event Action<string> getTrophiesSuccess, getTrophiesFailed;
	public static event Action<string> getShopInventorySuccess, getShopInventoryFailed;
	public static event Action<string> getCoinListSuccess, getCoinListFailed;
	public static event Action<string> getPremiumListSuccess, getPremiumListFailed;
	public static event Action<string> registerPurchaseSuccess, registerPurchaseFailed;

	/// <summary>
	/// Made by send on the first request and kept with DontDestroyOnLoad, so coroutines still
	/// waiting keep running through scene loads.
	/// </summary>
	private static Server instance;
	// Bumped by CancelAllRequests; answers to requests of an older generation raise nothing.
	private static int generation;

	public static void Register()
	{
		// Unsigned, so a 401 here does not set a forced-login flag; the form still carries
		// whatever auth_token User holds.
		post("users", form("name", User.getName(), "email", User.getEmail(), "password", User.getPassword()),
			r => registerSuccessEvent?.Invoke(r), e => registerFailedEvent?.Invoke(e), false);
	}

	public static void Login()
	{
		// A stored Facebook token wins over e-mail and password; only one of the two credential
		// sets is sent.
		WWWForm f = User.hasFBAccessToken() ? form("access_token", User.getFbAccessToken(), "provider", "facebook")
			: form("email", User.getEmail(), "password", User.getPassword());
		// Unsigned as well, so a rejected password only raises loginFailedEvent.
		post("users/sign_in", f, loggedIn, e => loginFailedEvent?.Invoke(e), false);
	}

	/// <summary>
	/// The academy, classroom and teacher flag come only with the login, so they are kept here
	/// before the screens hear of it.
	/// </summary>
	private static void loggedIn(string result)
	{
		// The casts expect a user object with academy and classroom as strings and teacher as a
		// boolean; if a cast throws, loginSuccessEvent is not raised.
		IDictionary user = (IDictionary)((IDictionary)Json.Deserialize(result))["user"];
		User.setAcademy((string)user["academy"]);
		User.setClassroom((string)user["classroom"]);
		User.setTeacher((bool)user["teacher"]);
		loginSuccessEvent?.Invoke(result);
	}

	public static void linkWithFacebook()
	{
		post("users/facebook", form("access_token", User.getFbAccessToken()),
			r => linkWithFacebookSuccessEvent?.Invoke(r), e => linkWithFacebookFailedEvent?.Invoke(e));
	}

	public static void ResetPassword(string email)
	{
		post("users/password", form("email", email), r => resetPasswordSuccess?.Invoke(r), e => resetPasswordFailed?.Invoke(e), false);
	}

	public static void PutProfile()
	{
		// _method=PUT makes the server treat this POST as a PUT; color, mark and level reach the
		// form as text through form's concatenation.
		post("profile", form("_method", "PUT", "name", User.getName(), "color", User.getAvatarColorSet(), "mark", User.getAvatarMark(), "level", User.getLevel()),
			r => putProfileSuccessEvent?.Invoke(r), e => putProfileFailedEvent?.Invoke(e));
	}

	public static void GetChampionships()
	{
		get("championships", r => getChampionshipsSuccess?.Invoke(r), e => getChampionshipsFailed?.Invoke(e));
	}

	public static void GetAcademicChallenges()
	{
		get("academic_challenges", r => getAcademicChallengesSuccessEvent?.Invoke(r), e => getAcademicChallengesFailedEvent?.Invoke(e));
	}

	public static void GetTournaments()
	{
		get("tournaments", r => getTournamentsSuccessEvent?.Invoke(r), e => getTournamentsFailedEvent?.Invoke(e));
	}

	public static void SearchUser(string name)
	{
		// Only forwards to the search by name.
		SearchUserByName(name);
	}

	public static void SearchUserByName(string name)
	{
		// Escaping keeps spaces or an & in the name from splitting the query string.
		searchUsers("users/search?name=" + Uri.EscapeDataString(name));
	}

	public static void SearchUserByID(string id)
	{
		searchUsers("users/search?id=" + Uri.EscapeDataString(id));
	}

	public static void SearchBestUser()
	{
		// Takes no parameter; the server picks the user.
		searchUsers("users/best");
	}

	private static void searchUsers(string path)
	{
		get(path, r => searchUserSuccessEvent?.Invoke(r), e => searchUserFailedEvent?.Invoke(e));
	}

	/// <summary>
	/// includeMe is sent as 1 or 0.
	/// </summary>
	public static void GetFriends(bool includeMe)
	{
		get("friends?include_me=" + (includeMe ? 1 : 0), r => getFriendsSuccessEvent?.Invoke(r), e => getFriendsFailedEvent?.Invoke(e));
	}

	/// <summary>
	/// Raises the friends events, so one pair of handlers receives both friends and classmates
	/// lists.
	/// </summary>
	public static void GetClassMates()
	{
		get("classmates", r => getFriendsSuccessEvent?.Invoke(r), e => getFriendsFailedEvent?.Invoke(e));
	}

	public static void PostFriend(int userId)
	{
		post("friends", form("friend_id", userId), r => postFriendSuccess?.Invoke(r), e => postFriendFailed?.Invoke(e));
	}

	public static void DeleteFriend(int userId)
	{
		// _method=DELETE turns this POST into a delete of friends/userId.
		post("friends/" + userId, form("_method", "DELETE"), r => deleteFriendSuccess?.Invoke(r), e => deleteFriendFailed?.Invoke(e));
	}

	public static void GetChatMessages(string userId)
	{
		get("messages?user_id=" + Uri.EscapeDataString(userId), r => getChatMessagesSuccess?.Invoke(r), e => getChatMessagesFailed?.Invoke(e));
	}

	public static void PostChatMessage(string userId, string text)
	{
		post("messages", form("user_id", userId, "body", text), r => postChatMessageSuccess?.Invoke(r), e => postChatMessageFailed?.Invoke(e));
	}

	public static void GetLevelTestQuestions()
	{
		get("level_test_questions", r => getLevelTestQuestionsSuccessEvent?.Invoke(r), e => getLevelTestQuestionsFailedEvent?.Invoke(e));
	}

	public static void getRanking(string type, string period)
	{
		get("ranking?type=" + type + "&period=" + period, r => getRankingSuccess?.Invoke(r), e => getRankingFailed?.Invoke(e));
	}

	public static void GetTrophies()
	{
		get("trophies", r => getTrophiesSuccess?.Invoke(r), e => getTrophiesFailed?.Invoke(e));
	}

	public static void getShopInventory()
	{
		get("shop/inventory", r => getShopInventorySuccess?.Invoke(r), e => getShopInventoryFailed?.Invoke(e));
	}

	public static void getCoinList()
	{
		get("shop/coins", r => getCoinListSuccess?.Invoke(r), e => getCoinListFailed?.Invoke(e));
	}

	public static void getPremiumList()
	{
		get("shop/premium", r => getPremiumListSuccess?.Invoke(r), e => getPremiumListFailed?.Invoke(e));
	}

	public static void registerPurchase(string receipt, string signature, int productId)
	{
		// productId becomes text in the form, e.g. 7 is sent as "7".
		post("purchases", form("receipt", receipt, "signature", signature, "product_id", productId),
			r => registerPurchaseSuccess?.Invoke(r), e => registerPurchaseFailed?.Invoke(e));
	}

	public static void CancelAllRequests()
	{
		// Requests in flight are not stopped; answer compares the generation it captured and,
		// finding it older, calls neither callback.
		generation++;
	}

	//
	// Requests
	//

	/// <summary>
	/// GAME_SERVER_URL, else the "ServerUrl" preference, else the local stand-in's default port.
	/// </summary>
	private static string url(string path)
	{
		// Read on every request, so a changed variable or preference applies from the next call.
		string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		if (string.IsNullOrEmpty(server))
		{
			server = PlayerPrefs.GetString("ServerUrl", "http://127.0.0.1:5050/");
		}
		return server.TrimEnd('/') + "/" + path;
	}

	/// <summary>
	/// Name/value pairs in turn, plus the authentication token.
	/// </summary>
	private static WWWForm form(params object[] fields)
	{
		WWWForm f = new WWWForm();
		// Expects name/value pairs, so the count must be even; an odd count makes fields[i + 1]
		// run past the array and throw.
		for (int i = 0; i < fields.Length; i += 2)
		{
			// Concatenating with "" turns any value into text, e.g. int 42 into "42".
			f.AddField((string)fields[i], "" + fields[i + 1]);
		}
		// Added to every form, the unsigned ones included.
		f.AddField("auth_token", User.getAuthenticationToken());
		return f;
	}

	private static void get(string path, Action<string> success, Action<string> failed)
	{
		// The token follows ? or &, depending on whether path already has a query:
		// friends?include_me=1 becomes .../friends?include_me=1&auth_token=...
		send(new WWW(url(path) + (path.Contains("?") ? "&" : "?") + "auth_token=" + Uri.EscapeDataString(User.getAuthenticationToken())), success, failed);
	}

	/// <summary>
	/// signed is false for the calls made before there is a session (register, login, password
	/// reset), whose 401 means a wrong password.
	/// </summary>
	private static void post(string path, WWWForm f, Action<string> success, Action<string> failed, bool signed = true)
	{
		send(new WWW(url(path), f), success, failed, signed);
	}

	private static void send(WWW www, Action<string> success, Action<string> failed, bool signed = true)
	{
		// The first request of the run creates the holder; later ones reuse it.
		if (instance == null)
		{
			GameObject holder = new GameObject("Server");
			DontDestroyOnLoad(holder);
			instance = holder.AddComponent<Server>();
		}
		// generation is read here, at send time, and travels with the coroutine as sentIn.
		instance.StartCoroutine(instance.answer(www, generation, success, failed, signed));
	}

	private IEnumerator answer(WWW www, int sentIn, Action<string> success, Action<string> failed, bool signed)
	{
		// Polls once per frame until the download ends, with or without an error.
		while (!www.isDone)
		{
			yield return null;
		}
		// Checked only after the wait, so a cancel made while the request was pending still
		// silences it.
		if (sentIn != generation)
		{
			yield break;
		}
		if (www.error == null)
		{
			success(www.text);
		}
		else
		{
			// The error text is checked for a leading 401; the flag set depends on whether the
			// session came from Facebook.
			if (signed && www.error.StartsWith("401"))
			{
				PlayerPrefs.SetInt(User.hasFBAccessToken() ? "FacebookForceLogin" : "ForceLogin", 1);
			}
			// as yields null when the body does not parse to a JSON object, and then the WWW error
			// text is passed to failed instead.
			IDictionary body = Json.Deserialize(www.text) as IDictionary;
			failed(body != null && body["errors"] is string ? (string)body["errors"] : www.error);
		}
	}
}
