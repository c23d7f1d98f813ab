/*
 * Drives the login form. Update moves focus from the name field to the password field, records the
 * placeholder texts and lifts the panel while typing. OnSubmit checks the fields, stores the
 * credentials on User and starts Server.Login. The login result arrives through server events
 * subscribed while the popup is enabled: success destroys the popup and failure pushes it off
 * screen. OnForgotPassword sends a reset request for the typed name and closes the popup once its
 * result warning is acknowledged.
 */
using UnityEngine;

public class PopUpLogin : MonoBehaviour {

	public UIInput nameInput;
	public UIInput passInput;
		
	private UILabel nameLabel;
	private UILabel passwordLabel;
	
	private Transform anchor;
	
	/// <summary>
	/// Field that should take focus next; set by the change handlers and cleared on submit or
	/// cancel.
	/// </summary>
	private UIInput selectedInput;

	private string cueName = string.Empty;
	private string cuePassword = string.Empty;
	
		
	// Use this for initialization
	void Start () {		
		anchor = this.transform.Find("Anchor").transform;
		
		this.nameLabel = nameInput.transform.FindChild("Label").GetComponent<UILabel>();
		this.passwordLabel = passInput.transform.FindChild("Label").GetComponent<UILabel>();				
	}
	
	// Update is called once per frame
	void Update () {
		
		// When another object holds focus, the pending field is emptied and selected. This moves
		// typing from name to password after OnNameChange.
		if ( UICamera.inputHasFocus &&
			this.selectedInput != null && UICamera.selectedObject != this.selectedInput.gameObject )
		{
			this.selectedInput.text = string.Empty;
			this.selectedInput.selected = true;
		}
	
		// The first non-empty texts seen are taken as the placeholder cues, so later checks can
		// reject text equal to them.
		if ( this.cueName == string.Empty && this.nameLabel.text != string.Empty)
		{
			this.cueName = this.nameLabel.text;
			this.cuePassword = this.passwordLabel.text;
		}
			
		if (UICamera.inputHasFocus)
		{		
			// Lifts the panel by 300 units once per focus, so the keyboard does not cover the
			// fields.
			if(anchor.localPosition.y == 0)
			{
				moveMeTo(300);			
			}
		}
	}
	
	public void cancelFocus()
	{
		selectedInput = null;
		
		if(anchor.localPosition.y != 0)
		{
			moveMeTo(0);
		}

	
	}
	
	private void moveMeTo(float newY)
	{	
		// The UIAnchor is disabled while the panel is raised, and re-enabled at 0 so it can place
		// the panel again.
		if (newY == 0)
			anchor.gameObject.GetComponent<UIAnchor>().enabled = true;
		else
			anchor.gameObject.GetComponent<UIAnchor>().enabled = false;

		Vector3 newPos = anchor.localPosition;
		newPos.y = newY;
		anchor.localPosition = newPos;
	}
	
	public void hideMe(bool doHide)
	{		
		Vector3 newPos = anchor.localPosition;
		
		if (doHide)
		{
			anchor.gameObject.GetComponent<UIAnchor>().enabled = false;			
			newPos.y = 0;
			// x = 30000 moves the panel far off screen instead of deactivating it.
			newPos.x = 30000f;
		}else
		{
			anchor.gameObject.GetComponent<UIAnchor>().enabled = true;
			newPos.y = 0;
			newPos.x = 0;
		}
		
		anchor.localPosition = newPos;
	}
	
	public void OnNameChange()
	{
		this.selectedInput = passInput;
	}
	
	public void OnPasswordChange()
	{
		this.selectedInput = null;
	}
	
	public void OnSubmit()
	{
		cancelFocus();
		
		// The name needs more than 3 characters and the password at least 1, as on registering, and
		// neither may still be the placeholder text.
		if ( nameLabel.text.Length > 3 && ! nameLabel.text.Equals(this.cueName) &&
			 passwordLabel.text.Length > 0 && ! passwordLabel.text.Equals(this.cuePassword))
		{
			Debug.Log("LOGGING IN");
			User.setEmail(nameLabel.text);
			User.setPassword(passwordLabel.text);
		
			Utils.setLoading(true);
			Server.Login();
		}
		
	}

    public void OnForgotPassword()
    {
        if (nameLabel.text.Length > 3 && !nameLabel.text.Equals(this.cueName))
        {
            // Handlers are added per request, and both remove themselves on either result, so each
            // request is handled once.
            Server.resetPasswordSuccess += ResetPasswordSuccess;
            Server.resetPasswordFailed += ResetPasswordFailed;
            Utils.setLoading(true);
            // The name field is sent lowercased and trimmed.
            Server.ResetPassword(nameLabel.text.ToLower().Trim());
        }
        else
        {
            Utils.showPopUp(this.gameObject, "Panel", "resetPassWrongParam", "ico_warning", Localization.instance.Get("PopUpTitleWarning"),Localization.instance.Get("MenuLoginCreateAccountNameRule"), false);
        }
    }

    public void ResetPasswordSuccess(string result)
    {
        Server.resetPasswordSuccess -= ResetPasswordSuccess;
        Server.resetPasswordFailed -= ResetPasswordFailed;
        Utils.setLoading(false);
        Utils.showPopUp(this.gameObject, "Panel", "resetPassSuccess", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("PopUpLoginForgotPassSuccess"), false);
    }

    public void ResetPasswordFailed(string errors)
    {
        Server.resetPasswordSuccess -= ResetPasswordSuccess;
        Server.resetPasswordFailed -= ResetPasswordFailed;
        Utils.setLoading(false);
        Utils.showPopUp(this.gameObject, "Panel", "resetPassFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"),errors, false);
    }

    public void onYes(string token)
    {
        if (token.Equals("resetPassSuccess") || token.Equals("resetPassFailed"))
        {
            OnClose();
        }
    }
	
	public void OnClose()
	{
		DestroyImmediate(this.gameObject);
	}
	
	private void OnEnable()
	{
		// Server events are static, so these subscriptions are undone in OnDisable to keep a
		// destroyed popup from being called.
		Server.loginSuccessEvent += onLoginSuccess;
		Server.loginFailedEvent += onLoginFailed;		
	}
	
	private void OnDisable()
	{
		Server.loginSuccessEvent -= onLoginSuccess;
		Server.loginFailedEvent -= onLoginFailed;
	}
	
	private void onLoginSuccess(string result)
	{
		DestroyImmediate(this.gameObject);
	}
	
	private void onLoginFailed(string result)
	{
		this.hideMe(true);
	}
}
