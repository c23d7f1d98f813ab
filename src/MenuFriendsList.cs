/*
 * Lists either Facebook friends or in-game friends (optionally classmates) as flip buttons, and
 * starts a challenge with the chosen one. Awake picks the mode from the FacebookFriends pref.
 * Start then either checks the Facebook user_friends permission and fetches the friends graph, or
 * asks the server for friends. Each received friend goes through addUser into a UserDataList named
 * "userDataList". showNextFriends turns the next page of that list into ContactFlipButton children
 * of the grid, and later pages load when a drag ends past the top. Picking a friend builds a
 * persistent "userData" object and loads MenuChallengeReady; Facebook friends are first looked up
 * on the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using MiniJSON;

public class MenuFriendsList : MonoBehaviour {
	
	// Referencias en el prefab
	public UIGrid buttonsGrid;
	public UILabel subtitle;
	/// <summary>
	/// Page size for showNextFriends; the first page holds the smaller of this and the number of
	/// friends received.
	/// </summary>
	public int friendsPerPage = 10;
	
	// Variables privadas
	private int receivedFriends;
	/// <summary>
	/// The button currently flipped; OnFlip turns it back when a different one flips.
	/// </summary>
	private FlipOnY activeContactButton;
	/// <summary>
	/// Index in the friend list of the last friend that has a button. It starts at -1, so the next
	/// friend to show is always lastShownFriendIndex + 1.
	/// </summary>
	private int lastShownFriendIndex = -1;
	/// <summary>
	/// Created on first use by addUser and removed by name in OnDestroy.
	/// </summary>
	private UserDataList userDataList;
	private bool isFacebook;
	private UIDraggablePanel draggablePanel;
	/// <summary>
	/// OnDragFinished ignores drags that end within this many seconds of the last accepted one,
	/// measured with Time.timeSinceLevelLoad.
	/// </summary>
	private float maxPagingLapse = 1.0f;
	private float lastPagingTime;
	
	/// <summary>
	/// When true, OnGUI prints debugText, the trace collected during the load steps.
	/// </summary>
	private bool debug = false;
	private string debugText = string.Empty;
	
	// Inicializacion
	void Awake() {
		Utils.setLoading (true);
		
		// Any value above 0 selects Facebook mode. OnDisable deletes the key, so the caller must
		// set it again before each visit.
		isFacebook = PlayerPrefs.GetInt("FacebookFriends", 0) > 0;
		// The subtitle key becomes MenuFriendsListSubtitleFacebook or
		// MenuFriendsListSubtitleFriends.
		subtitle.text = Localization.instance.Get ("MenuFriendsListSubtitle"+((isFacebook)? "Facebook" : "Friends"));
	}
	void Start () {
		
		receivedFriends = 0;
		
		draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(buttonsGrid.gameObject);
		// Without a draggable panel no friends are requested at all, and the loading overlay set
		// in Awake stays on.
		if (draggablePanel == null)
		{
			Debug.LogWarning(GetType() + " requires " + typeof(UIDraggablePanel) + " object in order to work", this);
			return;
		}
		draggablePanel.onDragFinished += OnDragFinished;
		
		if(isFacebook) {
			debugText += "Isfacebook!\n";
			// Obtener los permisos de leer los amigos de facebook, y nos aseguramos
			// de tener ya el login de FB activo, para lo cual realizamos una simple
			// llamada al graph.
			debugText += "checking user_friends permission...\n";
			// useSimpleJson is set before each graph call, as GetFacebookFriends also does.
			Prime31.Json.useSimpleJson = true;
			// The answer is read as data[0].status. Any status other than granted, a null object
			// or an empty data list counts as not granted.
			Facebook.instance.graphRequest("v2.1/me/permissions/user_friends", HTTPVerb.GET, (error, obj) => {
				if (error != null) {
					Utils.showPopUp(gameObject, "Panel", "ERROR", Localization.instance.Get("PopUpTitleWarning"), "ERROR!", error, false);
					Utils.setLoading (false);
					return;
				}
				debugText += "Raw object: " + obj + "\n";
				bool fbaccepted = false;
				Dictionary<string, object> l_obj = (Dictionary<string, object>)obj;
				if(l_obj != null) {
					IList l_data = (IList)l_obj["data"];
					if (l_data != null && l_data.Count > 0) {
						Dictionary<string, object> l_permission = (Dictionary<string, object>)l_data[0];
						string permission = (string) l_permission["status"];
						fbaccepted = permission == "granted";
					}
				}
				
				if(fbaccepted) {
					debugText += "Ya tenia permisos, a por los amigos...\n";
					GetFacebookFriends();
				} else {
					debugText += "No tenia permisos, pedimoslos...\n";
					// Asks for the permission again. The result arrives through
					// reauthorizationSucceededEvent, which fetches the friends, or through
					// reauthorizationFailedEvent.
					FacebookCombo.reauthorizeWithReadPermissions(new string[] { "user_friends" });
					Utils.showPopUp(gameObject, "Panel", "ERROR", Localization.instance.Get("PopUpTitleWarning"), "ERROR!", Localization.instance.Get("NoUserFriendsPermission"), false);
					Utils.setLoading (false);
				}

			});
		} else {
			
			// Eliminamos el primer elemento, ya que este no es necesario
			DestroyImmediate( buttonsGrid.transform.GetChild (0).gameObject );
			
			// Lanzamos la peticion de obtencion de los amigos de la app
			// decidimos si ademas queremos obtener tambien los amigos de la clase
			bool getClassMates = PlayerPrefs.GetInt("ClassMates", 0) > 0;
			// Only the ClassMates pref chooses between the two requests; OnDisable deletes that
			// pref as well.
			if(!getClassMates) {
				Server.GetFriends(false);
			} else {
				Server.GetClassMates();
			}
		}
		
	}
	
	// Back button
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Back();
		}
	}
	
	public void OnDragFinished()
	{
		// Evitar multiclick
		if(Time.timeSinceLevelLoad - lastPagingTime < maxPagingLapse) return;
		lastPagingTime = Time.timeSinceLevelLoad;
		if(userDataList == null) return;
		
		int nFriendsToShow = friendsPerPage;
		// Trims the last page to what remains. For example, with 23 friends and index 19 already
		// shown, 23 - 20 = 3 buttons are added.
		if(lastShownFriendIndex + 1 + friendsPerPage > userDataList.elements.Count) {
			nFriendsToShow = userDataList.elements.Count - (lastShownFriendIndex + 1);
		}
		SpringPanel sp = draggablePanel.GetComponent<SpringPanel>();
        // nFriendsToShow reaches 0 once every friend has a button, which ends paging.
        if (nFriendsToShow > 0 && sp != null && sp.enabled)
		{
			// Pages only while the spring panel is moving after a drag past y 200. The child-count
			// check, which allows the one child kept besides the shown friends, stops the same page
			// from being added twice.
			if(draggablePanel.transform.localPosition.y > 200f && buttonsGrid.transform.childCount <= lastShownFriendIndex + 1 + nFriendsToShow) {
				showNextFriends (nFriendsToShow);
			}
		}
	}
	
	/**
	 * Añade un amigo a la lista de amigos activa actual en forma de gameobject con los datos
	 * del friend almacenados en el.
	 */
	private void addUser(UserData userData) {
		debugText = debugText + "Adding User: " + userData.Name + "\n";
		
		if(userDataList == null) {
			// Unlike the userData object built in ReadyUpChallenge, this object is not kept across
			// scene loads.
			userDataList = new GameObject().AddComponent<UserDataList>();
			userDataList.gameObject.name = "userDataList";
		}
		userDataList.elements.Add (userData);
	}
	
	/**
	 * Extrae de la lista de amigos los N siguientes
	 * y los aniade a la tabla. 
	 */
	private void showNextFriends(int quantity) {
		
		// Hay un problema curioso con el reposicionamiento en los eventos de drag, cuando
		// la tabla cuenta con algun elemento lo reposiciona bien, pero si esta vacia no lo hace
		// bien...
		if(isFacebook && buttonsGrid.transform.childCount < 2 && quantity == friendsPerPage) {
			// With only the kept child in the grid, a full first page of 10 becomes 9 buttons;
			// partial pages keep their size.
			quantity--;
		}
		
		debugText += "showNextFriends\n";
		// The list is looked up by name. If none is found, no buttons are added but the loading
		// overlay is still cleared.
		GameObject userDataObject = GameObject.Find("userDataList");
		if(userDataObject != null) {
			UserDataList userDataList = userDataObject.GetComponent<UserDataList>();
			debugText += "quantity: " + quantity + "\n";
			for(int i=0; i < quantity; i++) {
				// Advances once per button, so the next page continues right after the last friend
				// shown.
				lastShownFriendIndex++;
				
				GameObject contactFlipButtonObject = NGUITools.AddChild(buttonsGrid.gameObject, (GameObject) Resources.Load("ContactFlipButton"));
				ContactFlipButton contactFlipButton = contactFlipButtonObject.GetComponent<ContactFlipButton>();
				contactFlipButton.Init (userDataList.elements[lastShownFriendIndex], gameObject);
			}
			// The grid is laid out once, after the whole page has been added.
			buttonsGrid.Reposition();
			
		}
		
		Utils.setLoading (false);
	}

	public void OnFlip(GameObject source) {
		// Turns the previous button back unless the same button is flipping again.
		if(activeContactButton != null && activeContactButton.gameObject != source) {
			activeContactButton.FlipNow (0.2f, 0f);
		}
		activeContactButton = source.GetComponent<FlipOnY>();
	}
	
	public void OnContinue(GameObject source) {
		
		// Parent puede ser el Idle symbol... :S
		Transform parentTransform = source.transform.parent;
		ContactFlipButton contactFlipButton = null;
		// Walks up from the source until a parent carries ContactFlipButton; the loop has no other
		// exit, so the source must sit beneath such a button.
		while(contactFlipButton == null) {
			contactFlipButton = parentTransform.GetComponent<ContactFlipButton>();
			parentTransform = parentTransform.parent;
		}
		
		UserData user = contactFlipButton.GetUserData();
		// A friend already in a tournament, visible or hidden, is not challenged again. The grid
		// is hidden behind the popup, and onYes shows it again.
		if(Utils.isInTournament (user.Name)) {
			Utils.showPopUp(gameObject, "Panel", "userAlreadyChallenged", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), "[f3230c]" + user.Name + "[-]\n" + Localization.instance.Get("UserAlreadyChallenged"), false);
			NGUITools.SetActive(buttonsGrid.gameObject, false);
			return;
		}
		
		if(Utils.isInHiddenTournament (user.Name)) {
			Utils.showPopUp(gameObject, "Panel", "userAlreadyChallenged", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), "[f3230c]" + user.Name + "[-]\n" + Localization.instance.Get("HiddenUserAlreadyChallenged"), false);
			NGUITools.SetActive(buttonsGrid.gameObject, false);
			return;
		}

		Utils.setLoading (true);
		
		// Facebook entries carry only a name and a Facebook id, so the server is searched by name
		// to get the full record first.
		if(user.Provider.ToLower() == "facebook") {
			// Si es de facebook, nos aseguramos de que existe en nuestro servidor
			Server.searchUserSuccessEvent += OnGetFacebookUserSuccess;
			Server.searchUserFailedEvent += OnGetFacebookUserFailed;
			Server.SearchUser(user.Name);
			
		} else {
			ReadyUpChallenge (user);
		}
	}
	
	void OnGetFacebookUserSuccess(string result) {
		Server.searchUserSuccessEvent -= OnGetFacebookUserSuccess;
		Server.searchUserFailedEvent -= OnGetFacebookUserFailed;
		
		IList usersResult = (IList) MiniJSON.Json.Deserialize(result);
		
		// Si no es encontrado el amigo en BBDD, avisamos
		if(usersResult.Count < 1) {
			Utils.showPopUp(gameObject, "Panel", "postFacebookUserFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("PostFacebookUserFailed"), false);
		} else {	
			// Only the first match is used. Its fields fill a UserData the same way
			// onGetFriendsSuccess does, plus Provider.
			UserData userData = new UserData();
			IDictionary userResult = (IDictionary)usersResult[0];
			userData.Name = (string)userResult["name"];
			userData.UserID = string.Empty+System.Convert.ToInt32(userResult["id"]);
			userData.FacebookID = (string)userResult["uid"];
			userData.ColorSet = System.Convert.ToInt32(userResult["color"]);
			userData.Mark = System.Convert.ToInt32(userResult["mark"]);
			userData.Level = System.Convert.ToInt32(userResult["level"]);
			userData.Provider = (string)userResult["provider"];
			
			ReadyUpChallenge (userData);
		}
		
	}
	
	void OnGetFacebookUserFailed (string errors) {
		Server.searchUserSuccessEvent -= OnGetFacebookUserSuccess;
		Server.searchUserFailedEvent -= OnGetFacebookUserFailed;
		Utils.setLoading (false);
		Utils.showPopUp(gameObject, "Panel", "postFacebookUserFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}
	
	void ReadyUpChallenge(UserData userData) {
		Debug.Log ("ReadyUpChallenge ");
		// The rival is placed in a new UserDataList named userData that survives the scene load;
		// the chat menu reads its first element.
		UserDataList userDataList = new GameObject().AddComponent<UserDataList>();
		userDataList.gameObject.name = "userData";
		userDataList.elements.Add (userData);
		DontDestroyOnLoad(userDataList.gameObject);
		StartCoroutine("LoadDelayed", "MenuChallengeReady");
	}
	
	void reauthorizationSucceededEvent() {
		debugText += "reautorizacion conseguida!!\n";
		// Once the permission is granted on the retry, the friends are fetched as in Start.
		GetFacebookFriends();
	}

	void reauthorizationFailedEvent( P31Error error) {
		debugText += "reautorizacion fallida :(\n";
		Utils.showPopUp(gameObject, "Panel", "ERROR", Localization.instance.Get("PopUpTitleWarning"), "ERROR!", error.message, false);
		Utils.setLoading (false);
	}

	
	// Asignar los eventos
	void OnEnable() {
		Server.getFriendsSuccessEvent += onGetFriendsSuccess;
		Server.getFriendsFailedEvent += onGetFriendsFailed;
		FacebookManager.reauthorizationFailedEvent += reauthorizationFailedEvent;
		FacebookManager.reauthorizationSucceededEvent += reauthorizationSucceededEvent;
	}
	
	/**
	 * Al ser un panel persistente, hay que tener cuidado de quitar los eventos (todos)
	 * para asegurarnos que no haya problemas con el registro y desregistro
	 */
	void OnDisable() {
		Server.getFriendsSuccessEvent -= onGetFriendsSuccess;
		Server.getFriendsFailedEvent -= onGetFriendsFailed;
		FacebookManager.reauthorizationFailedEvent -= reauthorizationFailedEvent;
		FacebookManager.reauthorizationSucceededEvent -= reauthorizationSucceededEvent;
		// onDragFinished was attached only if Start found a panel.
		if(draggablePanel != null) {
			draggablePanel.onDragFinished -= OnDragFinished;
		}
		// Without these prefs, the next visit defaults to in-game friends without classmates.
		PlayerPrefs.DeleteKey("FacebookFriends");
		PlayerPrefs.DeleteKey("ClassMates");
		
	}
	
	void OnDestroy() {
		// Removes the list object built by addUser along with the menu, and a pending search's handlers.
		DestroyImmediate( GameObject.Find("userDataList") );
		Server.searchUserSuccessEvent -= OnGetFacebookUserSuccess;
		Server.searchUserFailedEvent -= OnGetFacebookUserFailed;
	}
	
	void GetFacebookFriends() {
		debugText += "Getting facebook friends\n";
		Prime31.Json.useSimpleJson = true;
		Facebook.instance.graphRequest("v2.1/me/friends", HTTPVerb.GET, (error, obj) => {
			if (error != null) {
				Utils.showPopUp(gameObject, "Panel", "ERROR", Localization.instance.Get("PopUpTitleWarning"), "ERROR!", error, false);
				Utils.setLoading (false);
				return;
			}
			debugText += "Raw object: " + obj + "\n";
			// Decodes the friends and appends them to the list; the first page is then capped by
			// the count received so far.
			AddFacebookFriends (Prime31.Json.decodeObject<FacebookFriendsResult> (obj));
			showNextFriends (receivedFriends < friendsPerPage ? receivedFriends : friendsPerPage);
		});
	}
	
	void GetFacebookInvitableFriends() {
		debugText += "Getting invitable facebook friends\n";
		Prime31.Json.useSimpleJson = true;
		Facebook.instance.graphRequest("v2.1/me/invitable_friends", HTTPVerb.GET, (error, obj) => {
			if (error != null) {
				Utils.showPopUp(gameObject, "Panel", "ERROR", Localization.instance.Get("PopUpTitleWarning"), "ERROR!", error, false);
				Utils.setLoading (false);
				return;
			}
			debugText += "Raw object: " + obj + "\n";
			AddFacebookFriends (Prime31.Json.decodeObject<FacebookFriendsResult> (obj));
			showNextFriends (receivedFriends < friendsPerPage ? receivedFriends : friendsPerPage);
		});
	}
	
	void AddFacebookFriends (FacebookFriendsResult result) {
		debugText += "Got facebook friends: " + result.data.Count + "\n";
		foreach(FacebookFriend friend in result.data) {
			UserData userData = new UserData();
			userData.Name = friend.name;
			userData.FacebookID = friend.id;
			// Only name, Facebook id and provider are set; OnContinue relies on the facebook
			// provider to fetch the rest from the server.
			userData.Provider = "facebook";
			addUser(userData);
		}
		// The count accumulates here, unlike onGetFriendsSuccess, which overwrites it.
		receivedFriends += result.data.Count;
	}
	
	void onGetFriendsSuccess (string result) {
		
		IList friendsResult = (IList) MiniJSON.Json.Deserialize(result);
		
		// Siempre hay al menos 1, que representa al JUGADOR
		// Si es 0, error 100% informatico
		if(friendsResult.Count < 1) {
			Utils.showPopUp(gameObject, "Panel", "noFriendsFound", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("MenuFriendsListNoFriendsFound"), false);
		} else {
			// Every entry becomes a list element, including the one the server sends for the
			// player.
			for(int i=0; i<friendsResult.Count; i++) {
				
				IDictionary friendResult = (IDictionary)friendsResult[i];
				UserData userData = new UserData();
				userData.Name = (string)friendResult["name"];
				userData.UserID = string.Empty+System.Convert.ToInt32(friendResult["id"]);
				userData.FacebookID = (string)friendResult["uid"];
				userData.ColorSet = System.Convert.ToInt32(friendResult["color"]);
				userData.Mark = System.Convert.ToInt32(friendResult["mark"]);
				userData.Level = System.Convert.ToInt32(friendResult["level"]);
				addUser(userData);
			}
		}
		// With 0 results showNextFriends gets a quantity of 0, so it adds no buttons but still
		// clears the loading overlay.
		receivedFriends = friendsResult.Count;
		showNextFriends (receivedFriends < friendsPerPage? receivedFriends : friendsPerPage);
	}
	
	void onGetFriendsFailed (string errors) {
		Utils.setLoading (false);
		Utils.showPopUp(gameObject, "Panel", "getFriendsFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}

	public void InviteFacebookFriends() {
		Dictionary<string,string> inviteParams = new Dictionary<string,string>();
		inviteParams["app_id"] = "YOUR_FACEBOOK_APP_ID";
		inviteParams["title"] = "Zenmevo Quiz";
		inviteParams["message"] = "¿Juegas conmigo a Zenmevo Quiz? ¡Seguro que te machaco!";
        // Opens the apprequests dialog with a fixed title and message.
        FacebookCombo.showDialog("apprequests", inviteParams );
	}
		
	// Boton OK en ventana aviso
	public void onYes(string token) {
		// These popups leave the menu on OK; userAlreadyChallenged only brings back the grid that
		// OnContinue hid.
		if(token == "noFriendsFound" || token == "postFacebookUserFailed") {
			Back();
		} else if (token == "userAlreadyChallenged") {
			NGUITools.SetActive (buttonsGrid.gameObject, true);
		}
	}
	
	public void Back() {
		// Hides the grid during the 0.2 s before MenuNewChallenge loads.
		NGUITools.SetActive (buttonsGrid.gameObject, false);
		Utils.setLoading (true);
		
		StartCoroutine("LoadDelayed", "MenuNewChallenge");
	}
	
	IEnumerator LoadDelayed(string scene) {
		yield return new WaitForSeconds(0.2f);
		Application.LoadLevel(scene);
	}
	
	private void OnGUI() {
		// Draws the trace only when debug is true, below a 300-pixel gap.
		if(debug) {
			GUI.color = Color.black;
			GUILayout.BeginVertical();
			GUILayout.Space(300f);
			GUILayout.Label(debugText);
			GUILayout.EndVertical();
		}
	}
	
}
