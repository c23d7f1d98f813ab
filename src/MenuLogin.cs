/*
 * Runs the login screen. It starts a Facebook login, or opens the login and registration pop-ups,
 * and moves on to the next scene once the server accepts a login. A Facebook login goes from
 * LoginFacebook to FBsessionOpenedEvent, which stores the access token and calls Server.Login. The
 * result arrives in onLoginSuccess or onLoginFailed. Each pop-up carries a token string, and onYes
 * branches on that token when the user confirms.
 */
using UnityEngine; 
using System.Collections;
using Prime31;
using MiniJSON;

public class MenuLogin : MonoBehaviour 
{
	public FlipOnY AccountFlipper;
	/// <summary>
	/// Set only by onLoginSuccess for users holding a Facebook token and read by goToNextScene;
	/// otherwise it keeps its current value.
	/// </summary>
	private string userStatus = string.Empty;
	
	void Awake()
	{
	}
	
	void Start () 
	{
		// Session expired
		if (PlayerPrefs.GetInt("FacebookForceLogin") > 0)
		{
			// The Facebook flag is checked first, so when both flags are set only the Facebook
			// message appears. Both pop-ups use the registerFailed token, so confirming them runs
			// onYes's reopen branch, which does nothing when no PopUpRegister object exists.
			Utils.showPopUp(gameObject, "Panel", "registerFailed", "ico_warning",
				Localization.instance.Get("PopUpTitleWarning"),
				Localization.instance.Get("PopUpFacebookSessionFailed"),
				false);
		}
		else if (PlayerPrefs.GetInt("ForceLogin") > 0)
		{
			Utils.showPopUp(gameObject, "Panel", "registerFailed", "ico_warning",
				Localization.instance.Get("PopUpTitleWarning"),
				Localization.instance.Get("PopUpSessionFailed"),
				false);
		}
		
		// Both keys are removed whether or not a pop-up was shown, so each forced-login message
		// appears once per flag set.
		PlayerPrefs.DeleteKey("FacebookForceLogin");
		PlayerPrefs.DeleteKey("ForceLogin");
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{ 
			Utils.showPopUp(gameObject, "Panel", "exit", "ico_warning",
				Localization.instance.Get("PopUpTitleWarning"),
				Localization.instance.Get("ConfirmExit"),
				true);
		}
	}
		
	public void LoginFacebook()
	{
        // Flip button
		if (AccountFlipper != null)
		{
            AccountFlipper.FlipNow(0.2f, 0.0f);
        }
		
		// Loading..
		Utils.setLoading(true);
		
		// Do it!
		FacebookCombo.login();
	}
	
	public void LoginAccount()
	{
		Utils.showLoginPopUp();
	}
	
	public void CreateAccount()
	{
		Utils.showRegistrationPopUp();
	}
	
	//
	// Events subscription
	//
	
	void OnEnable()
	{
		// subscribe to all the events
		FacebookManager.sessionOpenedEvent += FBsessionOpenedEvent;
		FacebookManager.loginFailedEvent += FBloginFailedEvent;
		Server.registerSuccessEvent += onRegisterSuccess;
		Server.registerFailedEvent += onRegisterFailed;
		Server.loginSuccessEvent += onLoginSuccess;
		Server.loginFailedEvent += onLoginFailed;
	}
	
	void OnDisable()
	{
		// Removes the same six handlers OnEnable added; the events are static, so a handler left
		// attached would keep calling this component.
		FacebookManager.sessionOpenedEvent -= FBsessionOpenedEvent;
		FacebookManager.loginFailedEvent -= FBloginFailedEvent;
		Server.registerSuccessEvent -= onRegisterSuccess;
		Server.registerFailedEvent -= onRegisterFailed;
		Server.loginSuccessEvent -= onLoginSuccess;
		Server.loginFailedEvent -= onLoginFailed;
	}
	
	//
	// Register / Update profile
	//
	
	void onRegisterSuccess(string result) 
	{
		Utils.setLoading(false);
		
		Utils.showPopUp(gameObject, "Panel", "registerSuccess", "ico_ok",
			Localization.instance.Get("PopUpTitleDone"),
			Localization.instance.Get("PopUpRegistrationOK"),
			false);
	}
	
	void onRegisterFailed(string errors)
	{
		Utils.setLoading(false);
		
		// The server's error text is shown as is, and the registerFailed token makes onYes reopen
		// the registration pop-up.
		Utils.showPopUp(gameObject, "Panel", "registerFailed", "ico_warning",
			Localization.instance.Get("PopUpTitleWarning"),
			errors,
			false);
		
		// Clear cache data
		User.clear();
	}
	
	//
	// Facebook login
	//
	
	void FBsessionOpenedEvent() 
	{
		Debug.Log("Successfully logged in to Facebook");
		// The token is stored before Server.Login, and onLoginSuccess later checks
		// User.hasFBAccessToken to decide whether to read the user's status.
		User.setFbAccessToken(FacebookCombo.getAccessToken());
		
		Server.Login();
	}
	
	void FBloginFailedEvent(P31Error error)
	{
		Debug.Log("Facebook login failed: " + error);
		Utils.setLoading(false);
	}
	
	//
	// Login
	//
	
	void onLoginSuccess(string result) 
	{
		// Update user data
		User.update(result);
		
		// Check status to know if the user is pending or not
		if (User.hasFBAccessToken())
		{
			// Parse response
			IDictionary response = (IDictionary)MiniJSON.Json.Deserialize(result);
			// The response must hold a user object with a string status; a status of pending sends
			// the user to avatar creation in goToNextScene.
			IDictionary user = (IDictionary) response["user"];
			userStatus = (string)user["status"];
		}
		
		// Loading is turned on rather than off because a scene change follows.
		Utils.setLoading(true);
		goToNextScene();
	}
	
	void onLoginFailed(string errors)
	{
		Utils.setLoading(false);
		
		Utils.showPopUp(gameObject, "Panel", "loginFailed", "ico_warning",
			Localization.instance.Get("PopUpTitleWarning"),
			errors,
			false);
		
		// Clear cache data
		User.clear();
	}
	
	//
	// Callbacks
	//

	public void onYes(string token)
	{
		
		// Confirming a successful registration logs the user in at once, and onLoginSuccess
		// handles the reply.
		if (token.Equals("registerSuccess"))
		{
			Utils.setLoading(true);
			Server.Login();
		}
		else if (token.Equals("registerFailed"))
		{
			// Reopen dialog box
			GameObject dialog = GameObject.Find("PopUpRegister");
			if (dialog != null)	{
				dialog.GetComponent<PopUpRegister>().hideMe(false);
			}
		}
		else if (token.Equals("loginFailed"))
		{
			// Reopen dialog box
			GameObject dialog = GameObject.Find("PopUpLogin");
			if (dialog != null)	{
				dialog.GetComponent<PopUpLogin>().hideMe(false);
			}
		}
		else if (token.Equals("100pointsEarned"))
		{
			// Fallthrough: go to ChallengeMenu scene
			Utils.setLoading(true);
			goToNextScene();
		}
		else if (token.Equals("exit"))
		{
			Application.Quit();
		}
	}
	
	//
	// Utils
	//
	
	void goToNextScene()
	{
		
		// First time?
		if (User.getAvatarColorSet() < 0 || (userStatus != null && userStatus.Equals("pending")))
		{
			// Do not show challenge select tutorial if the user did not finish avatar creation
			PlayerPrefs.DeleteKey("TutorialChallengeSelect");
			
			// No audio tutorial
			PlayerPrefs.DeleteKey("TutorialAudio");
			
			// No jokers tutorial
			PlayerPrefs.DeleteKey("TutorialJokers");
			
			// Coroutines are started by name, so renaming LoadAvatarDelayed or LoadHomeDelayed
			// also means changing these strings.
			StartCoroutine("LoadAvatarDelayed");
		}
		else 
		{
			StartCoroutine("LoadHomeDelayed");
		}
	}
	
	IEnumerator LoadHomeDelayed() {
		yield return new WaitForSeconds(0.1f);
		Application.LoadLevel("MenuHome");
	}
	
	IEnumerator LoadAvatarDelayed() {
		yield return new WaitForSeconds(0.1f);
       	// MenuHome is recorded as the scene to open after avatar creation before MenuAvatar loads.
       	PlayerPrefs.SetString("AvatarNextScene", "MenuHome");
		Application.LoadLevel("MenuAvatar");
	}

}
