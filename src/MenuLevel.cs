/*
 * Lets the player pick a school level: each level button stores the level on User and sends the
 * profile, and the reply either loads the next scene or, on failure, clears the level to -1 and
 * returns to login. The test button skips the server and opens the level test.
 */
using UnityEngine;

public class MenuLevel : MonoBehaviour
{
	private string nextScene = "MenuHome";

	//--------------------------------------
	// INITIALIZE
	//--------------------------------------

	private void Start() 
    {

    }

	void Update()
	{

	}

	void OnEnable()
	{
		Server.putProfileSuccessEvent += onPutSuccess;
		Server.putProfileFailedEvent += onPutFailed;
	}
	
	void OnDisable()
	{
		Server.putProfileSuccessEvent -= onPutSuccess;
		Server.putProfileFailedEvent -= onPutFailed;
	}

	
	//Called from start button script
	public void Level0()
	{
		sendLevel(UserData.LEVELS[0]);
	}
	
	//Called from start button script
	public void Level1()
	{
		sendLevel(UserData.LEVELS[1]);
	}
	
	//Called from start button script
	public void Level2()
	{
		sendLevel(UserData.LEVELS[2]);
	}
	
	//Called from start button script
	public void Level3()
	{
		sendLevel(UserData.LEVELS[3]);
	}
	
	//Called from start button script
	public void LevelTest()
	{
		nextScene = "MenuLevelTest";
		Application.LoadLevel(nextScene);
	}

	void sendLevel(int lvl)
	{
		Utils.setLoading(true);
		User.setLevel(lvl);
		Server.PutProfile();
	}
	
	#region Server Rest AIR

	public void onPutSuccess(string result)
	{
		// nextScene is still MenuHome here, because LevelTest loads its scene directly without
		// sending the profile.
		Application.LoadLevel(nextScene);
	}
	
	public void onPutFailed(string errors)
	{
		Utils.setLoading(false);
		Utils.showPopUp(gameObject, "Panel", "putFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
		User.setLevel(-1);
		Application.LoadLevel("MenuLogin");
	}
	#endregion
}
