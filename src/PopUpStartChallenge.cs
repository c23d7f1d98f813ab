/*
 * Collects a message and starts a challenge. init supplies the MenuChallengeReady listener, Start
 * shows the tutorial only the first time, and OnSubmit hands the trimmed message to the listener.
 * The panel lifts by 300 units while typing and drops back on cancelFocus.
 */
using UnityEngine;

public class PopUpStartChallenge : MonoBehaviour {

	public UILabel messageLabel;
	public GameObject Tutorial;
	
	private Transform anchor;
	
	private MenuChallengeReady listener;
	
	public void init(MenuChallengeReady challengeReadyListener)
	{
		this.listener = challengeReadyListener;
	}
	
	// Use this for initialization
	void Start () {		
		anchor = this.transform.Find("Anchor").transform;
		
		// The PlayerPrefs flag is set to 1 on first show, so later popups hide the tutorial.
		if ( PlayerPrefs.GetInt("TutorialNewGameTaunt",0) < 1)
		{
			NGUITools.SetActive(this.Tutorial, true);
			PlayerPrefs.SetInt("TutorialNewGameTaunt",1);
		}else
			NGUITools.SetActive(this.Tutorial, false);
	}
	
	// Update is called once per frame
	void Update () {
			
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
	
	public void OnSubmit()
	{
		cancelFocus();

			
		// Needs more than 1 character before trimming and a listener from init; otherwise
		// submitting does nothing.
		if ( this.messageLabel.text.Length > 1 &&  this.listener != null)
		{				
			this.listener.StartChallenge(this.messageLabel.text.Trim());
		}
		
	}
	
	public void OnClose()
	{
		DestroyImmediate(this.gameObject);
	}
}
