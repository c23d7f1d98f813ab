/*
 * Drives the registration form. Focus moves through name, password and email in turn, and the
 * panel lifts while typing. OnSubmit validates the fields one by one: the first failing field gets
 * a red background and the cue label shows its rule. When all fields pass, name, password and
 * email go to User and Server.Register starts. Start caches each field's original colours so
 * Update can restore a red field once it is focused again. Register results arrive through server
 * events held while enabled: success destroys the popup and failure moves it off screen.
 */
using UnityEngine;

public class PopUpRegister : MonoBehaviour {

	public UIInput nameInput;
	public UIInput passInput;
	public UIInput emailInput;
	public UILabel cueLabel;
	
	private UILabel nameLabel;
	private UISprite nameBgSprite;
	
	private UILabel passwordLabel;
	private UISprite passwordBGSprite;
	
	private UILabel emailLabel;
	private UISprite emailBGSprite;
	
	private Transform anchor;
	
	/// <summary>
	/// Original colours captured in Start, used to undo the red error marking.
	/// </summary>
	private Color nameBgColor;
	private Color passwordBGColor;
	private Color emailBGColor;
	private Color cueColor;
	
	private UIInput selectedInput;

	/// <summary>
	/// Placeholder texts captured on the first frame the name label is non-empty.
	/// </summary>
	private string cueName = string.Empty;
	private string cuePassword = string.Empty;

	
		
	// Use this for initialization
	void Start () {		
		anchor = this.transform.Find("Anchor").transform;
		
		this.nameLabel = nameInput.transform.FindChild("Label").GetComponent<UILabel>();
		this.nameBgSprite = nameInput.transform.FindChild("Background").GetComponent<UISprite>();
		
		this.passwordLabel = passInput.transform.FindChild("Label").GetComponent<UILabel>();
		this.passwordBGSprite = passInput.transform.FindChild("Background").GetComponent<UISprite>();
		
		this.emailLabel = emailInput.transform.FindChild("Label").GetComponent<UILabel>();
		this.emailBGSprite = emailInput.transform.FindChild("Background").GetComponent<UISprite>();
		
		this.nameBgColor = this.nameBgSprite.color;
		this.cueColor = this.cueLabel.color;
		this.passwordBGColor = this.passwordBGSprite.color;
		this.emailBGColor = this.emailBGSprite.color;		
	}
	
	// Update is called once per Frame
	void Update () {
		
		// When another object holds focus, moves focus to the field set by the last change
		// handler: name, then password, then email.
		if ( UICamera.inputHasFocus &&
			this.selectedInput != null && UICamera.selectedObject != this.selectedInput.gameObject )
		{
			this.selectedInput.text = string.Empty;
			this.selectedInput.selected = true;
		}
	
		if ( this.cueName == string.Empty && this.nameLabel.text != string.Empty)
		{
			this.cueName = this.nameLabel.text;
			this.cuePassword = this.passwordLabel.text;
		}
		
		
		
		if (UICamera.inputHasFocus)
		{			
			// Only the first matching field in this chain is restored per frame, and the cue label
			// goes back to its cached colour.
			if (nameInput.selected && nameBgSprite.color != nameBgColor)
			{
				nameBgSprite.color = nameBgColor;
				cueLabel.color = cueColor;
				
			}else if (passInput.selected && passwordBGSprite.color != passwordBGColor)
			{
				passwordBGSprite.color = passwordBGColor;
				cueLabel.color = cueColor;
				
			}else if (emailInput.selected && emailBGSprite.color != emailBGColor)
			{
				emailBGSprite.color = emailBGColor;
				cueLabel.color = cueColor;
				
			}
		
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
			// The name rule is put back as the cue only when the panel was raised.
			cueLabel.text = Localization.instance.Get("MenuLoginCreateAccountNameRule");
		}
	}
	
	private void moveMeTo(float newY)
	{		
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
		this.selectedInput = emailInput;
	}
	
	public void OnEmailChange()
	{
		this.selectedInput = null;
	}
	
	public void OnSubmit()
	{
		this.cancelFocus();
		
		// Names need at least 4 characters, and text equal to the placeholder counts as empty.
		// Checks stop at the first failing field, so only one field is marked red per submit.
		if (  nameLabel.text.Length < 4 || nameLabel.text.Equals(this.cueName))
		{
			
			this.nameLabel.color = Color.white;
			this.nameBgSprite.color = Color.red;
			this.cueLabel.color = Color.red;
			this.cueLabel.text = Localization.instance.Get("MenuLoginCreateAccountNameRule");
			
		}else if (  passwordLabel.text.Length < 1 || passwordLabel.text.Equals(this.cuePassword))
		{
			this.passwordLabel.color = Color.white;
			this.passwordBGSprite.color = Color.red;
			this.cueLabel.color = Color.red;
			this.cueLabel.text = Localization.instance.Get("MenuLoginCreateAccountPasswordRule");
			
		}else if (! Utils.IsValidEmail(emailLabel.text))
		{
			this.emailLabel.color = Color.white;
			this.emailBGSprite.color = Color.red;
			this.cueLabel.color = Color.red;
			this.cueLabel.text = Localization.instance.Get("MenuLoginCreateAccountEmailRule");
		}else
		{
			// Resets the cue text in case an earlier failed submit replaced it.
			this.cueLabel.text = Localization.instance.Get("MenuLoginCreateAccountNameRule");
		
			User.setName(nameLabel.text);
			User.setPassword(passwordLabel.text);
			User.setEmail(emailLabel.text);
			
			Utils.setLoading(true);
			Server.Register();
		}
	}
	
	public void OnClose()
	{
		DestroyImmediate(this.gameObject);
	}
	
	private void OnEnable()
	{
		// Server events are static, so these subscriptions are removed in OnDisable to keep a
		// destroyed popup from being called.
		Server.registerSuccessEvent += onRegisterSuccess;
		Server.registerFailedEvent += onRegisterFailed;		
	}
	
	private void OnDisable()
	{
		Server.registerSuccessEvent -= onRegisterSuccess;
		Server.registerFailedEvent -= onRegisterFailed;
	}
	
	private void onRegisterSuccess(string result)
	{
		DestroyImmediate(this.gameObject);
	}
	
	private void onRegisterFailed(string result)
	{
		this.hideMe(true);
	}
}
