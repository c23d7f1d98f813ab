/*
 * Lets the user pick one of the levels in UserData.LEVELS. Each setLevelN records the current
 * level, sets the new one locally and sends the profile to the server; the success or failure
 * event decides what happens next. On success, or on closing, levelChanged sends the listener the
 * current level and destroys the popup. On failure a warning is shown, and acknowledging it
 * restores the previous level first.
 */
using UnityEngine;
using System;

public class PopUpChangeLevel : MonoBehaviour {
	
	public GameObject[] LevelButtons;
	
	private GameObject listener;
	
	private Color currentLevelColor = new Color(133f/256f, 204f/256f, 33f/256f);
	private Color currentLevelTextColor = new Color(1f, 1f, 1f);
	
	private int preRequestLevel;
	
	// Use this for initialization
	void Start () {
		this.RefreshLevel();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	private void RefreshLevel()
	{
		int userLevel = User.getLevel();
		
		// Button i stands for UserData.LEVELS[i]; the loop stops at the first match.
		for (int i = 0; i< this.LevelButtons.Length; i++)
		{		
			UISprite backgroundSprite = this.LevelButtons[i].transform.Find("Background").GetComponent<UISprite>();		
			UILabel label = this.LevelButtons[i].transform.Find("Label").GetComponent<UILabel>();		
			
			if ( UserData.LEVELS[i] == userLevel)
			{
				backgroundSprite.color = this.currentLevelColor;				
				label.color = this.currentLevelTextColor;
				// Disabling the collider keeps the current level from being picked again.
				this.LevelButtons[i].collider.enabled = false;
				break;
			}
		}		
	}
	
	public void setListener(GameObject listener)
	{
		this.listener = listener;
	}
	
	public void setLevel0()
	{
		this.preRequestLevel = User.getLevel();
		User.setLevel(UserData.LEVELS[0]);
		Server.PutProfile();		
	}
	
	
	public void setLevel1()
	{
		this.preRequestLevel = User.getLevel();
		User.setLevel(UserData.LEVELS[1]);
		Server.PutProfile();		
	}
	
	public void setLevel2()
	{
		this.preRequestLevel = User.getLevel();
		User.setLevel(UserData.LEVELS[2]);
		Server.PutProfile();		
	}
	
	public void setLevel3()
	{
		this.preRequestLevel = User.getLevel();
		User.setLevel(UserData.LEVELS[3]);
		Server.PutProfile();		
	}
	
	private void OnEnable()
	{
		// Server events are static, so the handlers are removed in OnDisable to keep a destroyed
		// popup from being called.
		Server.putProfileSuccessEvent += putProfileSuccess;	
		Server.putProfileFailedEvent += putProfileFailed;
	}
	
	private void OnDisable()
	{
		Server.putProfileSuccessEvent -= putProfileSuccess;	
		Server.putProfileFailedEvent -= putProfileFailed;
	}
	
	
	private void putProfileSuccess(string result)
	{
		this.levelChanged();
	}
	
	private void putProfileFailed(string errors)
	{		
		Utils.showPopUp(this.gameObject, "Panel", "putFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}
	
	public void onYes(string token)
	{
		// Only the putFailed warning undoes the local change made by a setLevel method.
		if (token.Equals("putFailed"))
		{
			User.setLevel(this.preRequestLevel);
			this.levelChanged();
		}
	}
	
	private void levelChanged()
	{
		if (this.listener != null)
		{
			this.listener.SendMessage("onLevelChanged",User.getLevel(),SendMessageOptions.DontRequireReceiver) ;
		}	
		
		DestroyImmediate(this.gameObject);
	}
	
	public void OnClose()
	{
		this.levelChanged();
	}
}
