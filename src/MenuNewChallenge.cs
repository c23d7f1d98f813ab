using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Menu for choosing an opponent type; every path except single player is capped by the active
/// tournament count.
/// </summary>
public class MenuNewChallenge : MonoBehaviour
{
	public ExpandGridToFit expandableGrid; // prep scene
	public GameObject[] academicElements; // prep scene
	
	void Start()
	{
        // Marks the home new game tutorial as seen once this menu has opened.
        PlayerPrefs.SetInt("TutorialHomeNewGame", 1);
		
		// Check if classroom thingies have to be removed
		bool isPaidUser = User.getAcademy() != string.Empty;
		
		if (!isPaidUser)
		{
			// Destroyed back to front; an empty academy string counts as a non paying user.
			for (int i=academicElements.Length-1; i>=0; i--) {
				DestroyImmediate(academicElements[i]);
			}
			
			// Reposition
			expandableGrid.GetComponent<UIGrid>().Reposition();
		}
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{ 
			Back();
		}
	}

	
	// Button events
	public void Facebook()
	{
		if (Utils.activeTournaments >= Utils.maxActiveTournamentsForPremium)
		{
			Utils.showPopUp(gameObject, "Panel", "maxActiveTournaments", "ico_warning",
				Localization.instance.Get("PopUpTitleWarning"),
				Localization.instance.Get("PopUpMaxTournamentsPremiumText"),
				false);
		}
		else
		{			
			// Check if the user is logged in facebook
			if (User.hasFBAccessToken())
			{
				Utils.setLoading(true);
				PlayerPrefs.SetInt("FacebookFriends", 1);
				// The friends list scene reads FacebookFriends to choose between Facebook friends
				// and game friends.
				StartCoroutine("LoadDelayed", "MenuFriendsList");
			}
			else 
			{
				// Tell the user he/she has to login with facebook account
				Utils.showPopUp(gameObject, "Panel", "noFacebookAccount", "ico_warning",
					Localization.instance.Get("PopUpTitleWarning"),
					Localization.instance.Get("noFacebookAccount"),
					false);
			}
		}
	}
	
	public void Friends()
	{
		if (Utils.activeTournaments >= Utils.maxActiveTournamentsForPremium)
		{
			Utils.showPopUp(gameObject, "Panel", "maxActiveTournaments", "ico_warning",
				Localization.instance.Get("PopUpTitleWarning"),
				Localization.instance.Get("PopUpMaxTournamentsPremiumText"),
				false);
		}
		else
		{
			Utils.setLoading(true);
			PlayerPrefs.SetInt("FacebookFriends", 0);
			StartCoroutine("LoadDelayed", "MenuFriendsList");
		}
	}
	
	/// <summary>
	/// No tournament cap here, and ClassMates is set to 1 without being cleared by the other
	/// buttons.
	/// </summary>
	public void Class()
	{
		Utils.setLoading(true);
		PlayerPrefs.SetInt("FacebookFriends", 0);
		PlayerPrefs.SetInt("ClassMates", 1);
		StartCoroutine("LoadDelayed", "MenuFriendsList");
	}
	
	public void Users()
	{
		if (Utils.activeTournaments >= Utils.maxActiveTournamentsForPremium)
		{
			Utils.showPopUp(gameObject, "Panel", "maxActiveTournaments", "ico_warning",
				Localization.instance.Get("PopUpTitleWarning"),
				Localization.instance.Get("PopUpMaxTournamentsPremiumText"),
				false);
		}
		else
		{
			Utils.showSearchUserPopUp();
		}
	}
	
	public void Best()
	{
		if (Utils.activeTournaments >= Utils.maxActiveTournamentsForPremium)
		{
			Utils.showPopUp(gameObject, "Panel", "maxActiveTournaments", "ico_warning",
				Localization.instance.Get("PopUpTitleWarning"),
				Localization.instance.Get("PopUpMaxTournamentsPremiumText"),
				false);
		}
		else
		{
			// Flag left for the next scene to know the opponent came from best match; results
			// arrive through onSearchUserSuccess.
			PlayerPrefs.SetInt("BestMatch", 1);
			Utils.setLoading(true);
			Server.SearchBestUser();
		}
	}
	
	public void Single()
	{
		Utils.setLoading(true);
		// Cleared before the new challenge object is made so it is the only one carried into the
		// countdown scene.
		Utils.ClearCacheObjects();
		
		// Create a new challenge object and set Player 1
		CreateSinglePlayerChallenge();

		StartCoroutine("LoadDelayed", "MenuChallengeCountdown");
	}
	
	
	private void CreateSinglePlayerChallenge()
	{
		// Create object
		GameObject cd = new GameObject("challengeData");
		ChallengeData data = cd.AddComponent<ChallengeData>();
		
		// Get player data and set it as player 1
		data.Player1 = User.getAsUserData();
			
		// Set academic to true to have normal duration turn and turn counts
		data.isAcademic = true;		

		
		// Kept across the scene load so the countdown scene can read it.
		DontDestroyOnLoad(cd);
	}
	
	//################################## SEARCH USER AND BEST MATCH
		
	void OnEnable()
	{
		Server.searchUserSuccessEvent += onSearchUserSuccess;
		Server.searchUserFailedEvent += onSearchUserFailed;
	}
	
	void OnDisable()
	{
		Server.searchUserSuccessEvent -= onSearchUserSuccess;
		Server.searchUserFailedEvent -= onSearchUserFailed;
	}
	
	// Search user
	void onSearchUserSuccess(string result) 
	{
		// Parse result
		IList response = (IList) Json.Deserialize(result);
		
		// Check if user count is 0
		if (response.Count < 1)
		{
			Utils.setLoading(false);
			string username = string.Empty;
			
			// Get username string
			GameObject dialog = GameObject.Find("PopUpSearchUser");
			if (dialog != null)	{
				PopUpSearchUser dialogComponent = dialog.GetComponent<PopUpSearchUser>();
				// The typed name is wrapped in an NGUI colour tag; it stays empty if the popup is
				// gone.
				username = "[f3230c]"+dialogComponent.nameInput.text+"[-]\n";
			}
			
			// Tell the user there is no user named %1
			Utils.showPopUp(gameObject, "Panel", "searchUserFailed", "ico_warning",
				Localization.instance.Get("PopUpTitleWarning"),
				username + Localization.instance.Get("SearchUserNotFound"),
				false);
		}
		else
		{			
			// Only the first match is used when several users come back.
			IDictionary user = (IDictionary) response[0];
			
			
			// Create gameobject in order to DontDestroyOnLoad and allos us to access it in other scene(s)
			UserDataList rl = new GameObject().AddComponent<UserDataList>();
			rl.gameObject.name = "userData";
			
			// Store user data into UserData object
			UserData u = new UserData();
			u.Name = (string)user["name"];
			// Id converted through int, so a non numeric id throws.
			u.UserID = string.Empty + Convert.ToInt32(user["id"]);
			u.FacebookID = (string)user["uid"];
			u.ColorSet = Convert.ToInt32(user["color"]);
			u.Mark = Convert.ToInt32(user["mark"]);
			u.Level = Convert.ToInt32(user["level"]);
			u.Provider = (string)user["provider"];
			u.ReadingPercentage = Convert.ToInt32(user["reading"]);
			u.WritingPercentage = Convert.ToInt32(user["writing"]);
			u.ListeningPercentage = Convert.ToInt32(user["listening"]);
			
			
			// Add user and prepare for challenge creation
			rl.elements.Add(u);
			// Same reason as the challenge data: MenuChallengeReady finds it by the name userData.
			DontDestroyOnLoad(rl.gameObject);
			
			// Go to challengeReady scene							
			StartCoroutine("LoadDelayed", "MenuChallengeReady");
		}
	}
	
	void onSearchUserFailed(string errors)
	{
		Utils.setLoading(false);
		
		Utils.showPopUp(gameObject, "Panel", "searchUserFailed", "ico_warning",
			Localization.instance.Get("PopUpTitleWarning"),
			errors,
			false);
	}
	
	public void onYes(string token)
	{
		if (token.Equals("searchUserFailed"))
		{
			GameObject dialog = GameObject.Find("PopUpSearchUser");
			if (dialog != null)	{
				dialog.GetComponent<PopUpSearchUser>().hideMe(false);
			}
		}
	}
	
	
	
	//
	// Back button
	//
	public void Back()
	{
		Utils.setLoading(true);
		StartCoroutine("LoadDelayed", "MenuHome");
	}
	
	private IEnumerator LoadDelayed(string scene) {
		yield return new WaitForSeconds(0.2f);
		Application.LoadLevel(scene);
	}
}
