/*
 * Shows a chat thread with one rival and polls the server for it. Start reads the rival from the
 * first element of the UserDataList on the "userData" object. If one is found, it starts
 * RefreshMessages every 3 seconds. The Server events hooked in OnEnable deliver the message list
 * to GetChatMessagesSuccess, which appends only the entries beyond lastMessageIndex and flags a
 * table reposition for LateUpdate. Sending posts the input text, and a successful post triggers an
 * immediate refresh. Back stops polling and pending requests, then loads the scene stored under
 * the "ChatBackScene" pref.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;

public class MenuChat : MonoBehaviour {
	
	// Referencias en el prefab
	public UITable chatTable;
	public UIInput chatInput;
	public UILabel rivalName;
	public BoxCollider buttonCollider;
	public UISprite buttonBg;
	public GameObject scrollPanel;
	
	// Datos de partida
	private UserData rivalData;
	
	/// <summary>
	/// Scene loaded by Back. It is read from the "ChatBackScene" pref, which OnDisable deletes, so
	/// a later visit falls back to "MenuHome" unless the caller sets the pref again.
	/// </summary>
	private string backToScene;
	
	/// <summary>
	/// Set when entries are added and cleared by LateUpdate, so the table is repositioned at most
	/// once per frame.
	/// </summary>
	private bool reposition;
	
	/// <summary>
	/// Child count of chatTable after the latest added entry, used as the index of the first unseen
	/// message in the server list. For example, with 5 entries shown and 7 messages returned, only
	/// indices 5 and 6 are added.
	/// </summary>
	private int lastMessageIndex;
	
	// Inicializacion
	void Start ()  {
		if (GoogleAnalytics.instance) {
			GoogleAnalytics.instance.LogScreen( "Chat" );
		}
		
		// The loading overlay stays until the first fetch answers, or until the rival turns out to
		// be missing.
		Utils.setLoading( true );
		
		backToScene = PlayerPrefs.GetString("ChatBackScene", "MenuHome");
		
		
		rivalData = null;
		GameObject userDataObject = GameObject.Find("userData");
		if(userDataObject != null) {
			// Only the first element of the list is read as the rival.
			rivalData = userDataObject.GetComponent<UserDataList>().elements[0];
		}
		
		// Without a rival no polling starts, so the screen shows only the warning popup.
		if(rivalData == null) {
			Utils.setLoading(false);
			Utils.showPopUp(gameObject, "Panel", "userNotFound", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("SearchUserNotFound"), false);
			return;
		}
		
		rivalName .text = rivalData.Name;
		
		chatTable.onReposition += OnTableRepositioned;
		// Polls at once and then every 3 seconds, until CancelInvoke in Back stops it.
		InvokeRepeating("RefreshMessages", 0, 3);
		
	}
	
	private void RefreshMessages() {
		
		// Skips the poll while the input field is selected; the first tick after it loses focus
		// polls again.
		if(!chatInput.selected) {
			Server.GetChatMessages (rivalData.UserID);
		}
	}
	
	private void AddChatMessage(bool isMe, string time, string message, int color, int mark) {
		string prefabName = (isMe)? "ChatEntryRight" : "ChatEntryLeft";
		// Right-hand entries belong to the local player and left-hand entries to the rival.
		GameObject chatItem = NGUITools.AddChild(chatTable.gameObject, (GameObject) Resources.Load(prefabName));
		// The entry is named after the new child count, so names follow arrival order:
		// 1_ChatEntry, 2_ChatEntry and so on.
		lastMessageIndex = chatTable.transform.GetChildCount();
		chatItem.name = ""+lastMessageIndex+"_ChatEntry";
		ChatEntry chatEntry = chatItem.GetComponent<ChatEntry>();
		chatEntry.Init (time, message, color, mark);
	}
	
	public void SendChatMessage() {
		
		string newMessage = chatInput.text;
		// Empty input sends nothing. The text is not trimmed, so a message of spaces is still
		// posted.
		if(newMessage.Length < 1) {
			return;
		}
		// Los pipes dan problemas, los eliminamos
		newMessage = newMessage.Replace("|", string.Empty);
		// The input is cleared only by the post callbacks, not here.
		Server.PostChatMessage(rivalData.UserID, newMessage);
		
	}
	
	private void OnTableRepositioned() {
		UIDraggablePanel dragPanel = scrollPanel.GetComponent<UIDraggablePanel>();
		// Runs after every table layout and resets the draggable panel's position to match the new
		// contents.
		dragPanel.ResetPosition();
	}
	
	// Back button
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			Back();
		}
	}

	// Asignar los eventos
	void OnEnable() {
		// Paired with the removals in OnDisable, so the server callbacks reach this menu only
		// while it is enabled.
		Server.getChatMessagesSuccess += GetChatMessagesSuccess;
		Server.getChatMessagesFailed += GetChatMessagesFailed;
		Server.postChatMessageSuccess += PostChatMessageSuccess;
		Server.postChatMessageFailed += PostChatMessageFailed;
	}

	void OnDisable() {
		Server.getChatMessagesSuccess -= GetChatMessagesSuccess;
		Server.getChatMessagesFailed -= GetChatMessagesFailed;
		Server.postChatMessageSuccess -= PostChatMessageSuccess;
		Server.postChatMessageFailed -= PostChatMessageFailed;
		PlayerPrefs.DeleteKey("ChatBackScene");
	}
	
	void GetChatMessagesSuccess(string result) {
		Utils.setLoading (false);
		// The list is indexed as the whole conversation in order; indices below lastMessageIndex
		// are already on screen.
		IList messagesResult = (IList) Json.Deserialize(result);
		if(messagesResult.Count > 0) {
			
			for(int i=lastMessageIndex; i<messagesResult.Count; i++) {
				
				IDictionary messageData = (IDictionary)messagesResult[i];
				
				bool isMe = false;
				// Defaults to the rival's avatar colour and mark, which are replaced by the
				// player's own when the sender matches.
				int messageColor = this.rivalData.ColorSet;
				int messageMark = this.rivalData.Mark;
				string messageTime = string.Empty;
				string messageText = string.Empty;
				
				int senderID = System.Convert.ToInt32(messageData["sender_id"]);
				
				// sender_id is compared as text against User.getID(), so 42 becomes "42" before
				// the check.
				if((string.Empty + senderID).Equals(User.getID())) {
					isMe = true;
					messageColor = User.getAvatarColorSet();
					messageMark = User.getAvatarMark();
				}
				
				// created_at must match this exact format or ParseExact throws. The T and Z are
				// matched as literals, so no time-zone conversion takes place.
				System.DateTime messageDate = System.DateTime.ParseExact((string)messageData["created_at"], "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
				// Formats the time as two-digit hour:minute:second followed by (day/month/year);
				// for example, hour 9 and minute 7 give 09:07.
				messageTime = string.Empty + messageDate.Hour.ToString ("d2") + ":" + messageDate.Minute.ToString ("d2") + ":" + messageDate.Second.ToString ("d2") + " (" + messageDate.Day.ToString ("d2") + "/" + messageDate.Month.ToString ("d2") + "/" + messageDate.Year + ")";
				messageText = (string)messageData["body"];
				AddChatMessage(isMe, messageTime, messageText, messageColor, messageMark);
				reposition = true;
				
				
			}
			
		}
		
		// With new entries, repositioning waits for LateUpdate so the table is laid out once after
		// all of them are added; that fires OnTableRepositioned, which resets the scroll position.
		
	}
	
	void GetChatMessagesFailed (string errors) {
		Utils.setLoading (false);
		// The token lets onYes leave the chat once the popup is acknowledged.
		Utils.showPopUp(gameObject, "Panel", "GetChatMessagesFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}
	
	void PostChatMessageSuccess(string result) {
		// Recargamos todos los mensajes
		RefreshMessages();
		
		// Vaciamos el mensaje a enviar
		chatInput.text = string.Empty;
		chatInput.selected = false;
	}
	
	void PostChatMessageFailed (string errors) {
		Utils.showPopUp(gameObject, "Panel", "PostChatMessageFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
		
		chatInput.text = string.Empty;
		chatInput.selected = false;
	}
	
	private void LateUpdate() {
		if(reposition) {	
			// repositionNow makes the table lay itself out, which raises onReposition and so calls
			// OnTableRepositioned.
			chatTable.repositionNow = true;
			reposition = false;
		}
	}
	
	// Boton OK en ventana aviso
	public void onYes(string token) {
		// Only the fetch-failure popup leads back out of the chat.
		if(token.Equals("GetChatMessagesFailed")) {
			Back();
		} else if (token.Equals("PostChatMessageFailed")) {
			
		}
	}
	
	public void Back() {
		
		// Unless the chat returns to MenuUserProfile, the rival object is destroyed before
		// leaving.
		if(!backToScene.Equals("MenuUserProfile")) {
			GameObject userDataObject = GameObject.Find("userData");
			if(userDataObject != null) {
				DestroyImmediate( userDataObject );
			}
		}
		Utils.setLoading (true);
		// Stops polling and pending requests, so no chat callback runs while the next scene loads.
		CancelInvoke();
		Server.CancelAllRequests();
		StartCoroutine("LoadDelayed", backToScene);
		
	}
	
	IEnumerator LoadDelayed(string scene) {
		// The scene loads after 0.2 s, with the loading overlay set by Back showing in the
		// meantime.
		yield return new WaitForSeconds(0.2f);
		Application.LoadLevel(scene);
	}
	
}
