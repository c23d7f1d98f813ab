/*
 * Shows the level stored on User, as a localized name from key "MenuLevel" plus the level and as
 * the badge sprite "level_badge_<level>_big", then goes home after a half-second delay.
 */
using UnityEngine;
using System.Collections;

public class MenuLevelTestResult : MonoBehaviour
{
	public UILabel levelLabel;
	public UISprite badgeSprite;

	void Awake() 
	{
		if(levelLabel != null)
		{
			levelLabel.text = Localization.instance.Get("MenuLevel"+User.getLevel());
		}
		
		if(badgeSprite != null)
		{
			badgeSprite.spriteName = "level_badge_"+User.getLevel()+ "_big";
			badgeSprite.MakePixelPerfect();
		}
	}

	private void Start() 
    {

	}

	void Update()
	{

	}
	
	//Called from accept button script
	public void GoHome()
	{
		Utils.setLoading(true);
		
		StartCoroutine("LoadHomeDelayed");
	}
	
	IEnumerator LoadHomeDelayed()
	{
		yield return new WaitForSeconds(.5F);
		Application.LoadLevel ("MenuHome");
	}
}
