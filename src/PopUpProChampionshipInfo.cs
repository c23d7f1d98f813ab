/*
 * Shows a championship banner with a description and prize. When Init gives a positive countdown,
 * the close buttons stay hidden until it runs out. Close notifies the listener with
 * OwnInterstitialSeen before destroying the popup. Init must be called before Start, because Start
 * reads the countdown.
 */
using UnityEngine;

public class PopUpProChampionshipInfo : MonoBehaviour {

	public WebImageDisplay bannerImage;
	public UILabel descriptionLabel;
	public UILabel prizeLabel;
	public UILabel countdownLabel;
	
	public GameObject[] CloseCrossObjects;
	
	private float currentSeconds;
	
	/// <summary>
	/// This default is used as is when Init is not called before Start.
	/// </summary>
	private int countdownseconds = 5;

	private bool counting = true;
	
	private string webURL = string.Empty;	
	private GameObject listener;
	
	public void Init(string description, string prize, string bannerURL, string webURL, int countdownSeconds, GameObject listener)
	{
		this.bannerImage.imageUrl = bannerURL;
		this.bannerImage.Refresh();
		
		this.descriptionLabel.text = description;		
		this.prizeLabel.text = prize;
		
		this.webURL = webURL;
		this.countdownseconds = countdownSeconds;
		
		this.listener = listener;
	}
	
	// Use this for initialization
	void Start () {
		if (this.countdownseconds > 0)
		{
			this.ShowTimeLabel(true);
			this.currentSeconds = this.countdownseconds;
			this.counting = true;
		}else
		{
			this.ShowTimeLabel(false);
			this.counting = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if ( this.counting)
		{
			this.currentSeconds -= Time.deltaTime;
			// Rounds up for display: 4.3 s left shows 5, and 0.2 s shows 1.
			this.countdownLabel.text = "" + (int)(this.currentSeconds + 1f);
			
			if ( currentSeconds <= 0)
			{
				this.ShowTimeLabel(false);
				this.counting = false;
			}
		}		
	}
	
	/// <summary>
	/// The countdown label and the close crosses are always in opposite states.
	/// </summary>
	private void ShowTimeLabel(bool show)
	{
		NGUITools.SetActive(this.countdownLabel.gameObject, show);
		
		foreach (GameObject go in this.CloseCrossObjects)
		{
			NGUITools.SetActive(go,!show);
		}
	}
	
	public void ShowWeb()
	{
		if (this.webURL != string.Empty)
		{
			Application.OpenURL(this.webURL);
		}
	}	
	
	public void Close()
	{
		if ( this.listener != null){
			this.listener.SendMessage("OwnInterstitialSeen", SendMessageOptions.DontRequireReceiver) ;
		}
		DestroyImmediate(this.gameObject);
	}
}
