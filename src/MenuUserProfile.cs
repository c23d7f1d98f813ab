/*
 * Shows one user's profile screen. The user record comes from a scene object named "userData" and
 * is refreshed by a server search by ID. The reply fills the name, picture, won/lost stats and
 * avatar, and then the hidden panel slides into view. Loading stays on from Awake until fillData
 * or an error popup turns it off. Search handlers are hooked in OnEnable and unhooked in
 * OnDisable. Friend add/remove handlers are hooked per toggle and dropped after the first reply or
 * on destroy. Back, Escape or confirming an error popup removes the "userData" object and loads
 * the scene saved under "BackToScene".
 */
using UnityEngine;
using System;
using System.Collections;

public class MenuUserProfile : MonoBehaviour {

	public Transform innerPanel;
	
	public GameObject configAvatarButton;
	public GameObject addFriendButton;
	public GameObject chatButton;
	
	public GameObject infoPanel;
	public GameObject gamesPanel;
	public GameObject avatarPanel;
	/// <summary>
	/// Added to the y of both the games and the avatar panel on one's own profile, where the
	/// add-friend and chat buttons are hidden.
	/// </summary>
	public float gamesAndAvatarOffsetY;
	
	public UIDraggablePanel scrollPanel;
	
	// Header
	public UILabel title;
	public UILabel subtitle;
	
	// User info
	public UILabel NameLabel;
	public WebImageDisplay FacebookPicture;
	
	// Games
	public UISprite WonPercentage;
	public UILabel Won;
	public UILabel Lost;
	public UILabel Total;
	
	// Avatar
	public Avatar avatar;
	/// <summary>
	/// Set from the search reply's "following" flag and flipped by each successful add or remove;
	/// it decides which of the two calls ToggleFriend makes.
	/// </summary>
	bool isFriend;
	
	/// <summary>
	/// Null until Start finds it; the search reply writes its fields, and fillData, ShowContent and
	/// ToggleFriend read them.
	/// </summary>
	private UserData userData;
	private string backToScene = string.Empty;
	
	void Awake() {
		Utils.setLoading(true);
		
		NGUITools.SetActive(infoPanel, false);
		
		Vector3 localPos = innerPanel.localPosition;
		// Parks the panel off to the side at x = 2000 so nothing shows until ShowContent moves it
		// back to x = 0.
		localPos.x = 2000;
		innerPanel.localPosition = localPos;
	}
	
	// Use this for initialization
	void Start () {
		if(GoogleAnalytics.instance) {
			GoogleAnalytics.instance.LogScreen("UserProfile");
		}
		// Read here because Back deletes the key before leaving; falls back to "MenuHome" when the
		// key is absent.
		backToScene = PlayerPrefs.GetString("BackToScene", "MenuHome");
		
		userData = null;
		GameObject gameData = GameObject.Find("userData");
		if(gameData != null) {
			// Only element 0 is read; if the object is missing, userData stays null and the
			// not-found popup is shown instead of a search.
			userData = gameData.GetComponent<UserDataList>().elements[0];
		}
		
		if(userData == null) {
			Utils.setLoading(false);
			// The "userNotFound" token comes back through onYes, which calls Back.
			Utils.showPopUp(gameObject, "Panel", "userNotFound", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("SearchUserNotFound"), false);
			return;
		}
		
		// The reply arrives through onSearchUserSuccess or onSearchUserFailed, which OnEnable
		// hooked before Start ran.
		Server.SearchUserByID(userData.UserID);
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Back();
		}
	}
	
	void OnEnable() {
		Server.searchUserSuccessEvent += onSearchUserSuccess;
		Server.searchUserFailedEvent += onSearchUserFailed;
	}
	
	void OnDisable() {
		Server.searchUserSuccessEvent -= onSearchUserSuccess;
		Server.searchUserFailedEvent -= onSearchUserFailed;
		
	}
	
	void OnDestroy() {
		// A friend request still pending when the screen goes must not call it back.
		Server.postFriendSuccess -= FriendSuccess;
		Server.postFriendFailed -= FriendFailed;
		Server.deleteFriendSuccess -= FriendSuccess;
		Server.deleteFriendFailed -= FriendFailed;
	}
	
	void onSearchUserSuccess(string result) {
		// The reply is a JSON array; only its first entry is used, and an empty array is handled
		// like a user not found.
		IList friendsList =  (IList)MiniJSON.Json.Deserialize(result);
		
		if(friendsList.Count < 1) {
			Utils.setLoading(false);
			Utils.showPopUp(gameObject, "Panel", "searchUserFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("SearchUserNotFound"), false);
			return;
		}
		
		IDictionary friendDictionary = (IDictionary)friendsList[0];
		
		isFriend = (bool)friendDictionary["following"];
		
		// The id goes through int and back to string, so a JSON number such as 42 becomes "42",
		// the form compared with User.getID() and parsed by ToggleFriend.
		userData.UserID = "" + Convert.ToInt32(friendDictionary["id"]);
		userData.FacebookID = (string)friendDictionary["uid"];
		userData.Name = (string)friendDictionary["name"];
		userData.ColorSet = Convert.ToInt32(friendDictionary["color"]);
		userData.Mark = Convert.ToInt32(friendDictionary["mark"]);
		userData.Level = Convert.ToInt32(friendDictionary["level"]);
		userData.Provider = (string)friendDictionary["provider"];
		userData.ReadingPercentage = Convert.ToInt32(friendDictionary["reading"]);
		userData.WritingPercentage = Convert.ToInt32(friendDictionary["writing"]);
		userData.ListeningPercentage = Convert.ToInt32(friendDictionary["listening"]);
		userData.School = string.Empty;
		
		// School stays empty unless the user has at least one classroom, in which case the first
		// classroom's name is used.
		IList classrooms = (IList)friendDictionary["classrooms"];
		if(classrooms != null && classrooms.Count > 0) {
			IDictionary dict = (IDictionary)classrooms[0];
			userData.School = (string)dict["name"];
		}
		
		userData.GamesWon = Convert.ToInt32(friendDictionary["games_won"]);
		userData.GamesLost = Convert.ToInt32(friendDictionary["games_lost"]);
		
		fillData();
	}
	
	void onSearchUserFailed(string errors) {
		Utils.setLoading(false);
		Utils.showPopUp(gameObject, "Panel", "searchUserFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}
	
	void fillData() {
		// One's own profile gets its own title texts, and ShowContent then hides the friend and
		// chat buttons.
		bool isMyData = userData.UserID == User.getID();
		if(isMyData) {
			// TITLE
			title.text = Localization.instance.Get("MenuUserProfileMineTitle");
			subtitle.text = Localization.instance.Get("MenuUserProfileMineSubtitle");
		}
		else {
			// TITLE
			title.text = Localization.instance.Get("MenuUserProfileTitle");
			subtitle.text = Localization.instance.Get("MenuUserProfileSubtitle");
		}

		// Info
		NameLabel.text = userData.Name;
		
		if(userData.IsFacebook()) {
			// The picture is only requested when IsFacebook holds; otherwise the image URL is left
			// as it was.
			FacebookPicture.imageUrl = "http://graph.facebook.com/" + userData.FacebookID + "/picture?width=136&height=136";
		}
		
		// Games
		int gamesTotal = userData.GamesWon + userData.GamesLost;
		// Fraction of games won, with zero games giving 0; for example, 3 won and 1 lost fills 3 /
		// 4 = 0.75.
		WonPercentage.fillAmount = gamesTotal > 0 ? (float)userData.GamesWon / gamesTotal : 0.0f;
		
		Won.text = "" + userData.GamesWon;
		Lost.text = "" + userData.GamesLost;
		Total.text = "" + gamesTotal;
		
		// Avatar
		AvatarColorSet colorSet = Utils.getAvatarColorSet(userData.ColorSet);
		avatar.primaryColor = colorSet.primaryColor;
		avatar.markIndex = userData.Mark;
		
		// Color and mark are set first so the refresh draws the loaded look.
		avatar.RefreshNow();
		
		// Show
		ShowContent();
		Utils.setLoading(false);
	}
	
	void ShowContent() {
		Vector3 pos = innerPanel.localPosition;
		pos.x = 0;
		innerPanel.localPosition = pos;
		
		NGUITools.SetActive(infoPanel, true);
		
		bool isMyData = userData.UserID == User.getID();
		if(isMyData) {
			NGUITools.SetActive(addFriendButton, false);
			NGUITools.SetActive(chatButton, false);
			
			Vector3 avatarPos = avatarPanel.transform.localPosition;
			// Both panels move by the same offset into the space the hidden buttons leave.
			avatarPos.y += gamesAndAvatarOffsetY;
			avatarPanel.transform.localPosition = avatarPos;
			
			Vector3 gamesPos = gamesPanel.transform.localPosition;
			gamesPos.y += gamesAndAvatarOffsetY;
			gamesPanel.transform.localPosition = gamesPos;
		}
		else {
			RefreshFriendButton();
			
			// Another user's avatar can't be configured, so the button stops taking clicks and its
			// subtitle is hidden.
			configAvatarButton.collider.enabled = false;
			NGUITools.SetActive(configAvatarButton.transform.Find("Subtitle").gameObject, false);
		}

		// After the layout changes the scroll view is reset, and any SpringPanel left on it is
		// removed at once.
		scrollPanel.repositionClipping = true;
		scrollPanel.ResetPosition();
		SpringPanel s = scrollPanel.GetComponent<SpringPanel>();
		if(s != null) {
			DestroyImmediate(s);
		}
	}
	
	void RefreshFriendButton() {
		if(isFriend) {
			// The icon shows remove when already a friend and add otherwise, with the title label
			// to match.
			NGUITools.SetActive(addFriendButton.transform.Find("Icon/add").gameObject, false);
			NGUITools.SetActive(addFriendButton.transform.Find("Icon/remove").gameObject, true);
			
			// titulo
			addFriendButton.transform.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("MenuUserProfileFriend");
		}
		else {
			NGUITools.SetActive(addFriendButton.transform.Find("Icon/add").gameObject, true);
			NGUITools.SetActive(addFriendButton.transform.Find("Icon/remove").gameObject, false);
			
			// titulo
			addFriendButton.transform.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("MenuUserProfileNotFriend");
		}
	}
	
	/// <summary>
	/// Called with the token given to showPopUp; both the not-found and the search-failed popups
	/// lead back to the previous scene.
	/// </summary>
	public void onYes(string token) {
		if(token.Equals("userNotFound")) {
			Back();
		}
		
		else if(token.Equals("searchUserFailed")) {
			Back();
		}
	}
	
	public void ShowAvatarConfig() {
		// Tells the avatar screen which scene to return to.
		PlayerPrefs.SetString("AvatarNextScene", "MenuUserProfile");
		
		Utils.setLoading(true);
		
		NGUITools.SetActive(infoPanel, false);
		
		// The info panel is hidden and loading shown while LoadDelayed waits before switching to
		// the avatar scene.
		StartCoroutine("LoadDelayed", "MenuAvatar");
	}
	
	public void ShowChat() {
		PlayerPrefs.SetString("ChatBackScene", "MenuUserProfile");
		
		StartCoroutine("LoadDelayed", "MenuChat");
	}
	
	/// <summary>
	/// Both add and delete events are hooked for every toggle; the success and failure handlers
	/// unhook all four. Unhooking them first keeps one hook each when a second tap comes before the
	/// reply, so only the first reply flips the state.
	/// </summary>
	public void ToggleFriend() {
		Server.postFriendSuccess -= FriendSuccess;
		Server.postFriendFailed -= FriendFailed;
		Server.deleteFriendSuccess -= FriendSuccess;
		Server.deleteFriendFailed -= FriendFailed;
		
		Server.postFriendSuccess += FriendSuccess;
		Server.postFriendFailed += FriendFailed;
		
		Server.deleteFriendSuccess += FriendSuccess;
		Server.deleteFriendFailed += FriendFailed;
		
		if(isFriend) {
			// UserID holds the decimal string written in onSearchUserSuccess, so int.Parse reads
			// it back.
			Server.DeleteFriend(int.Parse(userData.UserID));
		}
		else {
			Server.PostFriend(int.Parse(userData.UserID));
		}
	}
	
	void FriendSuccess(string result) {
		Server.postFriendSuccess -= FriendSuccess;
		Server.postFriendFailed -= FriendFailed;
		
		Server.deleteFriendSuccess -= FriendSuccess;
		Server.deleteFriendFailed -= FriendFailed;
		
		// One handler serves both add and delete, so success just flips the stored state and
		// redraws the button.
		isFriend = !isFriend;
		RefreshFriendButton();
	}
	
	void FriendFailed(string errors) {
		Server.postFriendSuccess -= FriendSuccess;
		Server.postFriendFailed -= FriendFailed;
		
		Server.deleteFriendSuccess -= FriendSuccess;
		Server.deleteFriendFailed -= FriendFailed;
		
		// The friend state is left unchanged on failure; the same popup token is used for a failed
		// add or remove.
		Utils.showPopUp(gameObject, "Panel", "removeFriendError", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}
	
	public void Back() {
		PlayerPrefs.DeleteKey("BackToScene");
		
		NGUITools.SetActive(FacebookPicture.gameObject, false);
		
		// remover os dados do usuario
		GameObject userDataPref = GameObject.Find("userData");
		if(userDataPref != null) {
			// Destroying the object drops the record, so the next screen that looks for "userData"
			// finds none.
			DestroyImmediate(userDataPref);
		}
		
		NGUITools.SetActive(infoPanel, false);
		Utils.setLoading(true);
		
		StartCoroutine("LoadDelayed", backToScene);
	}
	
	IEnumerator LoadDelayed(string scene) {
		// Waits 0.2 seconds of scaled time, then replaces the current scene with the named one.
		yield return new WaitForSeconds(0.2f);
		Application.LoadLevel(scene);
	}
}
