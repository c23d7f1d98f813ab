using UnityEngine;
using System.Collections;

/// <summary>
/// Scene before a challenge against the rival kept in the object named "userData".
/// </summary>
public class MenuChallengeReady : MonoBehaviour
{
	/// <summary>
	/// Sent by the scene's play button: opens the popup for the message that goes with the challenge.
	/// </summary>
	public void Play()
	{
		Utils.showPopUpStartChallenge(this);
	}

	/// <summary>
	/// Called by PopUpStartChallenge: sends the message to the rival, keeps a new challengeData
	/// with this player as Player1 and goes to the countdown.
	/// </summary>
	public void StartChallenge(string message)
	{
		Utils.setLoading(true);
		if (message != string.Empty)
		{
			UserData rival = GameObject.Find("userData").GetComponent<UserDataList>().elements[0];
			Server.PostChatMessage(rival.UserID, message);
		}

		GameObject cd = new GameObject("challengeData");
		ChallengeData data = cd.AddComponent<ChallengeData>();
		data.Player1 = User.getAsUserData();
		DontDestroyOnLoad(cd);

		StartCoroutine("LoadDelayed", "MenuChallengeCountdown");
	}

	IEnumerator LoadDelayed(string nextLevel)
	{
		yield return new WaitForSeconds(0.1f);
		Application.LoadLevel(nextLevel);
	}
}
