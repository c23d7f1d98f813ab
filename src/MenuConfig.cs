/*
 * Runs the settings screen: sound toggle, log off, external info links and linking the account
 * with Facebook. Start sets the sound button's side and dims the Facebook button when a token is
 * already stored. Linking runs as a chain of events hooked in OnEnable. FacebookCombo.login leads
 * to the session event, which stores the token and asks the server to link. The server's success
 * or failure event then ends the loading overlay. The sound, log off and link handlers also flip
 * the info panel back to its front.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;

public class MenuConfig : MonoBehaviour {
	
	// Referencias en el prefab
	public Transform soundButton;
	public GameObject FacebookButton;
	/// <summary>
	/// Panel that ResetInfoButton turns back to its front face.
	/// </summary>
	public FlipOnY InfoFlipper;
	
	// Inicializacion
	void Start ()  {
		if (GoogleAnalytics.instance) {
			GoogleAnalytics.instance.LogScreen( "Config" );
		}
		
		// Inicializar el estado del boton de sonido
		if(PlayerPrefs.GetInt("SoundVolume") == 0) {
			soundButton.localRotation = Quaternion.Euler(0f, 180f, 0f);
		}
		
		// With a token already stored, the button is dimmed to half alpha and its collider is
		// disabled, so it takes no clicks.
		if(User.hasFBAccessToken()) {
			UISprite fbImage = FacebookButton.transform.Find("Foreground/Sprite").GetComponent<UISprite>();
			fbImage.alpha = 0.5f;
			UILabel fbLabel = FacebookButton.transform.Find("Foreground/Label").GetComponent<UILabel>();
			fbLabel.alpha = 0.5f;
			FacebookButton.transform.Find("Foreground").collider.enabled = false;
		}
	}
	
	// Back button
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Back();
		}
	}
	
	public void SoundOff() {
		PlayerPrefs.SetInt("SoundVolume", 0);
		ResetInfoButton();
	}
	
	public void SoundOn() {
		PlayerPrefs.SetInt("SoundVolume", 1);
		ResetInfoButton();
	}
	
	public void LogOff() {
		// Nothing is logged off here; that happens only when onYes receives the LogOffConfirm
		// token.
		Utils.showPopUp(gameObject, "Panel", "LogOffConfirm", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("MenuConfigLogoffWarning"), true);
		ResetInfoButton();
	}
	
	public void Legal() {
		// The URL is looked up in the localization table, so each language can use its own
		// address.
		Application.OpenURL(Localization.instance.Get("LegalURL"));
		ResetInfoButton();
	}
	
	public void Help() {
		Application.OpenURL(Localization.instance.Get("HelpURL"));
		ResetInfoButton();
	}
	
	public void BBBWeb() {
		Application.OpenURL(Localization.instance.Get("BBBURL"));
		ResetInfoButton();
	}
	
	public void ZenmevoWeb() {
		Application.OpenURL(Localization.instance.Get("ZenmevoURL"));
		ResetInfoButton();
	}
	
	private void ResetInfoButton() {
		if(InfoFlipper != null) {
			// A y angle above 0 is treated as the flipped state, and FlipNow turns the panel back.
			if(InfoFlipper.transform.rotation.eulerAngles.y > 0f) {
				Debug.Log("Girando");
				InfoFlipper.FlipNow(0.2f, 0f);
			}
		}
	}
	
	// Link con Facebook
	public void LinkWithFacebook() {
		Utils.setLoading(true);
		FacebookCombo.login();
	}
	
	// Evento de login feliz
	void FBsessionOpenedEvent() {
		Debug.Log( "Successfully logged in to Facebook" );
		// The token is stored before the server is asked to link; onLinkWithFacebookFailed clears
		// it again.
		User.setFbAccessToken(FacebookCombo.getAccessToken());
		Server.linkWithFacebook();
	}

	// Evento de login fallido
	void FBloginFailedEvent( P31Error error ) {
		Debug.Log( "Facebook login failed: " + error );
		// A failed login only clears the overlay and leaves the button active, so the user can try
		// again.
		Utils.setLoading(false);
	}
	
	void onLinkWithFacebookSuccess (string result) {
		Utils.setLoading (false);
		// Dims the button the same way Start does when a token is already stored.
		UISprite fbImage = FacebookButton.transform.Find("Foreground/Sprite").GetComponent<UISprite>();
		fbImage.alpha = 0.5f;
		UILabel fbLabel = FacebookButton.transform.Find("Foreground/Label").GetComponent<UILabel>();
		fbLabel.alpha = 0.5f;
		FacebookButton.transform.Find("Foreground").collider.enabled = false;
	}
	
	void onLinkWithFacebookFailed (string errors) {
		Utils.setLoading (false);
		User.setFbAccessToken(string.Empty);
		Utils.showPopUp(gameObject, "Panel", "onLinkWithFacebookFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}
	
	// Asignar los eventos
	void OnEnable() {
		FacebookManager.sessionOpenedEvent += FBsessionOpenedEvent;
		FacebookManager.loginFailedEvent += FBloginFailedEvent;
		Server.linkWithFacebookSuccessEvent += onLinkWithFacebookSuccess;
		Server.linkWithFacebookFailedEvent += onLinkWithFacebookFailed;
	}
	
	void OnDisable() {
		FacebookManager.sessionOpenedEvent -= FBsessionOpenedEvent;
		FacebookManager.loginFailedEvent -= FBloginFailedEvent;
		Server.linkWithFacebookSuccessEvent -= onLinkWithFacebookSuccess;
		Server.linkWithFacebookFailedEvent -= onLinkWithFacebookFailed;
	}
	
	// Boton OK en ventana aviso
	public void onYes(string token) {
		if(token.Equals("LogOffConfirm")) {
			// Logs out of Facebook, clears the stored user data and returns to Splash after the
			// delay.
			FacebookCombo.logout();
			User.clear();
			StartCoroutine("LoadDelayed", "Splash");
		} else if(token.Equals ("onLinkWithFacebookFailed")) {
		}
	}
	
	public void Back() {	
		
		Utils.setLoading (true);
		StartCoroutine("LoadDelayed", "MenuHome");
	}
	
	IEnumerator LoadDelayed(string sceneName) {
		// Loads the scene after 0.1 s.
		yield return new WaitForSeconds(0.1f);
		Application.LoadLevel(sceneName);
	}
	
}
