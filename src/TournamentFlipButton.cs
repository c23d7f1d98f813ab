using UnityEngine;
using System.Collections;

/// <summary>
/// One tournament on the home list: both players, the score, the last challenges won or lost, the
/// bucket it was sorted into and a mark for unread messages. Its FlipOnY tells the home screen OnFlip.
/// </summary>
public class TournamentFlipButton : MonoBehaviour
{
	public FlipOnY flipOnY;
	public UILabel myName;
	public AvatarIcon myIcon;
	public UILabel theirName;
	public AvatarIcon theirIcon;
	public UILabel score;
	/// <summary>
	/// One object per bucket: my turn, their turn, not lose, revenge.
	/// </summary>
	public GameObject[] states;
	public GameObject messagesMark;
	/// <summary>
	/// One mark per last challenge ([{winner_id}], newest last); the rest stay off.
	/// </summary>
	public UILabel[] lastChallengeMarks;

	/// <summary>
	/// owner and joined come as the server sent them; rivalWins and myWins are already the
	/// rival's and this player's, so the player is put on the left whichever side they are.
	/// </summary>
	public void Init(UserData owner, UserData joined, int rivalWins, int myWins, int bucket, bool hasMessages, IList lastChallenges, GameObject listener)
	{
		UserData me = owner;
		UserData rival = joined;
		if (owner.UserID != User.getID())
		{
			me = joined;
			rival = owner;
		}
		myName.text = me.Name;
		SetIcon(myIcon, me);
		theirName.text = rival.Name;
		SetIcon(theirIcon, rival);
		score.text = myWins + " - " + rivalWins;
		for (int i = 0; i < states.Length; i++)
		{
			NGUITools.SetActive(states[i], i == bucket - 1);
		}
		NGUITools.SetActive(messagesMark, hasMessages);
		for (int i = 0; i < lastChallengeMarks.Length; i++)
		{
			NGUITools.SetActive(lastChallengeMarks[i].gameObject, i < lastChallenges.Count);
			if (i < lastChallenges.Count)
			{
				bool won = "" + System.Convert.ToInt32(((IDictionary)lastChallenges[i])["winner_id"]) == User.getID();
				lastChallengeMarks[i].text = won ? "Won" : "Lost";
			}
		}
		flipOnY.listener = listener;
	}

	void SetIcon(AvatarIcon icon, UserData user)
	{
		AvatarColorSet colorSet = Utils.getAvatarColorSet(user.ColorSet);
		icon.primaryColor = colorSet.primaryColor;
		icon.secondaryColor = colorSet.secondaryColor;
		icon.markIndex = user.Mark;
		icon.RefreshNow();
	}
}
