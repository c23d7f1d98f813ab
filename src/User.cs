/*
 * Keeps the current player's profile, tokens, counters and flags in Unity PlayerPrefs through
 * static get/set pairs, so the values survive restarts and every caller shares them without an
 * instance. update parses a server JSON reply and writes its token and user fields through the
 * setters. getAsUserData reads those values back into a UserData snapshot. Owned themes are the
 * one piece held only in memory, in a static dictionary that is seeded with default themes on
 * first use. clear deletes the listed profile keys, after which the getters fall back to their
 * defaults, such as ID "0".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;

public class User {

	/// <summary>
	/// Keyed by theme id. When it is empty, every accessor calls InitThemes to seed it.
	/// </summary>
	private static Dictionary<int,string> ownedThemes = new Dictionary<int,string>();
	
	public User() {

	}

	/// <summary>
	/// Relies on getID's default: until setID or update stores an id, the ID key is absent and "0"
	/// comes back, so a fresh install or a cleared profile counts as new.
	/// </summary>
	public static bool isNew() {
		return User.getID() == "0";
	}

	public static bool isPremium() {
		return true;
	}
	
	public static void setPremium(bool value) {
		// Flags are stored as ints, 1 for true and 0 for false, because PlayerPrefs is written
		// here with SetInt.
		PlayerPrefs.SetInt("Premium",value == true ? 1 : 0);
	}
	
	public static void setID(string value) {
		PlayerPrefs.SetString("ID", value);
	}
	
	public static string getID() {
		return PlayerPrefs.GetString("ID","0");
		
	}
	
	public static void setName(string value) {
		
		PlayerPrefs.SetString("Name", value);
		
	}
	
	public static string getName() {
		return PlayerPrefs.GetString("Name");
		
	}

	public static void setPassword(string value) {
		
		PlayerPrefs.SetString("Password", value);
		
	}
	
	public static string getPassword() {
		return PlayerPrefs.GetString("Password");
		
	}
	
	public static void setEmail(string value) {
		
		PlayerPrefs.SetString("Email", value);
		
	}
	
	public static string getEmail() {
		return PlayerPrefs.GetString("Email");
		
	}
	
	public static void setFbID(string value) {
		
		PlayerPrefs.SetString("Facebook_ID", value);
		
	}
	
	public static string getFbID() {
		return PlayerPrefs.GetString("Facebook_ID");
		
	}

	public static bool hasFBAccessToken () {

		// The default empty string has length 0, and a stored token must be at least two
		// characters long to count.
		return (PlayerPrefs.GetString ("Facebook_Access_Token", string.Empty).Length > 1);
	}

	public static void setFbAccessToken(string value) {
		
		PlayerPrefs.SetString("Facebook_Access_Token", value);
		
	}
	
	public static string getFbAccessToken() {

		return PlayerPrefs.GetString("Facebook_Access_Token");
		
	}
	
	public static void setAuthenticationToken(string value) {
		PlayerPrefs.SetString("Authentication_Token", value);
	}
	
	public static string getAuthenticationToken() {
		return PlayerPrefs.GetString("Authentication_Token");
	}
	
	public static void setAvatarMark(int index) {
		
		PlayerPrefs.SetInt("AvatarMark", index);
		
	}
	
	/// <summary>
	/// Returns -1 when nothing is stored, as getAvatarColorSet does, so callers can tell an unset
	/// avatar from index 0.
	/// </summary>
	public static int getAvatarMark() {
		return PlayerPrefs.GetInt("AvatarMark",-1);
		
	}
	
	public static void setAvatarColorSet(int index) {
		
		PlayerPrefs.SetInt("AvatarColorSet", index);
		
	}
	
	public static int getAvatarColorSet() {
		return PlayerPrefs.GetInt("AvatarColorSet", -1);
		
	}
	
	public static void setLevel(int index) {
		
		PlayerPrefs.SetInt("Level", index);
		
	}
	
	public static int getLevel() {
		// Falls back to UserData.LEVELS[0], which is 99, the same value a new UserData starts with
		// for Level.
		return PlayerPrefs.GetInt("Level",UserData.LEVELS[0]);
		
	}
	
	public static void setReading(int value) {
		
		PlayerPrefs.SetInt("Reading", value);
		
	}
	
	public static int getReading() {
		return PlayerPrefs.GetInt("Reading",0);
		
	}
	
	public static void setWriting(int value) {
		
		PlayerPrefs.SetInt("Writing", value);
		
	}
	
	public static int getWriting() {
		return PlayerPrefs.GetInt("Writing",0);
		
	}
	
	public static void setListening(int value) {
		
		PlayerPrefs.SetInt("Listening", value);
		
	}
	
	public static int getListening() {
		return PlayerPrefs.GetInt("Listening",0);
		
	}
	
	public static void setCredit (int credit) {
		
		PlayerPrefs.SetInt("Credit",credit);
	}
	
	public static int getCredit() {
		return PlayerPrefs.GetInt("Credit",0);
	}
	
	public static void addCredit(int credit) {
		
		// Reads the stored value, adds to it and writes it back. For example, with 10 stored,
		// addCredit(-3) stores 7. Negative increments are applied as given with no lower bound.
		PlayerPrefs.SetInt("Credit",getCredit() + credit);
	}
	
	
	public static void setPowerups (int powerups) {
		
		PlayerPrefs.SetInt("Powerups",powerups);
	}
	
	public static int getPowerups() {
		return PlayerPrefs.GetInt("Powerups",0);
	}
	
	public static void addPowerups(int increment) {
		
		// Same read-modify-write as addCredit, on the Powerups key.
		PlayerPrefs.SetInt("Powerups",getPowerups() + increment);
	}
	
	public static void setProvider(string provider) {
		
		PlayerPrefs.SetString("Provider",provider);
	}
	
	public static string getProvider() {
		return PlayerPrefs.GetString("Provider");
	}

	public static void setGCMRegisteredOnServer(bool value) {
		PlayerPrefs.SetInt("GCMRegisteredOnServer", value ? 1 : 0);
	}

	public static bool isGCMRegisteredOnServer() {
		// Only exactly 1 counts as registered, whereas isTeacher and IsPromoChampionship accept
		// any positive value.
		return PlayerPrefs.GetInt("GCMRegisteredOnServer", 0) == 1;
	}

	public static void setAcademy(string academy) {
		PlayerPrefs.SetString("Academy",academy);
	}
	
	public static string getAcademy() {
		// Academy and Classroom return an empty string when never set.
		return PlayerPrefs.GetString("Academy",string.Empty);
	}
	
	public static void setClassroom(string classroom) {
		PlayerPrefs.SetString("Classroom",classroom);
	}
	
	public static string getClassroom() {
		return PlayerPrefs.GetString("Classroom",string.Empty);
	}
	
	public static void setTeacher(bool value) {
		PlayerPrefs.SetInt("isTeacher",value == true ? 1 : 0);
	}
	
	public static bool isTeacher() {
		return PlayerPrefs.GetInt("isTeacher",0) > 0 ? true : false;
	}

	public static void ClearOwnedThemes()
	{
		// After clearing, the next accessor reseeds the defaults, so GetOwnedThemes never hands
		// back an empty set.
		User.ownedThemes.Clear();
	}

	public static void AddOwnedTheme(int id, string name)
	{
		// Seeding before the add keeps the default themes in the set. Without it, the add would
		// make the dictionary non-empty and InitThemes would never run. A duplicate id is ignored
		// and keeps its first name.
		if (User.ownedThemes.Count < 1) InitThemes();

		if (!User.ownedThemes.ContainsKey(id)) User.ownedThemes.Add(id,name);
	}
	
	public static Dictionary<int, string> GetOwnedThemes()
	{
		if (User.ownedThemes.Count < 1) InitThemes();

		// Returns the live static dictionary, not a copy, so any change a caller makes alters the
		// stored set.
		return User.ownedThemes;
	}

	public static int[] GetOwnedThemesIds()
	{
		if (User.ownedThemes.Count < 1) InitThemes();

		List<int> result = new List<int>();
		
		foreach(KeyValuePair<int,string> kvp in User.ownedThemes) {
			result.Add(kvp.Key);
		}
		
		return result.ToArray();
	}
	
	private static void InitThemes()
	{
		int[] themesIdToShow = {0,1,2,3,5,6,7,8,9,10,11};
		
		foreach(int i in themesIdToShow) {
			// Each display name comes from the localization key "ChallengeTheme" followed by the
			// id; for example, id 5 reads "ChallengeTheme5".
			string themeName = Localization.instance.Get("ChallengeTheme"+i);
			// Add throws on a duplicate key. It is reached only when the dictionary is empty, and
			// the ids in the list are distinct.
			User.ownedThemes.Add(i,themeName);
			
		}
	}

	/// <summary>
	/// Expects a JSON object holding an auth_token string and a user object. String fields are cast
	/// directly, and numeric fields go through Convert.ToInt32 because the parser returns numbers
	/// as boxed numeric objects. Each value is saved as soon as it is read. If a cast fails or the
	/// user object is absent, the exception leaves the earlier fields written and the later ones
	/// untouched.
	/// </summary>
	public static void update(string serverResult) {

		IDictionary attrDictionary = (IDictionary)Json.Deserialize(serverResult);  
		
		// Authentication Token
		string token = (string)attrDictionary["auth_token"];
		setAuthenticationToken(token);
		
		IDictionary userDictionary = (IDictionary)attrDictionary["user"]; 
		
		// ID
		string id = "" + Convert.ToInt32(userDictionary["id"]);
		// The numeric id is stored as text, so 42 becomes "42", the form that getID and isNew
		// compare against.
		User.setID(id);
		
		// Facebook ID
		string fbID = (string)userDictionary["uid"];
		User.setFbID(fbID);
		
		// Name
		string name = (string)userDictionary["name"];
		User.setName(name);
		
		// email
		string email = (string)userDictionary["email"];
		User.setEmail(email);
		
		//Avatar color
		int avatarColor = Convert.ToInt32(userDictionary["color"]);
		User.setAvatarColorSet(avatarColor);
		
		//Avatar Mark
		int avatarMark = Convert.ToInt32(userDictionary["mark"]);
		User.setAvatarMark(avatarMark);
		
		//Level
		int level = Convert.ToInt32(userDictionary["level"]);
		User.setLevel(level);
		
		//Credit
		int credit = Convert.ToInt32(userDictionary["credit"]);
		User.setCredit(credit);
		
		//Powerups
		int powerups = Convert.ToInt32(userDictionary["powerups"]);
		User.setPowerups(powerups);
		
		//Provider
		string strProvider = (string)userDictionary["provider"];
		User.setProvider(strProvider);
		
		// Skills percentages
		User.setReading(Convert.ToInt32(userDictionary["reading"]));
		User.setWriting(Convert.ToInt32(userDictionary["writing"]));
		User.setListening(Convert.ToInt32(userDictionary["listening"]));
		
	}
	
	public static UserData getAsUserData() {
		
		// Builds a snapshot from the stored values with the ten-argument constructor, so
		// HoursPlayed, GamesWon, GamesLost and School keep UserData's defaults. Later setter calls
		// do not change the returned object.
		return new UserData(
			User.getID(),
			User.getName(),
			User.getFbID(),
			User.getLevel(),
			User.getAvatarColorSet(),
			User.getAvatarMark(),
			User.getReading(),
			User.getWriting(),
			User.getListening(),
			User.getProvider());
	}

	public static void SetIsPromoChampionship(bool value)
	{
		PlayerPrefs.SetInt("IsPromoChampionship",value == true ? 1 : 0);
	}

	public static bool IsPromoChampionship()
	{
		return PlayerPrefs.GetInt("IsPromoChampionship",0) > 0 ? true : false;
	}

	public static Dictionary<string,string> GetLastProChampionshipInfo()
	{
		// Missing keys come back as empty strings, so the result always holds all four entries.
		Dictionary<string,string> proChampionShipData = new Dictionary<string, string>();
		proChampionShipData["description"] = PlayerPrefs.GetString("ProChampionship_description", string.Empty);
		proChampionShipData["prize"] = PlayerPrefs.GetString("ProChampionship_prize", string.Empty);
		proChampionShipData["bannerURL"] = PlayerPrefs.GetString("ProChampionship_bannerURL", string.Empty);
		proChampionShipData["webURL"] = PlayerPrefs.GetString("ProChampionship_webURL", string.Empty);

		return proChampionShipData;
	}


	public static void SetLastProChampionshipInfo(Dictionary<string,string> dictionary)
	{
		// All four keys are checked before any write. A partial dictionary only logs an error and
		// leaves the stored championship info unchanged rather than half updated.
		if(!dictionary.ContainsKey("description") ||
		   !dictionary.ContainsKey("prize") ||
		   !dictionary.ContainsKey("bannerURL") ||
		   !dictionary.ContainsKey("webURL"))
		{
			Debug.LogError("LastProchampionship dictionary does not contain all needed info!");
			return;
		}

		PlayerPrefs.SetString("ProChampionship_description", dictionary["description"]);
		PlayerPrefs.SetString("ProChampionship_prize", dictionary["prize"]);
		PlayerPrefs.SetString("ProChampionship_bannerURL", dictionary["bannerURL"]);
		PlayerPrefs.SetString("ProChampionship_webURL", dictionary["webURL"]);
	}

	public static void ClearLastProChampionshipInfo()
	{
		PlayerPrefs.DeleteKey("ProChampionship_description");
		PlayerPrefs.DeleteKey("ProChampionship_prize");
		PlayerPrefs.DeleteKey("ProChampionship_bannerURL");
		PlayerPrefs.DeleteKey("ProChampionship_webURL");
	}

	/// <summary>
	/// Deletes the keys listed below. Afterwards the getters for these keys return their defaults
	/// (ID "0", Level 99, avatar -1, counts 0) and isNew returns true. The in-memory owned themes
	/// are left as they are; ClearOwnedThemes handles those.
	/// </summary>
	public static void  clear () {
		
		
		PlayerPrefs.DeleteKey("ID");
		PlayerPrefs.DeleteKey("Name");
		PlayerPrefs.DeleteKey("Password");
		PlayerPrefs.DeleteKey("Email");
		PlayerPrefs.DeleteKey("Facebook_ID");
		PlayerPrefs.DeleteKey("Facebook_Access_Token");
		PlayerPrefs.DeleteKey("Authentication_Token");
		PlayerPrefs.DeleteKey("Credit");
		PlayerPrefs.DeleteKey("Powerups");
		PlayerPrefs.DeleteKey("Level");
		PlayerPrefs.DeleteKey("Reading");
		PlayerPrefs.DeleteKey("Writing");
		PlayerPrefs.DeleteKey("Listening");
		PlayerPrefs.DeleteKey("AvatarMark");
		PlayerPrefs.DeleteKey("AvatarColorSet");
		PlayerPrefs.DeleteKey("Provider");
		PlayerPrefs.DeleteKey("Premium");
		PlayerPrefs.DeleteKey("GCMRegisteredOnServer");
		PlayerPrefs.DeleteKey("OwnedThemes");
		PlayerPrefs.DeleteKey("Academy");
	}
}
