/*
 * Static helpers shared across the game. Lookup tables for avatar color sets, row colors and
 * trophy names are built lazily on first use and kept for the rest of the process. Popups are
 * created by instantiating a Resources prefab under a UI parent found by name, and a single
 * loading spinner is tracked in a static field. The class also clears PlayerPrefs keys and named
 * cached objects, keeps case-insensitive lists of tournament user names, and draws shuffles and
 * random strings from one shared System.Random.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System; 
using System.Text.RegularExpressions; 
using System.Security.Cryptography;

public class Utils
{
	private static int BuildVersion = 2;

	public static int GetBuildVersion() { return BuildVersion; }

	public static bool isPromoChampionship = false;

	public static int challengeTypesNumber()
	{
		return 5;
	}

	public static int challengeSkillsNumber()
	{
		return 3;
	}

	public static int challengeMaximumPoints()
	{
		return 500000;
	}

	/// <summary>
	/// Filled with eight entries on the first call to getAvatarColorSet and never cleared
	/// afterwards.
	/// </summary>
	private static List<AvatarColorSet> avatarColorSets = new List<AvatarColorSet>();
	public static AvatarColorSet getAvatarColorSet(int index)
	{
		// Lazily populates the table, so the first call pays the setup cost and later calls only
		// index into it.
		if (avatarColorSets.Count < 1) 
		{
			avatarColorSets.Add (new AvatarColorSet (new Color32 (24, 107, 190, 255), new Color32 (29, 125, 221, 255)));
			avatarColorSets.Add (new AvatarColorSet (new Color32 (189, 0, 22, 255), new Color32 (229, 0, 27, 255)));	
			avatarColorSets.Add (new AvatarColorSet (new Color32 (240, 160, 0, 255), new Color32 (240, 176, 0, 255)));	
			avatarColorSets.Add (new AvatarColorSet (new Color32 (117, 173, 5, 255), new Color32 (144, 184, 0, 255)));	
			avatarColorSets.Add (new AvatarColorSet (new Color32 (128, 128, 128, 255), new Color32 (139, 137, 137, 255)));	
			avatarColorSets.Add (new AvatarColorSet (new Color32 (0, 0, 0, 255), new Color32 (38, 38, 38, 255)));	
			avatarColorSets.Add (new AvatarColorSet (new Color32 (11, 81, 6, 255), new Color32 (14, 110, 8, 255)));	
			avatarColorSets.Add (new AvatarColorSet (new Color32 (17, 166, 149, 255), new Color32 (20, 189, 169, 255)));
		}

		// Out-of-range indices are clamped rather than rejected, so -3 returns set 0 and 10
		// returns set 7, the last of the eight.
		if (index < 0) 
		{
			index = 0;
		} 
		else if (index > avatarColorSets.Count-1) 
		{
			index = avatarColorSets.Count-1;
		}

		return avatarColorSets [index];
	}


	/// <summary>
	/// Holds at most one spinner at a time; a null value means no spinner is showing.
	/// </summary>
	private static GameObject spinnerInstance = null;

	/// <summary>
	/// Shorthand that attaches the spinner under the object named "Panel".
	/// </summary>
	public static void setLoading(bool value){
		setLoading(value, "Panel");
	}

	public static void setLoading(bool value, string parent){
		// Turning the spinner on while one already exists does nothing, so repeated calls never
		// stack spinners.
		if (value) {			
			if(spinnerInstance == null){
				GameObject viewport = GameObject.Find(parent); 
				spinnerInstance = NGUITools.AddChild(viewport, (GameObject) Resources.Load("LoadingSpinner"));
			}
		} else {
			// Turning it off destroys the current instance immediately and resets the field, so
			// the next setLoading(true) creates a fresh one.
			NGUITools.DestroyImmediate(spinnerInstance);		
			spinnerInstance = null;
		}
	}

	/// <summary>
	/// Each popup helper follows the same pattern: find "Panel", log and return if it is missing,
	/// instantiate the prefab of the same name under it, and rename the instance to that prefab
	/// name.
	/// </summary>
	public static void showRegistrationPopUp(){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUpRegister"));
		child.name = "PopUpRegister";
	}

	public static void showLoginPopUp(){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUpLogin"));
		child.name = "PopUpLogin"; 
	}


	/// <summary>
	/// The listener and token are passed to the popup's init, presumably so it can report back to
	/// the caller.
	/// </summary>
	public static void showPopUp100Coins(GameObject listener, string token){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUp100coins"));
		child.name = "PopUp100coins";
		child.GetComponent<PopUp100coins>().init(listener, token);
	}

	public static void showPopUpStartChallenge(MenuChallengeReady listener){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUpStartChallenge"));
		child.name = "PopUpStartChallenge";
		child.GetComponent<PopUpStartChallenge>().init(listener);
	}

	/// <summary>
	/// Unlike the other helpers, this one takes the parent's name and returns the created popup, or
	/// null when that parent is not found. hasCancel chooses between the two-button init and
	/// initSingleOption.
	/// </summary>
	public static GameObject showPopUp(GameObject listener, string parent, string token, string iconSpriteName, string title, string description, bool hasCancel){
		GameObject parentOb = GameObject.Find(parent);
		if(parentOb == null){
			Debug.LogError("Parent Panel not found!!! ");
			return null;
		}
		GameObject child = NGUITools.AddChild(parentOb, (GameObject) Resources.Load("PopUpYesNo"));
		child.name = "PopUpYesNo";
		if (hasCancel)
		{
			child.GetComponent<PopUpYesNo>().init(listener, token, iconSpriteName, title, description);
		} else {
			child.GetComponent<PopUpYesNo>().initSingleOption(listener, token, iconSpriteName, title, description);
		}
		return child;
	}

	public static void showSearchUserPopUp(){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUpSearchUser"));
		child.name = "PopUpSearchUser"; 
	}

	public static void showChangeLevelPopUp(GameObject listener){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUpChangeLevel"));
		child.name = "PopUpChangeLevel"; 
		child.GetComponent<PopUpChangeLevel> ().setListener (listener);
	}

	public static void showAnswerDetailPopUp(ChallengeQuestion question, string givenAnswer, bool isCorrect, int time, int questionIndex){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUpAnswerDetail"));
		child.name = "PopUpAnswerDetail"; 
		child.GetComponent<PopUpAnswerDetail> ().Init (question, givenAnswer, isCorrect, time, questionIndex);
	}

	public static void showTrophyPopUp(string trophyname){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUpTrophy"));
		child.name = "PopUpTrophy"; 
		child.GetComponent<PopUpTrophy> ().Init (trophyname);
	}

	public static void showEndChampionshipPopUp(int won, int lost, int tied){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUpChampionshipEnd"));
		child.name = "PopUpChampionshipEnd"; 
		child.GetComponent<PopUpChampionshipEnd> ().Init (won, lost, tied);
	}

	public static void showProChampionshipInfoPopUp(string description, string prize, string bannerURL, string WebURL, int countdownSeconds, GameObject listener){
		GameObject parent = GameObject.Find("Panel");
		if(parent == null){
			Debug.LogError("Parent Panel not found!!! ");
			return;
		}
		GameObject child = NGUITools.AddChild(parent, (GameObject) Resources.Load("PopUpProChampionshipInfo"));
		child.name = "PopUpProChampionshipInfo"; 
		child.GetComponent<PopUpProChampionshipInfo> ().Init(description, prize, bannerURL, WebURL, countdownSeconds, listener);
	}


	public static bool IsValidEmail(string strIn)
	{
		return Regex.IsMatch(strIn, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
	}

	/// <summary>
	/// These are static settings held for the rest of the game; nothing in this class reads or
	/// writes them.
	/// </summary>
	public static IDictionary promotion;
	public static int maxActiveTournamentForNonPremium;
	public static int maxActiveTournamentsForPremium;
	public static int activeTournaments;

	/// <summary>
	/// Twenty colors that darken symmetrically toward the middle and lighten back toward the ends,
	/// with most shades appearing twice in a row.
	/// </summary>
	private static List<Color32> listColors = new List<Color32>();
	public static void InitListColors()
	{
		// Clearing first lets the method be called again without duplicating entries.
		listColors.Clear();
		listColors.Add(new Color32(242,245,250,255));
		listColors.Add(new Color32(226,234,245,255));
		listColors.Add(new Color32(226,234,245,255));
		listColors.Add(new Color32(210,223,239,255));
		listColors.Add(new Color32(210,223,239,255));
		listColors.Add(new Color32(195,213,233,255));
		listColors.Add(new Color32(195,213,233,255));
		listColors.Add(new Color32(182,202,227,255));
		listColors.Add(new Color32(182,202,227,255));
		listColors.Add(new Color32(167,192,222,255));
		listColors.Add(new Color32(167,192,222,255));
		listColors.Add(new Color32(182,202,227,255));
		listColors.Add(new Color32(182,202,227,255));
		listColors.Add(new Color32(195,213,233,255));
		listColors.Add(new Color32(195,213,233,255));
		listColors.Add(new Color32(210,223,239,255));
		listColors.Add(new Color32(210,223,239,255));
		listColors.Add(new Color32(226,234,245,255));
		listColors.Add(new Color32(226,234,245,255));
		listColors.Add(new Color32(242,245,250,255));
	}

	public static Color32 GetColorForIndex(int index)
	{
		if (listColors.Count < 1) {
			InitListColors();
		}

		// Wraps an index past the end by repeated subtraction, so with 20 colors an index of 25
		// becomes 5 and 45 becomes 5.
		while (index > listColors.Count-1) {
			index -= listColors.Count;
		}

		return listColors[index];
	}

	public static Color32 GetColorForIndexPaired(int index)
	{
		// Doubling the index skips the repeated adjacent shades, so index 3 reads entry 6.
		return GetColorForIndex(index*2);
	}

	/// <summary>
	/// A single generator shared by RandomizeStrings and GetRandomString.
	/// </summary>
	private static System.Random _random = new System.Random();
	/// <summary>
	/// Returns a shuffled copy by picking random indices and retrying until it finds one not yet
	/// taken. The caller's array is modified too: each picked slot is set to string.Empty. An empty
	/// array yields an empty result.
	/// </summary>
	public static string[] RandomizeStrings(string[] arr)
	{
		string[] shuffled = new string[arr.Length];
		bool[] taken = new bool[arr.Length];
		for (int i = 0; i < shuffled.Length; i++)
		{
			int index;
			do 
			{
				index = _random.Next() % arr.Length;
			}
			while (taken[index]);
			taken[index] = true;
			shuffled[i] = arr[index];
			arr[index] = string.Empty;
		}
		return shuffled;
	}

	public static string GetRandomString(int length)
	{
		Debug.Log ("charPool1: abcdefghijklmnopqrstvwxyz");
		string charPool = "abcdefghijklmnopqrstvwxyz";
		Debug.Log ("charPool2: " + charPool);

		System.Text.StringBuilder rs = new System.Text.StringBuilder();
		for (int i = 0; i < length; i++)
		{
			// Next(charPool.Length) returns a value in 0..Length-1, so every character of the pool
			// can be picked. A length of zero or less returns an empty string.
			int index = _random.Next(charPool.Length);
			rs.Append(charPool[index]);
		}
		Debug.Log ("charPool3: " + rs.ToString());
		return rs.ToString();
	}

	/// <summary>
	/// Removes keys that only need to last for one challenge or tournament session; other stored
	/// preferences are left untouched.
	/// </summary>
	public static void ClearTempPreferences()
	{
		PlayerPrefs.DeleteKey("RivalWons");
		PlayerPrefs.DeleteKey("MineWons");
		PlayerPrefs.DeleteKey("ChallengeWon");		
		PlayerPrefs.DeleteKey("isPreviousChallenge");
		PlayerPrefs.DeleteKey("BestMatch");
		PlayerPrefs.DeleteKey("TournamentRemainingSeconds");
	}

	/// <summary>
	/// Destroys each named cache object that currently exists and skips the ones that are absent,
	/// so calling it with nothing cached is harmless.
	/// </summary>
	public static void ClearCacheObjects()
	{
		GameObject userDataObject = GameObject.Find("userData");
		if (userDataObject != null) {
			GameObject.DestroyImmediate (userDataObject);
		}

		GameObject userDataListObject = GameObject.Find("userDataList");
		if (userDataListObject != null) {
			GameObject.DestroyImmediate (userDataListObject);
		}

		GameObject challengeDataObject = GameObject.Find("challengeData");
		if (challengeDataObject != null) {
			GameObject.DestroyImmediate (challengeDataObject);
		}

		GameObject nextChallengeDataObject = GameObject.Find("nextChallengeData");
		if (nextChallengeDataObject != null) {
			GameObject.DestroyImmediate (nextChallengeDataObject);
		}
	}

	/// <summary>
	/// Names are stored lowercased and trimmed, and the lookups normalize the same way, so " Bob "
	/// and "bob" count as the same user. Duplicate adds are kept but do not change the lookup
	/// result.
	/// </summary>
	private static List<string> runningTournamentsUsers = new List<string> ();
	private static List<string> hiddenTournamentsUsers = new List<string> ();

	public static void ClearTournamentUsersCache() {
		runningTournamentsUsers.Clear ();
		hiddenTournamentsUsers.Clear ();
	}

	public static void AddRunningTournamentUser(string userName) {
		runningTournamentsUsers.Add(userName.ToLower().Trim());
	}

	public static bool isInTournament(string userName) {
		return runningTournamentsUsers.Contains (userName.ToLower().Trim());
	}

	public static void AddHiddenTournamentUser(string userName) {
		hiddenTournamentsUsers.Add(userName.ToLower().Trim());
	}

	public static bool isInHiddenTournament(string userName) {
		return hiddenTournamentsUsers.Contains (userName.ToLower().Trim());
	}

	public static int GetSoundVolume() {
		// Returns 0 when no volume has ever been saved.
		return PlayerPrefs.GetInt ("SoundVolume", 0);
	}



	/// <summary>
	/// Built once on the first lookup; because the fill only runs while the dictionary is empty,
	/// Add never meets a duplicate key.
	/// </summary>
	private static Dictionary<string, string> languageChallengeTrophies = new Dictionary<string, string>();
	public static string GetTrophyName(string languageChallengeTrophyName) {
		if (languageChallengeTrophies.Count < 1) {
			languageChallengeTrophies.Add ("Luchador demoledor I".ToLower(), "Wannabe");
			languageChallengeTrophies.Add ("Luchador demoledor II".ToLower(), "Nerd");
			languageChallengeTrophies.Add ("Luchador demoledor III".ToLower(), "Hacker");
			languageChallengeTrophies.Add ("Llave certera I".ToLower(), "ENIAC");
			languageChallengeTrophies.Add ("Llave certera II".ToLower(), "Cray X-MP");
			languageChallengeTrophies.Add ("Llave certera III".ToLower(), "HAL 9000");
			languageChallengeTrophies.Add ("Juego de pies I".ToLower(), "300 baudios");
			languageChallengeTrophies.Add ("Juego de pies II".ToLower(), "ADSL");
			languageChallengeTrophies.Add ("Juego de pies III".ToLower(), "Fibra Óptica");
			languageChallengeTrophies.Add ("Luchador popular I".ToLower(), "Casual Gamer");
			languageChallengeTrophies.Add ("Luchador popular II".ToLower(), "Hardcore Gamer");
			languageChallengeTrophies.Add ("Luchador popular III".ToLower(), "Master Gamer");
			languageChallengeTrophies.Add ("Luchador relacionado I".ToLower(), "Organismo unicelular");
			languageChallengeTrophies.Add ("Luchador relacionado II".ToLower(), "Organismo pluricelular");
			languageChallengeTrophies.Add ("Luchador relacionado III".ToLower(), "Organismo complejo");
			languageChallengeTrophies.Add ("Luchador estratega I".ToLower(), string.Empty);
			languageChallengeTrophies.Add ("Luchador estratega II".ToLower(), string.Empty);
			languageChallengeTrophies.Add ("Luchador estratega III".ToLower(), string.Empty);
			languageChallengeTrophies.Add ("Luchador elegante I".ToLower(), "Señales de humo");
			languageChallengeTrophies.Add ("Luchador elegante II".ToLower(), "Telégrafo");
			languageChallengeTrophies.Add ("Luchador elegante III".ToLower(), "Teléfono");
			languageChallengeTrophies.Add ("Luchador en racha I".ToLower(), "Sabio");
			languageChallengeTrophies.Add ("Luchador en racha II".ToLower(), "Inteligencia artificial");
			languageChallengeTrophies.Add ("Luchador en racha III".ToLower(), "Singularidad tecnológica");
			languageChallengeTrophies.Add ("Top 1 I".ToLower(), "Geek");
			languageChallengeTrophies.Add ("Top 1 II".ToLower(), "Uber Geek");
			languageChallengeTrophies.Add ("Top 1 III".ToLower(), "Alpha Geek");
		}

		// The lookup ignores case on both sides. An unknown name is returned unchanged, while the
		// three "estratega" entries map to an empty string.
		if (languageChallengeTrophies.ContainsKey (languageChallengeTrophyName.ToLower ())) {
			return languageChallengeTrophies [languageChallengeTrophyName.ToLower ()];
		}

		return languageChallengeTrophyName;
	}
}
