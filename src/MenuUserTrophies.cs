/*
 * Shows the trophy list screen. After checking that a "userData" object is present, it requests
 * the trophies from the server. It then builds one TrophyEntry row per trophy whose name
 * Utils.GetTrophyName resolves. The content panel stays hidden and off to the side, with loading
 * shown, until the reply is handled. A failure or a missing user shows a warning popup whose
 * confirmation returns to the scene saved under "BackToScene". Server handlers are hooked in
 * OnEnable and unhooked in OnDisable.
 */
using UnityEngine;
using System.Collections;

public class MenuUserTrophies : MonoBehaviour {

	public Transform innerPanel;
	
	public GameObject trophiesPanel;
	public UIDraggablePanel scrollPanel;
	
	private UserData userData;
	private string backToScene = string.Empty;
	
	void Awake() {
		Utils.setLoading(true);
		
		NGUITools.SetActive(trophiesPanel, false);
		
		Vector3 localPos = innerPanel.localPosition;
		localPos.x = 2000;
		// Off-screen at x = 2000 until ShowContent sets x back to 0.
		innerPanel.localPosition = localPos;
	}
	
	// Use this for initialization
	void Start () {
		if(GoogleAnalytics.instance) {
			GoogleAnalytics.instance.LogScreen("UserProfileTrophies");
		}
		
		// Read before Back deletes the key; "MenuHome" when none was set.
		backToScene = PlayerPrefs.GetString("BackToScene", "MenuHome");
		
		userData = null;
		GameObject gameData = GameObject.Find("userData");
		if(gameData != null) {
			userData = gameData.GetComponent<UserDataList>().elements[0];
		}
		
		if(userData == null) {
			Utils.setLoading(false);
			Utils.showPopUp(gameObject, "Panel", "userNotFound", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("SearchUserNotFound"), false);
			return;
		}
		
		// get Trophies
		Server.GetTrophies();
	}
	
	void OnEnable() {
		Server.getTrophiesSuccess += onGetTrophiesSuccess;
		Server.getTrophiesFailed += onGetTrophiesFailed;
	}
	
	void OnDisable() {
		Server.getTrophiesSuccess -= onGetTrophiesSuccess;
		Server.getTrophiesFailed -= onGetTrophiesFailed;
	}
	
	void onGetTrophiesSuccess(string result) {
		// A null result skips building rows but still shows the panel and ends loading.
		IList trophiesList = (IList)MiniJSON.Json.Deserialize(result);
		
		// para cada trophy
		if(trophiesList != null) {
			for(int i = 0; i < trophiesList.Count; i++) {
				IDictionary trophyDict = (IDictionary)trophiesList[i];
				
				// pegar os valores
				string trophyName = (string)trophyDict["name"];
				string trophyDescr = (string)trophyDict["description"];
				bool trophyCheck = (bool)trophyDict["is_checked"];
				
				// resolver o nome do trofeu
				trophyName = Utils.GetTrophyName(trophyName);
				
				// se o nome for null, pula
				if(trophyName == null || trophyName == string.Empty) continue;
				
				// criar os trofeus
				GameObject newTrophy = NGUITools.AddChild(trophiesPanel, (GameObject)Resources.Load("TrophyEntry"));
				TrophyEntry trophyEntry = newTrophy.GetComponent<TrophyEntry>();
				// The two-digit source index prefixes the name, e.g. 7 gives "07_TrophyEntry", so
				// name order follows the server order; skipped trophies just leave gaps in the
				// numbers.
				newTrophy.name = "" + i.ToString("00") + "_TrophyEntry";
				trophyEntry.Init(trophyName, trophyDescr, trophyCheck);
			}
			
			// reordena os trofeus
			trophiesPanel.GetComponent<UIGrid>().repositionNow = true;
		}
		
		// Runs after the rows exist, so the scroll reset accounts for them.
		ShowContent();
		Utils.setLoading(false);
	}
	
	void onGetTrophiesFailed(string errors) {
		Utils.setLoading(false);
		Utils.showPopUp(gameObject, "Panel", "getTrophiesFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}
	
	void ShowContent() {
		Vector3 pos = innerPanel.localPosition;
		pos.x = 0;
		innerPanel.localPosition = pos;
		
		NGUITools.SetActive(trophiesPanel, true);
		
		scrollPanel.repositionClipping = true;
		// Resets the scroll view and removes any SpringPanel left on it, as the profile screen
		// does.
		scrollPanel.ResetPosition();
		
		SpringPanel s = scrollPanel.GetComponent<SpringPanel>();
		if(s != null) {
			DestroyImmediate(s);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Back();
		}
	}
	
	public void onYes(string token) {
		// Both error tokens lead back to the previous scene.
		if(token.Equals("getTrophiesFailed") || token.Equals("userNotFound")) {
			Back();
		}
	}
	
	public void Back() {
		PlayerPrefs.DeleteKey("BackToScene");
		
		// remove o userData
		GameObject userDataPref = GameObject.Find("userData");
		if(userDataPref != null) {
			// Removes the record so the next screen that looks for "userData" finds none.
			DestroyImmediate(userDataPref);
		}
		
		NGUITools.SetActive(trophiesPanel, false);
		Utils.setLoading(true);
		
		StartCoroutine("LoadDelayed", backToScene);
	}
	
	IEnumerator LoadDelayed(string scene) {
		// Waits 0.2 seconds of scaled time before the scene switch.
		yield return new WaitForSeconds(0.2f);
		Application.LoadLevel(scene);
	}
}
