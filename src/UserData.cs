/*
 * Holds one player's profile in public fields that start at defaults, such as UserID "0" and Level
 * LEVELS[0]. Each constructor overwrites a larger subset of those fields. User.getAsUserData fills
 * it from stored preferences through the ten-argument constructor.
 */
using UnityEngine;

public class UserData {
	
	public string Name = string.Empty;
	public string UserID = "0";
	public string FacebookID = "0";
	public string Provider = string.Empty;
	public string School = string.Empty;
	public int ReadingPercentage = 0;
	public int WritingPercentage = 0;
	public int ListeningPercentage = 0;
	public int ColorSet = 0;
	public int Mark = 0;
	/// <summary>
	/// Level starts from the first entry, 99, both here and in User.getLevel, so changing that
	/// entry changes both defaults.
	/// </summary>
	public static int[] LEVELS = {99,0,1,2};
	/// <summary>
	/// Field initializers run before any constructor body, so constructors that take no level keep
	/// this value.
	/// </summary>
	public int Level = LEVELS[0];

	public static int NEWBIE_THEME = 15;
	public int HoursPlayed = 0;
	public int GamesWon = 0;
	public int GamesLost = 0;

	public UserData() {

	}

	public UserData(string userID, string name, string fbid) {
		
		this.UserID = userID;
		this.Name = name;
		this.FacebookID = fbid;
	}


	public UserData(string userID, string name, string fbid, int level, int color, int mark, int reading, int writing, int listening, string provider) {
		
		this.UserID = userID;
		this.Name = name;
		this.FacebookID = fbid;
		this.ReadingPercentage = reading;
		this.WritingPercentage = writing;
		this.ListeningPercentage = listening;
		this.Level = level;
		this.ColorSet = color;
		this.Mark = mark;
		this.Provider = provider;

	}

	/// <summary>
	/// Sets the same fields as the ten-argument form, plus hours played and games won and lost.
	/// </summary>
	public UserData(string userID, string name, string fbid, int level, int color, int mark, int reading, int writing, int listening, int hours, int won, int lost, string provider) {
		
		this.UserID = userID;
		this.Name = name;
		this.FacebookID = fbid;
		this.ReadingPercentage = reading;
		this.WritingPercentage = writing;
		this.ListeningPercentage = listening;
		this.Level = level;
		this.ColorSet = color;
		this.Mark = mark;
		this.HoursPlayed = hours;
		this.GamesWon = won;
		this.GamesLost = lost;
		this.Provider = provider;
		
	}


	public bool IsFacebook() {
		// The comparison ignores case through ToLower, so "Facebook" and "FACEBOOK" both match. A
		// null provider gives false instead of throwing.
		return Provider == null ? false : Provider.ToLower().Equals("facebook");
	}
}
