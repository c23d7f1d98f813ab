/*
 * Takes the name of a user to challenge. OnSubmit trims it and requires more than 3 characters
 * that differ from the placeholder. It rejects names already in a tournament, in a hidden
 * tournament, or equal to the user's own. Each rejection shows a warning with no parent and
 * destroys this popup at once. Otherwise Server.SearchUserByName starts and the result comes back
 * through server events: success destroys the popup and failure moves it off screen.
 */
using UnityEngine;

public class PopUpSearchUser : MonoBehaviour {

	public UIInput nameInput;
		
	private UILabel nameLabel;
	
	private Transform anchor;

	private string cueName = string.Empty;
	
		
	// Use this for initialization
	void Start () {		
		anchor = this.transform.Find("Anchor").transform;
		
		this.nameLabel = nameInput.transform.FindChild("Label").GetComponent<UILabel>();
	}
	
	// Update is called once per frame
	void Update () {
	
		// The first non-empty label text is kept as the placeholder, so an untouched field is not
		// searched.
		if ( this.cueName == string.Empty && this.nameLabel.text != string.Empty)
		{
			this.cueName = this.nameLabel.text;
		}
			
		if (UICamera.inputHasFocus)
		{		
			if(anchor.localPosition.y == 0)
			{
				moveMeTo(300);			
			}
		}
	}
	
	public void cancelFocus()
	{		
		if(anchor.localPosition.y != 0)
		{
			moveMeTo(0);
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
	}
	
	public void OnPasswordChange()
	{		
	}
	
	public void OnSubmit()
	{
		cancelFocus();

		string tmpName = this.nameLabel.text.Trim();		
		
		// A name shorter than 4 characters, or equal to the placeholder, is ignored without any
		// message.
		if ( tmpName.Length > 3 && ! tmpName.Equals(this.cueName))
		{
			if (Utils.isInTournament(tmpName))
			{				
				// The warning has no parent because this popup is destroyed right after showing
				// it. The name is wrapped in NGUI colour markup.
				Utils.showPopUp(null, "Panel", "userAlreadyChallenged", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), "[f3230c]"  + tmpName + "[-]\n" + Localization.instance.Get("UserAlreadyChallenged"), false);
				DestroyImmediate(this.gameObject);
			}else if (Utils.isInHiddenTournament(tmpName))
			{				
				Utils.showPopUp(null, "Panel", "userAlreadyChallenged", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), "[f3230c]"  + tmpName + "[-]\n" + Localization.instance.Get("HiddenUserAlreadyChallenged"), false);
				DestroyImmediate(this.gameObject);
			}else if ( tmpName.ToLower() == User.getName().ToLower())
			{				
				Utils.showPopUp(null, "Panel", "userAlreadyChallenged", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), "[f3230c]"  + tmpName + "[-]\n" + Localization.instance.Get("ChallengedUserIsMe"), false);
				DestroyImmediate(this.gameObject);
			}else
			{
			
				Debug.Log("SEARCHING");
	
				Utils.setLoading(true);
				Server.SearchUserByName(tmpName);
			}
			
			
		}
		
	}
	
	public void OnClose()
	{
		DestroyImmediate(this.gameObject);
	}
	
	private void OnEnable()
	{
		// Subscribed only while enabled and removed in OnDisable, so a destroyed popup is not
		// called back.
		Server.searchUserSuccessEvent += onSearchUserSuccess;
		Server.searchUserFailedEvent += onSearchUserFailed;		
	}
	
	private void OnDisable()
	{
		Server.searchUserSuccessEvent -= onSearchUserSuccess;
		Server.searchUserFailedEvent -= onSearchUserFailed;
	}
	
	private void onSearchUserSuccess(string result)
	{
		DestroyImmediate(this.gameObject);
	}
	
	private void onSearchUserFailed(string result)
	{
		this.hideMe(true);
	}
}
